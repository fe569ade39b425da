/*
 * Exposes debug actions and game values as attributed members of one shared instance, Current, for
 * an options panel to list. Properties pass reads and writes straight through to Globals, Game or
 * ShowFPS. Methods change tickets, time or game state. The nested attributes carry display
 * metadata (range, step, sort order and name). PropertyChanged lets listeners hear of changes
 * reported through OnPropertyChanged.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using CodeStage.AdvancedFPSCounter;

public delegate void SROptionsPropertyChanged( SROptions sender, string propertyName );

public class SROptions
{
    #region Attributes

        /// <summary>
        /// Declares bounds only. The attributed setters below pass whatever value they are given to
        /// Globals without clamping.
        /// </summary>
        [AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
        public sealed class NumberRangeAttribute: Attribute
        {
            public readonly double Max;
            public readonly double Min;

            public NumberRangeAttribute(double min, double max)
            {
                Min = min;
                Max = max;
            }
        }

        /// <summary>
        /// Carries a step size as metadata and changes nothing by itself.
        /// </summary>
        [AttributeUsage( AttributeTargets.Property, AllowMultiple = false )]
        public sealed class IncrementAttribute: Attribute
        {
            public readonly double Increment;

            public IncrementAttribute(double increment)
            {
                Increment = increment;
            }
        }

        [AttributeUsage( AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false )]
        public sealed class SortAttribute: Attribute
        {
            public readonly int SortPriority;

            public SortAttribute(int priority)
            {
                SortPriority = priority;
            }
        }

        [AttributeUsage( AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false )]
        public sealed class DisplayNameAttribute: Attribute
        {
            public readonly string Name;

            public DisplayNameAttribute(string name)
            {
                Name = name;
            }
        }

    #endregion

    static readonly SROptions _current = new SROptions();
    public static SROptions Current { get { return _current; } }

    public event SROptionsPropertyChanged PropertyChanged;
    /// <summary>
    /// The null check skips raising the event when no handler is attached.
    /// </summary>
    public void OnPropertyChanged( string propertyName )
    {
        if ( PropertyChanged != null )
        {
            PropertyChanged( this, propertyName );
        }
    }
    /// <summary>
    /// Backing value for ShowColliders. The setter also passes it to Game.ShowColliders, but the
    /// getter returns only this copy.
    /// </summary>
    private bool showColliders;

    #region Tickets
        //General
        [Sort(1)]
        [DisplayName("Add parking ticket")]
        [Category("Tickets")]
        public void ValidParkingTicket() {
            // A valid ticket raises three counters together: issued, its own kind and valid.
            Globals.TicketsIssued++;
            Globals.Tickets["parking"]++;
            Globals.TicketsValid++;
        }

        [Sort(2)]
        [DisplayName("Add tires ticket")]
        [Category("Tickets")]
        public void ValidTiresTicket()
        {
            Globals.TicketsIssued++;
            Globals.Tickets["tires"]++;
            Globals.TicketsValid++;
        }

        [Sort(3)]
        [DisplayName("Add lights ticket")]
        [Category("Tickets")]
        public void ValidlightsTicket()
        {
            Globals.TicketsIssued++;
            Globals.Tickets["lights"]++;
            Globals.TicketsValid++;
        }
        
        [Sort(4)]
        [DisplayName("Add invalid ticket")]
        [Category("Tickets")]
        public void InvalidTicket() {
            // An invalid ticket counts as issued and as parking but leaves TicketsValid unchanged,
            // so the valid count falls behind the issued count.
            Globals.TicketsIssued++;
            Globals.Tickets["parking"]++;
        }
        #endregion

    #region Factions
        [Category( "FACTIONS")]
        [NumberRange( -100, 100 )]
        public int POLICE
        {
            // Each faction property reads and writes the matching Globals field directly and keeps
            // no copy here.
            get { return Globals.Police; }
            set { Globals.Police = value; }
        }
        [Category( "FACTIONS")]
        [NumberRange( -100, 100 )]
        public int PEOPLE
        {
            get { return Globals.People; }
            set { Globals.People = value; }
        }
        [Category( "FACTIONS")]
        [NumberRange( -100, 100 )]
        public int MAFIA
        {
            get { return Globals.Mafia; }
            set { Globals.Mafia = value; }
        }
        [Category( "FACTIONS")]
        [NumberRange( -100, 100 )]
        public int GANG
        {
            get { return Globals.Gang; }
            set { Globals.Gang = value; }
        }
    #endregion

    #region Parameters
        [Category( "PARAMETERS")]
        [NumberRange( -10, 10 )]
        public int STAMINA
        {
            get { return Globals.Stamina; }
            set { Globals.Stamina = value; }
        }

        [Category( "PARAMETERS")]
        public int MONEY
        {
            get { return Globals.Money; }
            set { Globals.Money = value; }
        }
    #endregion

    [Sort(4)]
    [DisplayName("End day")]
    [Category("Time Controls")]
    public void EndDay()
    {
        // Only sets Globals.EndDay, and ending the day is left to whatever reads that value.
        Globals.EndDay = Game.EndDayReasons.Abort;
    }

    [Sort(5)]
    [DisplayName("Game Over")]
    [Category("Time Controls")]
    public void GameOver()
    {
        // The reason is set before the state change, so code run by the change can read it.
        Globals.GameOverReason = "pay_wall";
        Game.Instance.sceneManager.ChangeState(GameState.GameOver);
    }

    [Sort(1)]
    [Category("DebugInfo")]
    [DisplayName("Log flags")]
    public void LogFlags()
    {
        Globals.DumpFlags();
    }

    [Sort(2)]
    [Category("DebugInfo")]
    [DisplayName("Log game variables")]
    public void LogGlobals()
    {
        Globals.DumpGameVariables();
    }

    [Sort(3)]
    [Category("DebugInfo")]
    [DisplayName("Log tracking")]
    public void LogTracking()
    {
		Debug.LogFormat("[Debug] Tracking L: {0} C: {1} R: {2}", Globals.Left, Globals.Center, Globals.Right);
    }

    /// <summary>
    /// Records only the last value set through DisableShadows. The camera receives the inverse
    /// through EnableShadows(!value).
    /// </summary>
    private bool shadowsDisabled = false;

    [Sort(4)]
    [Category( "DebugInfo")]
    [DisplayName ("Enable teleportation")]
    public bool Teleportation
    {
        get { return Globals.TeleportationEnabled; }
        set { Globals.TeleportationEnabled = value; }
    }

    [Sort(5)]
    [Category("DebugInfo")]
    [DisplayName("Show colliders")]
    public bool ShowColliders
    {
        get { return showColliders; }
        set { showColliders = value; Game.ShowColliders(value); }
    }

    [Sort(6)]
    [Category("DebugInfo")]
    [DisplayName("Disable shadows")]
    public bool DisableShadows {
        get { return shadowsDisabled; }
        set { shadowsDisabled = value; Game.Instance.gameCamera.EnableShadows(!value); }
    }

    [Sort(7)]
    [Category("DebugInfo")]
    [DisplayName("Show FPS")]
    public bool ShowFPSAndMEM
    {
        get { return ShowFPS.Enable; }
        // Forwards to the static flag that ShowFPS reads each frame. ShowFPS.Start resets that
        // flag to false.
        set { ShowFPS.Enable = value; }
    }

    [Sort(1)]
    [DisplayName("Skip 30 minutes")]
    [Category("Time Controls")]
    public void SkipHalfHour() {
        CheckAndAddTime(30);
    }

    [Sort(2)]
    [DisplayName("Skip 1 hour")]
    [Category("Time Controls")]
    public void SkipOneHour () {
        // The amount added here is 100, and CheckAndAddTime caps the total.
        CheckAndAddTime (100);
    }

    [Sort(3)]
    [DisplayName("Skip 2 hours")]
    [Category("Time Controls")]
    public void SkipTwoHours () {
        CheckAndAddTime (200);
    }

    /// <summary>
    /// Adds time to Game.CurrentGameTime(), caps the sum at 1755, then converts it with
    /// Game.MilitaryTimeToSeconds(value, 800) and skips to the result. Example: 1230 + 30 gives
    /// 1260, while 1700 + 100 gives 1800, which is capped to 1755.
    /// </summary>
    public static void CheckAndAddTime(int time) {
        var value = Game.CurrentGameTime();
        value = Mathf.Min(value + time, 1755);

        UnityEngine.Debug.Log("[Debug Options] Skipping time to: " + value);

        Game.Instance.SkipToTime(Game.MilitaryTimeToSeconds(value, 800));
    }
}
