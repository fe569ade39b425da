/*
 * Runs the end-of-day summary as a state machine. Start moves to Initialize, whose Enter loads the
 * current day's debriefing rows into Conditions. Initialize_Exit then applies quota,
 * invalid-ticket and condition outcomes to Globals, picks the next game state and may save. The
 * machine then waits for the fader to clear and shows the summary. After EndScene it fades out,
 * may pass through a paywall, and Finish hands nextState to Game. Each outcome becomes a
 * DebriefComment in debriefComments, holding stat deltas and rich text built by ShowDiff,
 * AddRewardsText and the indent helpers. The change fields are scratch state that each outcome
 * overwrites.
 */
using Prime31.StateKitLite;
using UnityEngine;
using System.Collections.Generic;
using System;
using UnityEngine.Analytics;
using Ionic.Zip;
using Newtonsoft.Json;
using TelteVel;
using TMPro;

public class Debrief : StateKitLite<DebrifingStates>
{
	#region Internal classes
	/// <summary>
	/// One row of the day's debriefing data, copied from DebriefingDBRow in Initialize_Enter after
	/// cleaning and precompiling. RewardOrPenltiesAndComments applies rewards when
	/// Globals.CheckConditions passes and penalties otherwise.
	/// </summary>
	public class Conditions
	{
		public List<string> conditions;   // If anything from list is valid then don't apply letter changes
		public bool fail;                 // fail = True - fail the task sequences
		public List<string> rewards;      // "u500","p2"
		public string rewardsComment;
		public List<string> penalties;    // "m-5","m0"
		public string penaltiesComment;
		public string rstringID;
		public string pstringID;
	}

	/// <summary>
	/// Scratch slot shared by every comment builder. Each builder assigns a new instance before
	/// filling it, so comments already added to debriefComments are not changed later.
	/// </summary>
	private DebriefComment comment;
	#endregion Internal classes

    public static Debrief Instance;

    private List<Conditions> conditions = new List<Conditions>();
	/// <summary>
	/// Only appended to in this class. The order is quota comments, then the invalid-ticket report,
	/// then condition comments, with the paycheck and penalty entries placed wherever UpdateMoney
	/// runs.
	/// </summary>
	public List<DebriefComment> debriefComments = new List<DebriefComment>();

	/// <summary>
	/// Shape of one JSON row. Newtonsoft maps the JSON keys onto these properties by name.
	/// </summary>
	public class DebriefingDBRow
	{
		public List<string> CONDITIONS {get; set;}
		public bool FAIL {get; set;}
		public List<string> REWARDS { get; set; }
		public string REWARDS_COMMENT { get; set; }
		public List<string> PENALTIES { get; set; }
		public string PENALTIES_COMMENT { get; set; }
		public string R_STRING_ID { get; set; }
		public string P_STRING_ID { get; set; }
	}

	private string message = string.Empty;

	//stats
	public TMPro.TextMeshProUGUI statsMoney;
    public TMPro.TextMeshProUGUI statsPolice;
    public TMPro.TextMeshProUGUI statsPeople;
    public TMPro.TextMeshProUGUI statsMafia;
    public TMPro.TextMeshProUGUI statsGang;
    //email
    public TMPro.TextMeshProUGUI comments;
    public TMPro.TextMeshProUGUI summary;

    public GameObject Paywall;

    private GameState nextState;
    private ScreenFader fader;

	/// <summary>
	/// Static, so it keeps counting across instances; each IndentEnd call adds one.
	/// </summary>
	private static int altCol = 0;
	// Last values.
	private int peopleChange = 0;
	private int policeChange = 0;
	private int gangChange = 0;
	private int mafiaChange = 0;
	private int moneyChange = 0;
	/// <summary>
	/// Count of invalid tickets caught by the random rolls. UpdateMoney turns it into the police
	/// penalty, so the rolls must happen before UpdateMoney, which they do because the condition
	/// loop follows them.
	/// </summary>
	private int reportedTickets = 0;
	private int invalidTickets = 0;
	/// <summary>
	/// Set by a missed quota or by a failing condition whose fail flag is true. Only failures
	/// recorded before UpdateMoney runs reduce the pay.
	/// </summary>
	private bool tasksFailed	= false;
	private List<DebriefingDBRow> loadedData;
	/// <summary>
	/// Captured before Initialize_Exit may advance CurrentDay, so the analytics events report the
	/// day being summarised.
	/// </summary>
	private int summaryDay;
	private bool saveGameLater = false;
	
