/*
 * Rewind screen for browsing saved days and restarting from one of them. Init loads every save and
 * selects the last one. The Next and Prev buttons step currentIndex within bounds. Each change
 * refreshes the day number, title and stats, and restarts a fade-in of the day panel that Update
 * drives. Play opens a confirmation window; accepting hides the menus and passes currentIndex to
 * MainMenu.RewindTime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RewindTimeMenu : MonoBehaviour
{
    public TextMeshProUGUI DayCounterText;
    public TextMeshProUGUI DayTitle;
    public TextMeshProUGUI DayStats;
    public Button NextDayBtn;
    public Button PrevDayBtn;
    public Button PlayBtn;
    public Button ExitBtn;
    public GameObject DayInfo;
    public CanvasGroup dayInfoCGroup;

    private List<Globals.SavedData> saves;
    private int currentIndex;

    private float cAlpha;

    public void Init()
    {
        saves = new List<Globals.SavedData>(Globals.LoadAllSaveGames());
        // Starts on the last save in the order returned by LoadAllSaveGames.
        currentIndex = saves.Count - 1;

        UpdatePrefabData();
        ShowDayInfoCanvas();
        
        // On TV platforms focus goes to Play so the remote can navigate.
        if (Game.isTvOS || Game.IsAndroidTV)
        {
            PlayBtn.Select();
        }
    }

    public void NextDayBtnHandler()
    {
        // The index is clamped at both ends, with no wraparound.
        if (currentIndex < saves.Count - 1)
        {
            currentIndex++;
            UpdatePrefabData();
            ShowDayInfoCanvas();
        }
    }

    public void PrevDayBtnHandler()
    {
        if(currentIndex > 0)
        {
            currentIndex--;
            UpdatePrefabData();
            ShowDayInfoCanvas();
        }
    }

    public void ExitBtnHandler()
    {
        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        MainMenu.Instance.HideRewindTime();
    }

    public void PlayBtnHandler()
    {
        Menus.Instance.confirmationWindow.Show("M_CONFIRMATION_REWIND", true, string.Empty, true);
        // Accept rewinds and Cancel only closes the window.
        Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationAcceptHandler);
        Menus.Instance.confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationDenyHandler);
    }

	private void ConfirmationAcceptHandler()
    { 
        InGameSaveManager.SwitchGameOver(false);
        Menus.Instance.confirmationWindow.Hide();
        Menus.Instance.ChangeState(InGameMenuState.Hidden);
        MainMenu.Instance.HideRewindTime();
        // The index is passed as a position in the list loaded by Init, not as a day number.
        MainMenu.Instance.RewindTime(currentIndex);
    }

    private void ConfirmationDenyHandler()
    {
        if (Game.IsAndroidTV || Game.isTvOS)
        {
            PlayBtn.Select();
        }
        Menus.Instance.confirmationWindow.Hide();
    }

    private void ClearPrefabData()
    {
        DayCounterText.text = string.Empty;
    }

    private void ShowDayInfoCanvas()
    {
        // Resets alpha to 0. Update then raises it back to 1.
        cAlpha = 0f;
        dayInfoCGroup.alpha = cAlpha;
    }

    private void UpdatePrefabData()
    {
        int day;
        // A missing key leaves day at 0, because TryGetValue sets the out value to default. The
        // same holds for the stats below.
        saves[currentIndex].GameVariables.TryGetValue("day", out day);
        
        // Pads to three digits: 7 gives "007" and 42 gives "042". Days of 100 or more get "0100"
        // and so on.
        if (day < 10)
        {
            DayCounterText.text = "00" + day.ToString();
        }
        else
        {
            DayCounterText.text = "0" + day.ToString();
        }

        int mafia;
        saves[currentIndex].GameVariables.TryGetValue("mafia", out mafia);
        int police;
        saves[currentIndex].GameVariables.TryGetValue("police", out police);
        int gang;
        saves[currentIndex].GameVariables.TryGetValue("gang", out gang);
        int money;
        saves[currentIndex].GameVariables.TryGetValue("money", out money);

        DayTitle.text = DaysHandler.GetMOTD(day) + "\n" + DaysHandler.GetDescription(day);
        DayTitle.text = AutoLocalize.RemoveConstantSizesFromString(DayTitle.text);
        DayTitle.text = AutoLocalize.SplitToLines(DayTitle.text, true);

        // Money goes through the localized format string. The police, mafia and gang values are
        // appended after their short labels.
        DayStats.text = string.Format(Strings.GetCodeString("M_REWIND_MONEY"), money) + " " 
            + Strings.GetCodeString("M_DEBRIEF_POLICE_SHORT") + police + " "
            + Strings.GetCodeString("M_DEBRIEF_MAFIA_SHORT") + mafia + " "
            + Strings.GetCodeString("M_DEBRIEF_GANG_SHORT") + gang;
        DayStats.text = AutoLocalize.RemoveConstantSizesFromString(DayStats.text);
    }

    void Update()
    {
        if(cAlpha < 1.0f)
        {
            // Dividing by 0.5 takes the panel from transparent to opaque in half a second. For
            // example, at 60 fps each frame adds about 0.033.
            cAlpha += UnityEngine.Time.deltaTime / 0.5f;
            dayInfoCGroup.alpha = cAlpha;
        }
    }
}
