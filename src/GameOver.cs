/*
 * Shows the game-over or ending screen as a state machine: Initialize fills the title, headlines
 * and excerpt from the entry named by Globals.GameOverReason and shows the matching newspaper
 * background, then the screen fades in, the title appears, and after timed delays an animated
 * newspaper and a continue button follow. Entries come from a JSON resource parsed once into a
 * static dictionary keyed by lowercased name and reused by later instances. EndScene cancels
 * pending timed steps and fades out, after which Finish marks the game over and forces a quit to
 * the menu. On a demo end the newspaper is skipped and the continue button appears at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Analytics;
using TMPro;
using Prime31.StateKitLite;
using DG.Tweening;
using System.Collections.Generic;
using Newtonsoft.Json;

public enum GameOverStates
{
    None,
    Initialize,
    WaitForFadeIn,
    ShowGameOver,
    ShowNewspaper,
    WaitForFadeOut,
    Finish
}

public class GameOver: StateKitLite<GameOverStates>
{

    public GameObject DemoGroup;
    public TextMeshProUGUI gameOver;
    public Transform newspaper;
    public TextMeshProUGUI headline1;
    public TextMeshProUGUI headline2;
    public TextMeshProUGUI excerpt;
    public GameObject backgrounds;
    public GameObject contButton;
    private ScreenFader fader;
    /// <summary>
    /// Static, so the JSON is parsed only by the first instance; later ones reuse it.
    /// </summary>
    static Dictionary<string, GameOverEntry> entries = null;
    /// <summary>
    /// Paper backgrounds keyed by lowercased child name, refilled in each Initialize_Enter.
    /// </summary>
    static Dictionary<string, GameObject> papers = new Dictionary<string, GameObject>();
    List<GameOverDBRow> loadedEntries;

    protected override void Awake()
    {
        base.Awake();
        fader = Game.Instance.screenFader;
        initialState = GameOverStates.None;
    }

    void Start()
    {
        // If the resource is missing, the dictionary stays empty but non-null, so loading is never
        // retried, and the early return also skips entering Initialize.
        if(entries == null)
        {
            entries = new Dictionary<string, GameOverEntry>();
            TextAsset JSONData = Resources.Load("Beat Cop Data/GameOverDB") as TextAsset;

            if (JSONData == null)
            {
                Debug.LogError("[Debrief] Error loading GameOverDB JSON data");
                return;
            }
            loadedEntries = JsonConvert.DeserializeObject<List<GameOverDBRow>>(JSONData.text);
            foreach (GameOverDBRow row in loadedEntries)
            {
                GameOverEntry entry = new GameOverEntry();
                entry.gameOver = row.GAMEOVER;
                entry.headline1 = row.HEADLINE1;
                entry.headline2 = row.HEADLINE2;
                entry.text = row.TEXT;
                entry.stringId = row.STRING_ID;
                entry.h1StringId = row.H1_STRING_ID;
                entry.h2StringId = row.H2_STRING_ID;
                // Keys are lowercased to match the lowercased reason; a repeated NAME overwrites
                // the earlier row.
                entries[row.NAME.ToLower()] = entry;
            }
        }

        currentState = GameOverStates.Initialize;
        newspaper.gameObject.SetActive(false);
        contButton.SetActive(false);
    }

    void Initialize_Enter()
    {
        InGameSaveManager.SwitchGameOver(true); // For data save
        // Populating paper types
        foreach (Transform child in backgrounds.transform)
        {
            // Every background starts hidden; only the one matching the reason is shown below.
            string name = child.name.ToLower();
            papers[name] = child.gameObject;
            papers[name].SetActive(false);
        }
        // Setting up text data
        if (Globals.EndDay != Game.EndDayReasons.DemoEnd && entries.ContainsKey(Globals.GameOverReason.ToLower()))
        {
            // Reached only when this is not a demo end and the reason has an entry; otherwise the
            // texts keep their scene values and every paper stays hidden.
            string type = Globals.GameOverReason.ToLower();
            #region ANALYTICS
            Analytics.CustomEvent("Game Over", new Dictionary<string, object>
                    {
                        { "Reason", type }
                    });
            #endregion
            // The entry's flag picks between the game-over and the-end titles; each layout is
            // marked for rebuild after its text changes so the new length is laid out.
            gameOver.text = (entries[type].gameOver == true) ? Strings.GetCodeString("M_GAME_OVER") : Strings.GetCodeString("M_THE_END");
            headline1.text = Strings.GetString(entries[type].h1StringId, entries[type].headline1);
            LayoutRebuilder.MarkLayoutForRebuild(headline1.rectTransform);
            headline2.text = Strings.GetString(entries[type].h2StringId, entries[type].headline2);
            LayoutRebuilder.MarkLayoutForRebuild(headline2.rectTransform);
            excerpt.text = Strings.GetString(entries[type].stringId, entries[type].text);
            LayoutRebuilder.MarkLayoutForRebuild(excerpt.rectTransform);

            if (papers.ContainsKey(type))
            {
                papers[type].SetActive(true);
            }
            else
            {
                Debug.LogError("[Game Over] Unknown reason: " + type);
                // A reason with an entry but no matching background falls back to the go_bomb
                // paper.
                papers["go_bomb"].SetActive(true);
            }
        }

        DemoGroup.SetActive(Globals.EndDay == Game.EndDayReasons.DemoEnd);

        currentState = GameOverStates.WaitForFadeIn;
    }

    void Initialize_Exit()
    {
        // The fade-in starts as Initialize is left.
        fader.FadeIn();
    }

    void WaitForFadeIn_Tick()
    {
        if (fader.IsClear())
        {
            currentState = GameOverStates.ShowGameOver;
        }
    }

    void ShowGameOver_Enter()
    {
        if (Globals.EndDay == Game.EndDayReasons.DemoEnd)
        {
            Analytics.CustomEvent("Demo End");
            contButton.SetActive(true);
        }
        else
        {
            // Two seconds after the fade-in clears, Unity calls ShowNewspaper by name.
            Invoke("ShowNewspaper", 2.0f);
        }
    }

    // Invoked
    void ShowNewspaper()
    {
        currentState = GameOverStates.ShowNewspaper;
    }

    void ShowNewspaper_Enter()
    {
        gameOver.transform.parent.gameObject.SetActive(false);
        newspaper.gameObject.SetActive(true);
        // Starting at 1% scale, the paper grows to full size and spins 720 degrees, two full
        // turns, over 0.5 seconds.
        newspaper.localScale = new Vector3(0.01f, 0.01f, 1.0f);
        newspaper.DOScale(new Vector3(1.0f, 1.0f, 1.0f), 0.5f);
        newspaper.DORotate(new Vector3(0.0f, 0.0f, 720.0f), 0.5f, RotateMode.FastBeyond360);
        // The continue button appears 2 seconds after the newspaper, 4 seconds after the title.
        Invoke("EnableContinue", 2.0f);
        Sounds.PostEvent("Play_Newspaper", gameObject);
    }

    void EnableContinue()
    {
        contButton.SetActive(true);
    }

    void WaitForFadeOut_Enter()
    {
        Sounds.PostEvent("Stop_Newspaper", gameObject);
        fader.FadeOut();
    }

    void WaitForFadeOut_Tick()
    {
        if (fader.IsBlack())
        {
            currentState = GameOverStates.Finish;
        }
    }

    void Finish_Enter()
    {
        // The flag is set before the forced quit so the menu side can see the game ended this way.
        Game.IsGameOver = true;
        Menus.Instance.ForceQuitToMenu();
        currentState = GameOverStates.None;
    }

    public void EndScene()
    {
        // Cancels every pending Invoke on this component, so neither ShowNewspaper nor
        // EnableContinue fires once the fade-out starts.
        CancelInvoke();
        currentState = GameOverStates.WaitForFadeOut;
    }

    /// <summary>
    /// Row shape for Json.NET deserialization, with properties matched to the JSON keys by name.
    /// </summary>
    public class GameOverDBRow
    {
        public string NAME
        {
            get; set;
        }

        public bool GAMEOVER
        {
            get; set;
        }

        public string HEADLINE1
        {
            get; set;
        }

        public string HEADLINE2
        {
            get; set;
        }

        public string TEXT
        {
            get; set;
        }

        public string H1_STRING_ID
        {
            get; set;
        }

        public string H2_STRING_ID
        {
            get; set;
        }

        public string STRING_ID
        {
            get; set;
        }

        public GameOverDBRow()
        {

        }

    }

    /// <summary>
    /// Per-reason screen data copied from a row when the dictionary is built.
    /// </summary>
    class GameOverEntry
    {
        public string headline1;
        public string headline2;
        public bool gameOver;
        public string text;
        public string h1StringId;
        public string h2StringId;
        public string stringId;

        public GameOverEntry()
        {

        }
    }
}