	/// <summary>
	/// Written by BuyCallbackInfo and read in PayWall_Tick. testBuy marks that a purchase result
	/// has arrived and is cleared once it has been handled.
	/// </summary>
	private bool GameBought = false;
	private bool testBuy = false;

	/// <summary>
	/// On this day the save in Initialize_Exit is skipped and the fade-out may route to the PayWall
	/// state.
	/// </summary>
	public static int PayWallDay = 4;

	/// <summary>
	/// Uses the positive;negative;zero sections of a custom format, so the sign comes from the
	/// literal text. For example, 5 gives green "+5", -3 gives red "-3", and 250 as money gives
	/// "+$250". Zero returns an empty string and is never shown.
	/// </summary>
	private string ShowDiff(int diff, bool money=false)
	{
		if(diff> 0)
		{
			return string.Format(money ? "<color=#00AA00>{0:+$#;-$#;$0}</color>" : "<color=#00AA00>{0:+#;-#}</color>", diff);
		}
		else if(diff < 0)
		{
			return string.Format(money ? "<color=#AA0000>{0:+$#;-$#;$0}</color>" : "<color=#AA0000>{0:+#;-#}</color>", diff);
		}

		return string.Empty;
	}

	/// <summary>
	/// A middle-dot bullet followed by an opening TextMeshPro indent tag. It must be paired with
	/// IndentEnd, which closes the tag.
	/// </summary>
	private string IndentStart()
	{
		return "\u00B7 <indent=3%>";
	}

    private string IndentEnd()
	{
		altCol++;
		return "</indent>";
	}

	/// <summary>
	/// Lists each nonzero change with its localized label in the order police, mafia, gang, people,
	/// money, each entry followed by a space. A leading newline is added only if something is
	/// nonzero. For example, (5,0,0,0,-100) gives a newline, then the police label with +5, then
	/// the money label with -$100. The parameters hide the fields of the same names.
	/// </summary>
	private string AddRewardsText(int policeChange, int mafiaChange, int gangChange, int peopleChange, int moneyChange)
	{
		string str;
		if(policeChange != 0 || mafiaChange != 0 || gangChange != 0 || peopleChange != 0 || moneyChange != 0)
		{
			str = "\n";
		}
		else
		{
			str = string.Empty;
		}

		if(policeChange != 0)
		{
			str += string.Format("{0} {1} ",       Strings.GetCodeString("M_DEBRIEF_POLICE"),		ShowDiff(policeChange));
		}

		if(mafiaChange != 0)
		{
			str += string.Format("{0} {1} ",		Strings.GetCodeString("M_DEBRIEF_MAFIA"),		ShowDiff(mafiaChange));
		}

		if(gangChange != 0)
		{
			str += string.Format("{0} {1} ",		Strings.GetCodeString("M_DEBRIEF_GANG"),		ShowDiff(gangChange));
		}

		if(peopleChange != 0)
		{
			str += string.Format("{0} {1} ",		Strings.GetCodeString("M_DEBRIEF_PEOPLE"),		ShowDiff(peopleChange));
		}

		if(moneyChange != 0)
		{
			str += string.Format("{0} {1} ",		Strings.GetCodeString("M_DEBRIEF_MONEY"),		ShowDiff(moneyChange, true));
		}

		return str;
	}

	/// <summary>
	/// Quota Reached Bonus.
	/// </summary>
	/// <returns>New comment.</returns>
	private DebriefComment QuotaReached()
	{
		// Only describes the bonus. Globals.Police is changed in UpdateMoney, which repeats the
		// quota test on the total ticket count.
		comment = new DebriefComment();
		comment.statChanges[StatsChange.StatChangeType.Money]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Police]	= GameSettings.TicketQuotaPoliceBonus;
		comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
		comment.text = IndentStart() + string.Format(Strings.GetCodeString("M_DEBRIEF_TICKETSMET")) + AddRewardsText(GameSettings.TicketQuotaPoliceBonus, 0, 0, 0, 0) + IndentEnd();

