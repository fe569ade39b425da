/*
 * Animates the end-of-day stat summary. Start reads each stat's day-start value from
 * Globals.GameVariables, takes the change since then from the live Globals values, draws the start
 * values and launches AnimationCor. The coroutine works in order: it counts each changed stat from
 * start to current, snaps all stats into the stats dictionary, moves kartka to finalPos, then
 * shows each Debrief comment and adds its stat changes on top of stats. People is shown as a
 * standing phrase built from peopleStats, not as a number. A key press sets quickMode, which cuts
 * most waits and speeds the counting a hundredfold.
 */
using System.Collections;
using System.Collections.Generic;
using PathologicalGames;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebriefAnimated : MonoBehaviour {

    public TextMeshProUGUI daySummaryText;

    public Dictionary<StatsChange.StatChangeType, int> startStats       = new Dictionary<StatsChange.StatChangeType, int>();
    public Dictionary<StatsChange.StatChangeType, int> initialStatsChange   = new Dictionary<StatsChange.StatChangeType, int>();
    public Dictionary<StatsChange.StatChangeType, int> stats             = new Dictionary<StatsChange.StatChangeType, int>();
    private float mouseScroll;
    private bool updateScrollBar;

    public Debrief debriefScript;
    public GameObject commentPrefab;
    public GameObject bubblePrefab;
    public RectTransform kartka;
    public Dictionary<StatsChange.StatChangeType, string> statTexts = new Dictionary<StatsChange.StatChangeType, string>();
    public Transform panelStats;
    public Scrollbar scrollBar;
    public Button resumeButton;

    public Dictionary<StatsChange.StatChangeType, int> commentInitialValues = new Dictionary<StatsChange.StatChangeType, int>();
    public Dictionary<StatsChange.StatChangeType, int> commentFinalValues = new Dictionary<StatsChange.StatChangeType, int>();
    private bool quickMode;
    public List<DebriefComment> comments = new List<DebriefComment>();
    public Vector3 finalPos = Vector3.one;
    public float flySpeed;
    public float statChangeSpeed = 1;
    public float initialStatChangeSpeed = 0.5f;
    public float waitPerWord = .2f;
    public Dictionary<StatsChange.StatChangeType, StatsUI> statsUI = new Dictionary<StatsChange.StatChangeType, StatsUI>();
    public StatsUI[] statsUIEdit;

    public int peopleStats;
    private float waitTimePerComment;
	
    /// <summary>
    /// Builds the statsUI lookup from the inspector array before Start reads it; when two entries
    /// share a type, the first is kept and later ones are ignored.
    /// </summary>
    private void Awake() {
        for(int i = 0; i < statsUIEdit.Length; i++) {
            if(!statsUI.ContainsKey(statsUIEdit[i].type)) {
                statsUI.Add(statsUIEdit[i].type, statsUIEdit[i]);
            }
        }
    }

    private void Start () {
        // peopleStats is only seeded from startStats at the end of Start, so this shows the
        // standing for whatever peopleStats holds at this moment.
        statsUI[StatsChange.StatChangeType.People].statText.text = GetPeopleStandingsText();
        comments = debriefScript.debriefComments;
        daySummaryText.text = string.Format(Strings.GetCodeString("M_DEBRIEF_SUMMARY"), Globals.CurrentDay);
        // Each non-People label is a prefix that the current number is appended to; the Money
        // prefix ends with a dollar sign.
        statTexts[StatsChange.StatChangeType.Money] = Strings.GetCodeString("M_DEBRIEF_MONEY") + " $";
        statTexts[StatsChange.StatChangeType.Police] = Strings.GetCodeString("M_DEBRIEF_POLICE") + " ";
        statTexts[StatsChange.StatChangeType.Mafia] = Strings.GetCodeString("M_DEBRIEF_MAFIA") + " ";
        statTexts[StatsChange.StatChangeType.Gang] = Strings.GetCodeString("M_DEBRIEF_GANG") + " ";
        // People's label is the standing phrase itself, rebuilt from peopleStats whenever People
        // is drawn.
        statTexts[StatsChange.StatChangeType.People] = GetPeopleStandingsText();
        startStats[StatsChange.StatChangeType.Money] = Globals.GameVariables["money_day_start"];
        startStats[StatsChange.StatChangeType.Police] = Globals.GameVariables["police_day_start"];
        startStats[StatsChange.StatChangeType.Mafia] = Globals.GameVariables["mafia_day_start"];
        startStats[StatsChange.StatChangeType.Gang] = Globals.GameVariables["gang_day_start"];
        startStats[StatsChange.StatChangeType.People] = Globals.GameVariables["people_day_start"];
        // The day's change is the live value minus the day-start value; for example, a start money
        // of 100 and a Globals.Money of 250 give a change of 150.
        initialStatsChange[StatsChange.StatChangeType.Money] = Globals.Money - startStats[StatsChange.StatChangeType.Money];
        initialStatsChange[StatsChange.StatChangeType.Police] = Globals.Police - startStats[StatsChange.StatChangeType.Police];
        initialStatsChange[StatsChange.StatChangeType.Mafia] = Globals.Mafia - startStats[StatsChange.StatChangeType.Mafia];
        initialStatsChange[StatsChange.StatChangeType.Gang] = Globals.Gang - startStats[StatsChange.StatChangeType.Gang];
        initialStatsChange[StatsChange.StatChangeType.People] = Globals.People - startStats[StatsChange.StatChangeType.People];
        // Shows every stat at its start value. Each value is split across two sliders by sign: 40
        // puts 40 on the positive slider and 0 on the negative one, while -30 puts 0 and 30.
        foreach (StatsChange.StatChangeType type in startStats.Keys) {
            // People is skipped because its text is already the standing phrase.
            if(type != StatsChange.StatChangeType.People) {
                statsUI[type].statText.text = statTexts[type] + startStats[type];
            }
            if(statsUI[type].statPositiveSlider != null) {
                statsUI[type].statPositiveSlider.value = Mathf.Max(0, startStats[type]);
            }
            if(statsUI[type].statNegativeSlider != null) {
                statsUI[type].statNegativeSlider.value = -Mathf.Min(startStats[type], 0);
            }
        }
        peopleStats = startStats[StatsChange.StatChangeType.People];
        StartCoroutine(AnimationCor());
	}

    /// <summary>
    /// Returns an opening TextMeshPro color tag that callers close with &lt;/color&gt;; zero counts
    /// as red, since only values above zero are green.
    /// </summary>
    private string GetFontColor(int fromValue) {
        return fromValue > 0 ? "<color=green>" : "<color=red>";
    }

    /// <summary>
    /// Same rule as GetFontColor: zero gives red.
    /// </summary>
    private Color GetColorFromValue(int fromValue) {
        return fromValue > 0 ? Color.green : Color.red;
    }

    /// <summary>
    /// Returns the standing phrase for People, and otherwise a type label plus a signed number, so
    /// 5 gives "+5", -3 gives "-3" and 0 gives "0". Callers here pass None, which matches no case,
    /// so the bubble text is the signed number alone.
    /// </summary>
    private string GetTextFromValue(int fromValue, StatsChange.StatChangeType statType) {
        if(statType == StatsChange.StatChangeType.People) { return GetPeopleStandingsText(); }
        string statValue = string.Empty;
        switch (statType) {
            case StatsChange.StatChangeType.Gang: statValue = "GANG: "; break;
            case StatsChange.StatChangeType.Money: statValue = "MONEY: "; break;
            case StatsChange.StatChangeType.Police: statValue = "POLICE: "; break;
            case StatsChange.StatChangeType.Mafia: statValue = "MAFIA: "; break;
        }
        if (fromValue > 0) {
            statValue += "+" + fromValue;
        }else if(fromValue < 0) {
            statValue += fromValue;
        }else {
            statValue += "0";
        }
        return statValue;
    }

    /// <summary>
    /// The thresholds are inclusive: 25 or more is liked, -25 or less is disliked, and -24 to 24 is
    /// neutral.
    /// </summary>
    private string GetPeopleStandingsText() {
        string standing = Strings.GetCodeString("M_PEOPLE_NEUTRAL");
        if(peopleStats >= 25) {
            standing = Strings.GetCodeString("M_PEOPLE_LIKE");
        }else if(peopleStats <= -25) {
            standing = Strings.GetCodeString("M_PEOPLE_DISLIKE");
        }
        return standing;
    }

    private IEnumerator AnimationCor() {
        float t = 0;
        // These floats are shared by the day-change phase and the comment phase.
        float statValue = 0;
        float finalStatValue = 0;
        float initialStatValue = 0;
        yield return new WaitForSeconds(1f);
        foreach (StatsChange.StatChangeType type in startStats.Keys) {
            // A stat with no change gets no bubble and no count; it keeps the start value drawn in
            // Start until the snap pass below.
            if(initialStatsChange[type] == 0) { continue; }
            initialStatValue = startStats[type];
            finalStatValue = initialStatsChange[type] + initialStatValue;
            // A pooled bubble is attached to the stat's text and placed at its right edge, offset
            // by the width of the text rect.
            GameObject go = PoolManager.Pools["Debrief"].Spawn("DebriefBubble").gameObject;
            go.transform.SetParent(statsUI[type].statText.transform);
            go.transform.localPosition = Vector3.right*statsUI[type].statText.rectTransform.rect.width;
            BubbleFX bfx = go.GetComponent<BubbleFX>();
            bfx.Init(GetColorFromValue(initialStatsChange[type]), GetTextFromValue(initialStatsChange[type], StatsChange.StatChangeType.None));
            // In quick mode the pause before counting is skipped.
            if(!quickMode) { yield return new WaitForSeconds(0.5f);  }
            t = 0;
            // t advances by deltaTime times initialStatChangeSpeed, so at the default of 0.5 the
            // count takes about two seconds; quick mode multiplies each step by 100.
            while (t <= 1) {
                statValue = Mathf.Lerp(initialStatValue, finalStatValue, t);
                if (statsUI[type].statPositiveSlider != null) {
                    statsUI[type].statPositiveSlider.value = Mathf.Max(0, statValue);
                }
                if (statsUI[type].statNegativeSlider != null) {
                    statsUI[type].statNegativeSlider.value = -Mathf.Min(0, statValue);
                }
                if (statTexts.ContainsKey(type)) {
                    if (type == StatsChange.StatChangeType.People) {
                        // The cast truncates toward zero while counting; the exact rounded value
                        // is set once t reaches 1.
                        peopleStats = (int)statValue;
                        statsUI[type].statText.text = GetPeopleStandingsText();
                    }else { 
                        statsUI[type].statText.text = statTexts[type] + GetFontColor(initialStatsChange[type]) + ((int)statValue).ToString() + "</color>";
                    }
                }
                if (quickMode) { t += 100 * Time.deltaTime * initialStatChangeSpeed; }
                else           { t += Time.deltaTime * initialStatChangeSpeed; }
                // The lerp on this frame used a t below 1, so once t reaches 1 the text is
                // overwritten with the rounded final value. The sliders keep the last interpolated
                // value until the snap pass below.
                if (t >= 1 && statTexts.ContainsKey(type)) {
                    if (type == StatsChange.StatChangeType.People) {
                        peopleStats = Mathf.RoundToInt(finalStatValue);
                        statsUI[type].statText.text = GetPeopleStandingsText();
                    }
                    else {
                        statsUI[type].statText.text = statTexts[type] + GetFontColor(initialStatsChange[type]) + Mathf.RoundToInt(finalStatValue).ToString() + "</color>";
                    }
                }
                yield return null;
            }
        }
        // Snaps all five stats, changed or not, to start plus change and stores them in stats,
        // which the comment phase then adds to. The non-People text set here carries no color tag.
        foreach (StatsChange.StatChangeType type in startStats.Keys) {
            stats[type] = startStats[type] + initialStatsChange[type];
            if(type == StatsChange.StatChangeType.People) {
                peopleStats = stats[type]; 
                statsUI[type].statText.text = GetPeopleStandingsText();
            }else {
                statsUI[type].statText.text = statTexts[type] + stats[type];
            }
            if(statsUI[type].statPositiveSlider != null) {
                statsUI[type].statPositiveSlider.value = Mathf.Max(0, stats[type]);
            }
            if(statsUI[type].statNegativeSlider != null) {
                statsUI[type].statNegativeSlider.value = -Mathf.Min(stats[type],0);
            }
        }
        if(!quickMode) { yield return new WaitForSeconds(1f); }
        // Each frame kartka covers a deltaTime*flySpeed fraction of the remaining distance (ten
        // times that in quick mode), so it slows as it nears finalPos; once it is within 2 units
        // it is placed exactly.
        while (Vector3.Distance(kartka.localPosition, finalPos) > 2f) {
            if (quickMode) {
                kartka.localPosition = Vector3.Lerp(kartka.localPosition, finalPos, Time.deltaTime * flySpeed * 10);
            } else {
                kartka.localPosition = Vector3.Lerp(kartka.localPosition, finalPos, Time.deltaTime * flySpeed);
            }
            yield return null;
        }
        kartka.localPosition = finalPos;
        for (int i = 0; i < comments.Count; i++) {
            waitTimePerComment = 0f;
            // The delay before each comment grows with its own length: each space adds
            // waitPerWord, so "go home now" has two spaces and gives 0.4 seconds, which the Max
            // below raises to the 1-second minimum.
            for(int j = 0; j < comments[i].text.Length;j++) {
                if(comments[i].text[j] == ' ') {
                    waitTimePerComment += waitPerWord;
                }
            }
            if(!quickMode) { yield return new WaitForSeconds(Mathf.Max(1f, waitTimePerComment));  }
            GameObject commentGO = PoolManager.Pools["Debrief"].Spawn("Comment").gameObject;
            commentGO.transform.SetParent(panelStats.transform);

            TextMeshProUGUI dcTAnim = commentGO.GetComponent<TextMeshProUGUI>();
            dcTAnim.text = comments[i].text;
            Transform commentTransform = commentGO.transform;
            // SetParent with its default argument keeps the object's world scale, so the local
            // scale is reset to one after reparenting.
            commentTransform.localScale = Vector3.one;
            updateScrollBar = true;

            // Forces a canvas layout pass for the new text and waits for the frame to finish
            // before the stat changes start.
            Canvas.ForceUpdateCanvases();
            yield return new WaitForEndOfFrame();

            // This half-second pause, and the 0.1-second pause after the bubbles, are kept even in
            // quick mode.
            yield return new WaitForSeconds(0.5f);
            // Each stat's start and end are recorded and stats is advanced at once, so the next
            // comment starts from this comment's totals. Every key in statChanges must already be
            // in stats and statsUI, or the lookup throws. A zero change is still recorded but gets
            // no bubble.
            foreach (StatsChange.StatChangeType type in comments[i].statChanges.Keys) {
                commentInitialValues[type] = stats[type];
                commentFinalValues[type] = comments[i].statChanges[type] + commentInitialValues[type];
                stats[type] = commentFinalValues[type];
                if (comments[i].statChanges[type] == 0) { continue; }
                GameObject go = PoolManager.Pools["Debrief"].Spawn("DebriefBubble").gameObject;
                go.transform.SetParent(statsUI[type].statText.transform);
                go.transform.localPosition = Vector3.right*statsUI[type].statText.rectTransform.rect.width;
                BubbleFX bfx = go.GetComponent<BubbleFX>();
                bfx.Init(GetColorFromValue(comments[i].statChanges[type]), GetTextFromValue(comments[i].statChanges[type], StatsChange.StatChangeType.None));
            }
            yield return new WaitForSeconds(0.1f);
            t = 0;
            Dictionary<StatsChange.StatChangeType, float> statValues = new Dictionary<StatsChange.StatChangeType, float>();
            // Uses the same counting scheme as the day-change loop, at statChangeSpeed per second:
            // about one second at the default of 1.
            while (t <= 1) {
                foreach (StatsChange.StatChangeType type in comments[i].statChanges.Keys) {
                    statValues[type] = Mathf.Lerp(commentInitialValues[type], commentFinalValues[type], t);
                    if (statsUI[type].statPositiveSlider != null) {
                        statsUI[type].statPositiveSlider.value = Mathf.Max(0, statValues[type]);
                    }
                    if (statsUI[type].statNegativeSlider != null) {
                        statsUI[type].statNegativeSlider.value = -Mathf.Min(0, statValues[type]);
                    }
                    // The sliders follow every key in statChanges, but the text is rewritten only
                    // for stats whose change is nonzero.
                    if (statTexts.ContainsKey(type) && comments[i].statChanges[type] != 0) {
                        if (type == StatsChange.StatChangeType.People) {
                            // For display, People and the other non-Money stats are clamped to
                            // -100..100 and Money is floored at 0, so a Money total of -20 shows
                            // "0"; the values stored in stats stay unclamped.
                            peopleStats = Mathf.Clamp(Mathf.RoundToInt(statValues[type]), -100, 100);
                            statsUI[type].statText.text = GetPeopleStandingsText();
                        }
                        else if (type == StatsChange.StatChangeType.Money) {
                            statsUI[type].statText.text = "<line-height=130%>" + statTexts[type] + GetFontColor(comments[i].statChanges[type]) + " " + Mathf.Max(0, Mathf.RoundToInt(statValues[type])).ToString() + "</color>";
                        }
                        else {
                            statsUI[type].statText.text ="<line-height=130%>" + statTexts[type] + GetFontColor(comments[i].statChanges[type]) + " " + Mathf.Clamp(Mathf.RoundToInt(statValues[type]), -100, 100).ToString() + "</color>";
                        }
                          
                    }
                }
                if (quickMode) { t += Time.deltaTime * statChangeSpeed * 100.0f; }
                else           { t += Time.deltaTime * statChangeSpeed; }
                yield return null;
            }
            // Snaps the sliders and text to the exact final values. Unlike in the counting loop,
            // this text has no color tag and is also rewritten for keys whose change is zero.
            foreach (StatsChange.StatChangeType type in comments[i].statChanges.Keys) {
                if (statsUI[type].statPositiveSlider != null) {
                    statsUI[type].statPositiveSlider.value = Mathf.Max(0, commentFinalValues[type]);
                }
                if (statsUI[type].statNegativeSlider != null) {
                    statsUI[type].statNegativeSlider.value = -Mathf.Min(0, commentFinalValues[type]);
                }
                if (statTexts.ContainsKey(type)) {
                    if (type == StatsChange.StatChangeType.People) {
                        // This reads commentFinalValues, not statValues from the last loop step,
                        // so People ends on its exact final value.
                        peopleStats = Mathf.Clamp(Mathf.RoundToInt(commentFinalValues[type]), -100, 100);
                        statsUI[type].statText.text = GetPeopleStandingsText();
                    }
                    else if (type == StatsChange.StatChangeType.Money) {
                        statsUI[type].statText.text = "<line-height=130%>" + statTexts[type]  + Mathf.Max(0, Mathf.RoundToInt(commentFinalValues[type])).ToString();
                    }
                    else {
                        statsUI[type].statText.text = "<line-height=130%>" + statTexts[type]  + Mathf.Clamp(Mathf.RoundToInt(commentFinalValues[type]), -100, 100).ToString();
                    }

                }
            }
        }
        // After one more frame the resume button becomes usable.
        yield return null;
        resumeButton.interactable = true;
	}

    /// <summary>
    /// Any key press switches to quick mode for the rest of the animation; nothing in this class
    /// sets it back.
    /// </summary>
    private void Update() {
        if(Input.anyKeyDown) {
            quickMode = true;
        }
    }
}