		return comment;
	}

	/// <summary>
	/// Double Quota Reached Bonus.
	/// </summary>
	/// <returns>New comment.</returns>
	private DebriefComment DoubleQuotaReached()
	{
		comment = new DebriefComment();
		// Money bonus is round(Paycheck × MoneyBonus); for example, a paycheck of 100 and a
		// MoneyBonus of 0.5 give 50. The money itself is added in UpdateMoney.
		comment.statChanges[StatsChange.StatChangeType.Money]	= Mathf.RoundToInt(GameSettings.Paycheck * GameSettings.MoneyBonus);
		comment.statChanges[StatsChange.StatChangeType.Police]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
		comment.text = IndentStart() + string.Format(Strings.GetCodeString("M_DEBRIEF_TICKETSDOUBLEQUOTA")) + AddRewardsText(0, 0, 0, 0, Mathf.RoundToInt(GameSettings.Paycheck * GameSettings.MoneyBonus)) + IndentEnd();
		return comment;
	}

	private DebriefComment QuotaNotReached()
	{
		comment = new DebriefComment();
		comment.statChanges[StatsChange.StatChangeType.Money]	= 0;
		// Added to Police unchanged in UpdateMoney, so the setting's own sign decides the
		// direction.
		comment.statChanges[StatsChange.StatChangeType.Police]	= GameSettings.NoTicketQuotaPolicePenalty;
		comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
		comment.text = IndentStart() + string.Format(Strings.GetCodeString("M_DEBRIEF_TICKETSNOTMET")) + AddRewardsText(GameSettings.NoTicketQuotaPolicePenalty, 0, 0, 0, 0) + IndentEnd();

		return comment;
	}

	/// <summary>
	/// Update money at the end of the day
	/// </summary>
	private void UpdateMoney()
	{
		// Check if the ticket quota was met
		if (Globals.TicketsRequired > 0)
		{
			// The double test is separate from the if/else below, so both bonuses can apply. With
			// 3 required, 6 issued earns the money bonus and the police bonus, 4 issued earns only
			// the police bonus, and 2 issued earns the penalty.
			if (Globals.TicketsIssued >= 2 * Globals.TicketsRequired)
			{
				// Doubling
				Globals.Money += Mathf.RoundToInt(GameSettings.Paycheck * GameSettings.MoneyBonus);
			}
			if (Globals.TicketsIssued >= Globals.TicketsRequired)
			{
				// Quota Reached
				Globals.Police += GameSettings.TicketQuotaPoliceBonus;
			}
			else
			{
				// Quota Not Reached
				Globals.Police += GameSettings.NoTicketQuotaPolicePenalty;
			}
		}

		// Check to see if player reported
		if (reportedTickets > 0)
		{
			// Each reported ticket adds the penalty once; for example, 2 reports add twice
			// InvalidTicketPolicePenalty.
			Globals.Police += reportedTickets * GameSettings.InvalidTicketPolicePenalty;
		}

		// We get PayCheck!
		Globals.Money += GameSettings.Paycheck;

		// The change fields are reset to describe only the paycheck; the penalty branch overwrites
		// them again.
		moneyChange = GameSettings.Paycheck;
		mafiaChange	= 0;
		gangChange	= 0;
		peopleChange= 0;
		policeChange= 0;

		comment = new DebriefComment();
		comment.statChanges[StatsChange.StatChangeType.Money]	= GameSettings.Paycheck;
		comment.statChanges[StatsChange.StatChangeType.Police]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
		comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
		comment.text = IndentStart() + string.Format(Strings.GetCodeString("M_DEBRIEF_PAYCHECK") + AddRewardsText(0, 0, 0, 0, GameSettings.Paycheck)) + IndentEnd();
		debriefComments.Add(comment);

		// If the tasks were failed apply penalty
		if (tasksFailed)
		{
			Debug.LogFormat("[Debrief] Required tasks failed");
			// The penalty is truncated to an int. For example, a paycheck of 100 and a
			// MoneyPenalty of 0.3 give payPenalty 30 and moneyForDay 70, so the day nets +100 − 70
			// = +30.
			int paycheck	= GameSettings.Paycheck;
			int payPenalty	= (int)(paycheck * GameSettings.MoneyPenalty);
			int moneyForDay = paycheck - payPenalty;
			Globals.Money -= moneyForDay;

			moneyChange = -moneyForDay;

			mafiaChange	= 0;
			gangChange	= 0;
			peopleChange= 0;
			policeChange= 0;

			// message collects the same texts as a plain string alongside debriefComments.
			message += System.Environment.NewLine +
						System.Environment.NewLine + 
						IndentStart()+ string.Format(Strings.GetCodeString("M_DEBRIEF_PENALTY"), moneyForDay)
							+ IndentEnd();

			comment = new DebriefComment();
			comment.statChanges[StatsChange.StatChangeType.Money]	= moneyChange;
			comment.statChanges[StatsChange.StatChangeType.Police]	= 0;
			comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
			comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
			comment.text = IndentStart()+ string.Format(Strings.GetCodeString("M_DEBRIEF_PENALTY"), moneyForDay) + AddRewardsText(policeChange, mafiaChange, gangChange, peopleChange, moneyChange) + IndentEnd();
			debriefComments.Add(comment);
		}
	}

	/// <summary>
	/// get Reward or Penalties
	/// </summary>
	private void RewardOrPenltiesAndComments()
	{
		// Clears all per-day scratch state so that nothing carries over from an earlier run.
		peopleChange = 0;
		policeChange = 0;
		gangChange = 0;
		mafiaChange = 0;
		moneyChange = 0;

		reportedTickets = 0;
		tasksFailed = false;
		// For example, 7 issued and 5 valid give 2 invalid tickets.
		invalidTickets = Globals.TicketsIssued - Globals.TicketsValid;

		message = string.Empty;

		if (Globals.TicketsRequired > 0)
		{
			// An "any" goal compares the total tickets issued. Otherwise each typed goal is
			// checked against its own ticket count. If no goal is above zero, no quota comment is
			// added.
			if (Globals.Goals["any"] > 0)
			{
				// Basic or randon letter (parking, tires, lights, any)
				// TicketsIssued - total tickets issued
				// TicketsRequired - required number of tickets		
				if (Globals.TicketsIssued >= Globals.TicketsRequired)
				{
					// Report to the police HQ Quota Reached
					debriefComments.Add(QuotaReached());


					if (Globals.TicketsIssued >= 2 * Globals.TicketsRequired)
					{
						// Doubling Money
						debriefComments.Add(DoubleQuotaReached());
					}
				}
				else
				{
					// Not Reached
					tasksFailed = true;

					// Report to the police HQ Not Enough Tickets or Incorrect Tickets 				
					debriefComments.Add(QuotaNotReached());
				}
			}
			else if (Globals.Goals["parking"] > 0 || Globals.Goals["tires"] > 0 || Globals.Goals["lights"] > 0)
			{
				// Every type must reach its goal, so a type with a goal of 0 never blocks success.
				// For example, goals of 2, 0 and 1 are met by counts of 2, 0 and 1, while the
				// double needs 4, 0 and 2.
				if ((Globals.Tickets["parking"] >= Globals.Goals["parking"]) && (Globals.Tickets["tires"] >= Globals.Goals["tires"]) && (Globals.Tickets["lights"] >= Globals.Goals["lights"]))
				{
					debriefComments.Add(QuotaReached());

					// Double Quota Reached
					if ((Globals.Tickets["parking"] >= 2 * Globals.Goals["parking"]) && (Globals.Tickets["tires"] >= 2 * Globals.Goals["tires"]) && (Globals.Tickets["lights"] >= 2 * Globals.Goals["lights"]))
					{
						debriefComments.Add(DoubleQuotaReached());
					}
				}
				else
				{
					// Not Reached
					tasksFailed = true;

					// Report to the police HQ Not Enough Tickets or Incorrect Tickets 				
					debriefComments.Add(QuotaNotReached());
				}
			}
		}

		// Invalid tickets are never reported on the days listed in NoTicketCheckDays.
		bool bNoTicketCheckDay = false;
		for (int i = 0; i < GameSettings.NoTicketCheckDays.Count; i++)
		{
			if (Globals.CurrentDay == GameSettings.NoTicketCheckDays[i])
			{
				bNoTicketCheckDay = true;
				break;
			}
		}

		// Check to see if the player had a chance to wrongly issue a ticket and was caught doing it
		// TicketsValid - # of tickets valid
		// TicketsIssued - total tickets issued
		// invalid tickets = TicketsIssued - TicketsValid
		if (invalidTickets > 0 && bNoTicketCheckDay == false)
		{
			float invalidTicketReportChance = GameSettings.InvalidTicketReportChance;

			if (Globals.People > 0)
			{
				// The report chance grows with the size of People, using separate modifiers for
				// good and bad standing. At zero People only the base chance applies.
				invalidTicketReportChance += Mathf.Abs(Globals.People) / GameSettings.PeopleTicketModifierThreshold * GameSettings.PeopleGoodStandingsTicketChanceModifier;
			}
			else if (Globals.People< 0)
			{
				invalidTicketReportChance += Mathf.Abs(Globals.People) / GameSettings.PeopleTicketModifierThreshold * GameSettings.PeopleBadStandingsTicketChanceModifier;
			}

			float x2;
			// Each invalid ticket is rolled independently against the same chance, so a chance of
			// 0 or below reports none and higher chances report more on average.
			for (int i = 0; i < invalidTickets; i++)
			{
				x2 = UnityEngine.Random.Range(0f, 1f);
				if (invalidTicketReportChance > x2)
				{
					reportedTickets++;
				}
			}

			if (reportedTickets > 0)
			{
				// At least one report
				comment = new DebriefComment();
				comment.statChanges[StatsChange.StatChangeType.Money]	= 0;
				// Only shown here; the police change is applied to Globals later in UpdateMoney
				// through reportedTickets.
				comment.statChanges[StatsChange.StatChangeType.Police]	= reportedTickets * GameSettings.InvalidTicketPolicePenalty;
				comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
				comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
				comment.text = IndentStart() + string.Format(Strings.GetCodeString("M_DEBRIEF_TICKETSNOTVALID"), invalidTickets, reportedTickets) + AddRewardsText(reportedTickets * GameSettings.InvalidTicketPolicePenalty, 0, 0, 0, 0) + IndentEnd();
				debriefComments.Add(comment);
			}
			else
			{
				// Reports 0
				comment = new DebriefComment();
				comment.statChanges[StatsChange.StatChangeType.Money]	= 0;
				comment.statChanges[StatsChange.StatChangeType.Police]	= 0;
				comment.statChanges[StatsChange.StatChangeType.Mafia]	= 0;
				comment.statChanges[StatsChange.StatChangeType.Gang]	= 0;
				comment.text = IndentStart() + string.Format(Strings.GetCodeString("M_DEBRIEF_TICKETSNOTVALIDSAFE"), invalidTickets) + IndentEnd();
				debriefComments.Add(comment);
			}
		}

		//
		//	Conditions here
		//
		int lastMoney;
		// UpdateMoney runs wherever a passing condition's rewards contain "update_money", which
		// places the paycheck comments at that point in the list. If no such condition passes, it
		// runs once after the loop.
		bool bMoneyUpdated = false;

		// Rows are handled in file order, and each row gives either its rewards or its penalties,
		// never both.
		foreach (Conditions condition in conditions)
		{
			if(Globals.CheckConditions(condition.conditions))
			{
				//
				// Reward
				//
				if(condition.rewards.Contains("update_money"))
				{
					// it is updatable
					UpdateMoney();
					bMoneyUpdated = true;
				}
				else
				{
					//
					// Regular reward
					//
					int lastPeople	= Globals.People;
					// Globals is snapshotted before the rewards and compared after, so the comment
					// shows the net effect whatever the reward strings were. For example, Money
					// going from 200 to 700 gives a moneyChange of 500.
					int lastPolice	= Globals.Police;
					int lastGang	= Globals.Gang;
					int lastMafia	= Globals.Mafia;
				    lastMoney = Globals.Money;

					Globals.Rewards(condition.rewards);

					peopleChange = (Globals.People - lastPeople);
					policeChange = (Globals.Police - lastPolice);
					gangChange   = (Globals.Gang - lastGang);
					mafiaChange  = (Globals.Mafia - lastMafia);
					moneyChange  = (Globals.Money - lastMoney);

					comment = new DebriefComment();
					comment.statChanges[StatsChange.StatChangeType.Money]	= moneyChange;
					comment.statChanges[StatsChange.StatChangeType.Police]	= policeChange;
					comment.statChanges[StatsChange.StatChangeType.Mafia]	= mafiaChange;
					comment.statChanges[StatsChange.StatChangeType.Gang]	= gangChange;
					comment.statChanges[StatsChange.StatChangeType.People]	= peopleChange;


					// A row without rewards text still changes the stats but adds no comment.
					comment.text = string.IsNullOrEmpty(condition.rewardsComment) ? string.Empty : IndentStart() + Strings.GetString(condition.rstringID, condition.rewardsComment) + AddRewardsText(policeChange, mafiaChange, gangChange, peopleChange, moneyChange) + IndentEnd();

					if (!string.IsNullOrEmpty(comment.text))
					{
						debriefComments.Add(comment);
					}

					message += string.IsNullOrEmpty(condition.rewardsComment) ? string.Empty : 
									System.Environment.NewLine + IndentStart() + Strings.GetString(condition.rstringID, condition.rewardsComment) + AddRewardsText(policeChange, mafiaChange, gangChange, peopleChange, moneyChange) + IndentEnd();
				}
			}
			else
			{
				//
				// Penalty
				//
				int lastPeople	= Globals.People;
				int lastPolice	= Globals.Police;
				int lastGang	= Globals.Gang;
				int lastMafia	= Globals.Mafia;
				lastMoney   = Globals.Money;

				Globals.Penalties(condition.penalties);

				peopleChange = (Globals.People - lastPeople);
				policeChange = (Globals.Police - lastPolice);
				gangChange   = (Globals.Gang - lastGang);
				mafiaChange  = (Globals.Mafia - lastMafia);
				moneyChange  = (Globals.Money - lastMoney);


				comment = new DebriefComment();
				comment.statChanges[StatsChange.StatChangeType.Money]	= moneyChange;
				comment.statChanges[StatsChange.StatChangeType.Police]	= policeChange;
				comment.statChanges[StatsChange.StatChangeType.Mafia]	= mafiaChange;
				comment.statChanges[StatsChange.StatChangeType.Gang]	= gangChange;
				comment.statChanges[StatsChange.StatChangeType.People]	= peopleChange;

				comment.text = string.IsNullOrEmpty(condition.penaltiesComment) ? string.Empty : IndentStart() + Strings.GetString(condition.pstringID, condition.penaltiesComment) + AddRewardsText(policeChange, mafiaChange, gangChange, peopleChange, moneyChange) + IndentEnd();

				if (!string.IsNullOrEmpty(comment.text))
				{
					debriefComments.Add(comment);
				}

				message += string.IsNullOrEmpty(condition.penaltiesComment) ? string.Empty : 
									System.Environment.NewLine + IndentStart() + Strings.GetString(condition.pstringID, condition.penaltiesComment) + AddRewardsText(policeChange, mafiaChange, gangChange, peopleChange, moneyChange) + IndentEnd();

				// Uses OR, so a single failing row marks the whole day as failed, and later rows
				// cannot clear it.
				tasksFailed |= condition.fail;
			}
		}

		if(!bMoneyUpdated)
		{
			UpdateMoney();
		}
	}

	//
	//	Initialization
	//
	protected override void Awake()
	{
		// initialState is None, so nothing runs until Start selects Initialize. Instance is
		// overwritten by the most recent Awake.
		base.Awake();
		fader			= Game.Instance.screenFader;
		initialState	= DebrifingStates.None;

		Instance		= this;
	}

	void Start()
	{
		// Because in 3.5 version of Unity order of Awake calls can not be prescribed
		currentState = DebrifingStates.Initialize;
	}

	/// <summary>
	/// Initialize the state and player stats.
	/// </summary>
	private void Initialize_Enter()
	{
        // The list maps a day index to the data day used in the resource path. Only the entry
        // whose index equals CurrentDay is loaded. If CurrentDay is out of range, nothing loads
        // and conditions stays empty.
        List<int> businessDaysList = GameSettings.GetDaysList();

        for(int iDay = 0; iDay < businessDaysList.Count; ++iDay)
		{
			if(iDay == Globals.CurrentDay)
			{
                // D3 zero-pads the data day to three digits; for example, data day 3 gives 003 in
                // both parts of the path.
                string fileName = String.Format("Beat Cop Data Day {0:D3}/Debriefing{0:D3}", businessDaysList[iDay]);
                TextAsset jsonTextFile = Resources.Load(fileName) as TextAsset;
                if (jsonTextFile == null)
                {
                    Debug.LogErrorFormat("No debriefing data for day: {0} ({1})", iDay, businessDaysList[iDay]);
                }

                Debug.Log("[Debrief] Loaded data from: " + fileName);

                loadedData = JsonConvert.DeserializeObject<List<DebriefingDBRow>>(jsonTextFile.text);

			    foreach (DebriefingDBRow row in loadedData)
			    {
					Conditions	l_newCondition	= new Conditions();
				
					l_newCondition.conditions		= Globals.CleanData((List<string>)row.CONDITIONS);

					Globals.PrecompileConditions(l_newCondition.conditions);

					l_newCondition.fail				= row.FAIL;
					l_newCondition.rewards			= Globals.CleanData((List<string>)row.REWARDS);

					Globals.PrecompileRewards(l_newCondition.rewards);

					l_newCondition.rewardsComment	= row.REWARDS_COMMENT;
					l_newCondition.penalties		= Globals.CleanData((List<string>)row.PENALTIES);

					// Penalties are precompiled with the same routine as rewards.
					Globals.PrecompileRewards(l_newCondition.penalties);

					l_newCondition.penaltiesComment	= row.PENALTIES_COMMENT;
					l_newCondition.rstringID		= row.R_STRING_ID;
					l_newCondition.pstringID		= row.P_STRING_ID;

					conditions.Add(l_newCondition);
			    }
			}
		}

		// Setting currentState runs Initialize_Exit, where all the results are computed, before
		// WaitForFadeIn begins.
		currentState = DebrifingStates.WaitForFadeIn;
	}

	private void Initialize_Exit()
	{
		summaryDay = Globals.CurrentDay;

		// Received Penalty / Rewards
		RewardOrPenltiesAndComments();

		// None and the abort reasons advance to the next day's briefing unless this is the last
		// day or the demo's final day. Restart leaves CurrentDay and nextState unchanged.
		switch (Globals.EndDay)
		{
			case Game.EndDayReasons.None:
			case Game.EndDayReasons.Abort:
			case Game.EndDayReasons.AbortNoFadeOut:
                if(GameSettings.DemoDays > 0 && Globals.CurrentDay == GameSettings.DemoDays)
                {
                    Globals.EndDay = Game.EndDayReasons.DemoEnd;
                    nextState = GameState.GameOver;
                }
                else
                {
				    if (Globals.CurrentDay < Game.TotalDays)
				    {
					    Globals.CurrentDay++;
					    nextState = GameState.Briefing;
				    }
				    else
				    {
					    nextState = GameState.GameOver;
				    }
				    break;
                }
				break;
			case Game.EndDayReasons.GameOver:
				nextState = GameState.GameOver;
				break;

			// This is for restart to prevent the day being incremented
			case Game.EndDayReasons.Restart:
				break;
			default:
				break;
		}
        Debug.LogError("CD:" + Globals.CurrentDay + " PWD:" + Debrief.PayWallDay);
        // No save is made on game over, on restart, or when the advanced day equals PayWallDay.
        // For example, finishing day 3 moves CurrentDay to 4, which matches PayWallDay. That save
        // is made later in WaitForFadeOut_Tick or BuyCallbackInfo instead.
        if(nextState != GameState.GameOver && Globals.EndDay != Game.EndDayReasons.Restart && Globals.CurrentDay != Debrief.PayWallDay)
        {
            //Only save the game if not restarting
            Globals.SaveGame();
        }

        // WaitForFadeIn_Tick polls the fader every tick until it is clear.
        fader.FadeIn();
        Sounds.PostEvent("Play_DebriefingAmbient", gameObject);
	}

	/// <summary>
	/// Waits for fader to clear and then switches to review mode.
	/// </summary>
	private void WaitForFadeIn_Tick()
	{
		if (fader.IsClear())
		{
			currentState = DebrifingStates.ShowDebriefing;
		}
	}

	private void ShowDebriefing_Enter()
	{
        var eventName = "Summary Started";
        var eventData = new Dictionary<string, object>
        {
            {"Day", summaryDay},
        };
        Analytics.CustomEvent(eventName, eventData);
        Menus.EnableInGameMenu(true);
	}

	private void ShowDebriefing_Exit()
	{
        Menus.EnableInGameMenu(false);
	}

    /// <summary>
    /// Public; this is the only shown way to leave ShowDebriefing. It clears the autosave data
    /// before the fade-out starts.
    /// </summary>
    public void EndScene()
    {
        InGameSaveManager.ClearAutoSaveData();
        InGameSaveManager.RemoveUnneededSaves(Globals.CurrentDay.ToString(), "1900");
        currentState = DebrifingStates.WaitForFadeOut;
    }

	private void WaitForFadeOut_Enter()
	{
		fader.FadeOut();
        Sounds.PostEvent("Stop_DebriefingAmbient", gameObject);
	}

	private void WaitForFadeOut_Tick()
	{
		if (fader.IsBlack())
		{
            Debug.LogError("CD:" + Globals.CurrentDay + " PWD:" + Debrief.PayWallDay);
            // Goes to Finish unless it is the paywall day and the full game is not owned on a
            // platform other than iPhone. Otherwise the PayWall state is entered.
            if(Globals.CurrentDay != Debrief.PayWallDay || TelteVel.GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame") || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                Debug.LogError("CD:" + Globals.CurrentDay + " PWD:" + Debrief.PayWallDay);
                // The save that Initialize_Exit skipped on the paywall day is made here.
                if(Globals.CurrentDay == Debrief.PayWallDay)
                {
                    Globals.SaveGame();
                }
                currentState = DebrifingStates.Finish;
            }
            else
            {
                currentState = DebrifingStates.PayWall;
            }
		}
	}

    private void PayWall_Enter()
    {
        Paywall.GetComponent<PayWall>().StartShowCoroutine(BuyCallbackInfo);
    }

    private void BuyCallbackInfo(string name, bool successful)
    {
        // A purchase counts only if it succeeded and the product name contains one of these
        // identifiers; string.Contains is case-sensitive.
        if ((name.Contains("BeatCopTestFullVersion")
         || name.Contains("Beat Cop Full Game")  // Android
         || name.Contains("beat_cop_full_game") // iOS
         || name.Contains("FullGame")) // Test
         && successful)
        {
            GameBought = true;
            Globals.SaveGame();
        }
        else
        {
            GameBought = false;
        }

        // The result is handled on the next PayWall_Tick. If nothing was bought, the flag is
        // cleared and the state stays at PayWall until another result arrives.
        testBuy = true;
    }

    private void PayWall_Tick()
    {
        if(testBuy)
        {
            if(GameBought)
            {
                // GoToFinish is passed as the callback of the hide coroutine.
                Paywall.GetComponent<PayWall>().StartHideCoroutine(GoToFinish);
                testBuy = false;
            }
            else
            {
                testBuy = false;
            }
        }
    }

    public void GoToFinish()
    {
        currentState = DebrifingStates.Finish;
    }

    private void PayWall_Exit()
    {
    }

	/// <summary>
	/// Move to the next state at the end
	/// </summary>
	private void Finish_Enter()
	{
        // Analytics
        var eventName = "App Started";
        var eventData = new Dictionary<string, object>
        {
            {"Day",         Build.Version.VersionString},
            {"Money",       Globals.Money},
            {"Stamina",     Globals.Stamina},
            {"People",      Globals.People},
            {"Police",      Globals.Police},
            {"Mafia",       Globals.Mafia},
            {"Gang",        Globals.Gang}
        };
        Analytics.CustomEvent(eventName, eventData);

        eventName = "Summary Ended";
        eventData = new Dictionary<string, object>
        {
            {"Day", summaryDay},
        };
        Analytics.CustomEvent(eventName, eventData);

        // Hands the chosen state to Game, then parks this machine in None so that no further state
        // methods run.
        Game.Instance.CurrentState = nextState;
        currentState = DebrifingStates.None;
    }

    private void OnDisable()
    {
        // Stops the ambient sound even if the object is disabled partway through the summary.
        Sounds.PostEvent("Stop_DebriefingAmbient", gameObject);
    }
}
