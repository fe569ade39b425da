/*
 * Runs the load-game screen: on enable it builds one LoadButton per readable save file. A gamepad
 * or remote then moves the selection among those entries and the cancel and accept buttons, and
 * the list scrolls to keep the chosen entry visible. A pressed LoadButton stores its path in the
 * static savePath; acceptBtn reads it, blocks days at or past the paywall when the full game is
 * not owned, and either loads at once or asks for confirmation. The scrollbar fades out each frame
 * and becomes opaque again whenever its value changes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using TMPro;
using System;
using System.Collections.Generic;
using System.Linq;
using TelteVel;
using TelteVel.Interface;

public class LoadGameMenu : MonoBehaviour
{
    /// <summary>
    /// Set by LoadButton.onButtonPress and cleared by cancelBtn; while it is empty, acceptBtn does
    /// nothing.
    /// </summary>
    public static string savePath = string.Empty;
    public static string saveName = string.Empty;
    /// <summary>
    /// Carries a prefix from prepareStatsText to prepareDateText for one button; the date call uses
    /// it and then clears it.
    /// </summary>
    string lastLang = string.Empty;

    private static LoadGameMenu _instance;

    public GameObject loadGameScrollView;
    public Button cancelButton;
    public Button acceptButton;
    public GameObject scrollViewContent;
    public GameObject loadButtonPrefab;
    public ConfirmationWindow confirmationWindow;
    public Scrollbar verticalScrollbar;
    public GameObject logo;
    public GameObject blur_animated;
    private bool loadButtonSelected;

    /// <summary>
    /// Index of the selected child under scrollViewContent, or -1 when focus is on cancel or
    /// accept.
    /// </summary>
    int choosenButton = -1;

    /// <summary>
    /// Latch that lets a held stick move the selection only once; it is set again only after both
    /// axes return to within 0.05 of centre.
    /// </summary>
    bool untouched;

    public static LoadGameMenu Instance
    {
        get
        {
            return _instance;
        }
        private set
        {
            // A second registration is logged as an error, but the newer instance still replaces
            // the old one.
            if (_instance != null)
            {
                Debug.LogError("[LoadGameMenu] Singleton already set");
            }

            _instance = value;
        }
    }

    void Awake()
    {
        Instance = this;
        // Awake runs before the deactivation, so Instance is already set while the menu starts
        // hidden; OnEnable then runs each time the menu is opened.
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        // Each opening starts the list at the top.
        loadGameScrollView.GetComponent<ScrollRect>().verticalNormalizedPosition = 1;
        verticalScrollbar.onValueChanged.AddListener((value) => ValueChangeCheck());
        if(logo != null)
        {
            logo.SetActive(false);
            blur_animated.SetActive(false);
        }

        SetLoadButtons();
    }

    void OnDisable()
    {
        if (logo != null)
        {
            logo.SetActive(true);
            blur_animated.SetActive(true);
            // On TV platforms focus returns to the main menu's rewind button so the remote still
            // has a selection.
            if (Game.isTvOS || Game.IsAndroidTV)
                MainMenu.Instance.rewindBtn.Select();
        }
        else
            if (Game.isTvOS || Game.IsAndroidTV)
                if (MainMenu.Instance != null)
                    MainMenu.Instance.rewindBtn.Select();
    }

    void Start()
    {

    }



    void Update()
    {
        // Dividing by timeScale scales the input back up when time is slowed: with timeScale 0.5,
        // an axis of 0.6 becomes 1.2 and is clamped to 1.
        var horizontal = Mathf.Clamp(Input.GetAxis("Horizontal") / Time.timeScale, -1f, 1f);
        var vertical = Mathf.Clamp(Input.GetAxis("Vertical") / Time.timeScale, -1f, 1f);
        var color = verticalScrollbar.image.color;
        // Alpha falls by the frame time, so a fully opaque scrollbar fades out in about one second
        // unless ValueChangeCheck restores it.
        color = new Color(color.r, color.g, color.b, color.a - Time.deltaTime);
        var color2 = verticalScrollbar.GetComponent<Image>().color;
        color2 = new Color(color2.r, color2.g, color2.b, color2.a - Time.deltaTime);

        verticalScrollbar.image.color = color;
        verticalScrollbar.GetComponent<Image>().color = color2;

        if (Mathf.Abs(horizontal) <= 0.05f && Mathf.Abs(vertical) <= 0.05f)
        {
            untouched = true;
        }
        // Navigation is ignored while the confirmation window's parent is shown.
        if (!confirmationWindow.transform.parent.gameObject.activeSelf && untouched)
        {
            if (horizontal <= -0.05f)
            {
                cancelButton.Select();
                loadButtonSelected = false;
                choosenButton = -1;
                untouched = false;
            }
            if (horizontal >= 0.05f)
            {
                acceptButton.Select();
                loadButtonSelected = false;
                choosenButton = -1;
                untouched = false;

            }
            if (vertical <= -0.05f)
            {
                if (loadButtonSelected == true)
                {
                    // Moving down wraps around: with 5 buttons at index 4, (4 + 1) % 5 selects
                    // index 0.
                    scrollViewContent.transform.GetChild((choosenButton + 1) % scrollViewContent.transform.childCount).GetComponent<Button>().Select();
                    loadButtonSelected = true;
                    choosenButton = ((choosenButton + 1) % scrollViewContent.transform.childCount);
                    scrollViewPort(Vector2.down);
                }
                else
                {
                    // With no save entry focused, the first move down or up selects the first
                    // entry, if there is one.
                    if (scrollViewContent.transform.childCount > 0)
                    {
                        scrollViewContent.transform.GetChild(0).GetComponent<Button>().Select();
                        loadButtonSelected = true;
                        choosenButton = 0;
                        scrollViewPort(Vector2.down);
                    }

                }
                untouched = false;
            }
            if (vertical >= 0.05f)
            {
                if (loadButtonSelected == true)
                {
                    // Moving up from the first entry wraps to the last; otherwise the index drops
                    // by one, which is never negative here.
                    if (choosenButton == 0)
                    {
                        scrollViewContent.transform.GetChild(scrollViewContent.transform.childCount - 1).GetComponent<Button>().Select();
                        loadButtonSelected = true;
                        choosenButton = scrollViewContent.transform.childCount - 1;
                    }
                    else
                    {
                        scrollViewContent.transform.GetChild((choosenButton - 1) % scrollViewContent.transform.childCount).GetComponent<Button>().Select();
                        loadButtonSelected = true;
                        choosenButton = ((choosenButton - 1) % scrollViewContent.transform.childCount);
                    }
                    scrollViewPort(Vector2.up);

                }
                else
                {
                    if (scrollViewContent.transform.childCount > 0)
                    {
                        scrollViewContent.transform.GetChild(0).GetComponent<Button>().Select();
                        loadButtonSelected = true;
                        choosenButton = 0;
                        scrollViewPort(Vector2.up);
                    }
                }
                untouched = false;
            }
        }
    }

    public void ValueChangeCheck()
    {
        // Any scrollbar movement makes it fully opaque again, restarting the fade applied in
        // Update.
        Color color = verticalScrollbar.image.color;
        color = new Color(color.r, color.g, color.b, 1.0f);
        Color color2 = verticalScrollbar.GetComponent<Image>().color;
        color2 = new Color(color2.r, color2.g, color2.b, 1.0f);

        verticalScrollbar.image.color = color;
        verticalScrollbar.GetComponent<Image>().color = color2;
    }

    private void SetLoadButtons()
    {
        // Every file in the save directory is tried, and one for which ReadDataFromAutoSave
        // returns null gets no button.
        var info = new DirectoryInfo(InGameSaveManager.BeatCopInDaySavesPath);
        var files = info.GetFiles();
        foreach (var file in files)
        {
            Dictionary<string, int> arg;
            arg = InGameSaveManager.ReadDataFromAutoSave(file);
            if (arg == null)
            {
                continue;
            }
            GameObject loadButtonPrefabInstance = Instantiate(loadButtonPrefab);
            GameObject obj = loadButtonPrefabInstance;
            obj.GetComponent<LoadButton>().GameTimeText.text = prepareGameTimeText(file, arg);
            // Stats must be prepared before the date, because prepareStatsText sets lastLang,
            // which prepareDateText uses as a prefix and then clears.
            obj.GetComponent<LoadButton>().StatsText.text = prepareStatsText(arg);
            obj.GetComponent<LoadButton>().DateText.text = prepareDateText(file);
            obj.GetComponent<LoadButton>().savePath = file.FullName;
            obj.GetComponent<LoadButton>().saveName = file.Name;
            obj.transform.SetParent(scrollViewContent.transform);
        }
        // Preselects the first entry so a controller has focus as soon as the list appears.
        if (scrollViewContent.transform.childCount > 0)
        {
            scrollViewContent.transform.GetChild(0).GetComponent<Button>().Select();
            loadButtonSelected = true;
            choosenButton = 0;
        }
    }

    string prepareGameTimeText(FileInfo saveFile, Dictionary<string, int> saveData)
    {
        // Characters 19 to 22 of the file name are shown as two two-character fields joined by a
        // colon, below the localized day name, so the name needs at least 23 characters.
        return AutoLocalize.RemoveConstantSizesFromString(
                DaysHandler.DayInLanguage(saveData["day"]) +
                "\n" +
                saveFile.Name.Substring(19, 2) +
                ":" +
                saveFile.Name.Substring(21, 2)
            );
    }

    string prepareStatsText(Dictionary<string, int> saveData)
    {
        string saveMoney = string.Format(Strings.GetCodeString("M_REWIND_MONEY"), saveData["money"]);
        string debriefPolice = Strings.GetCodeString("M_DEBRIEF_POLICE_SHORT");
        string debriefMafia = Strings.GetCodeString("M_DEBRIEF_MAFIA_SHORT");
        string debriefGangs = Strings.GetCodeString("M_DEBRIEF_GANG_SHORT");

        string TextForLang = saveMoney + "\n" + debriefPolice + saveData["police"] + " " + debriefMafia + saveData["mafia"] + " " + debriefGangs + saveData["gang"];

        // lastLang is derived from the assembled text and kept for the following prepareDateText
        // call.
        this.lastLang = ProfileChooser.GetLang(TextForLang);
        return AutoLocalize.RemoveConstantSizesFromString(TextForLang);
    }

    string prepareDateText(FileInfo saveFile)
    {
        // Shows the file's last access time as two-digit day, month and year, then a 12-hour clock
        // time on a new line.
        string SaveDateTimeForLang = lastLang + string.Format("{0:dd/MM/yy \nhh:mm:ss}", saveFile.LastAccessTime);
        lastLang = string.Empty;
        return SaveDateTimeForLang;
    }

    public void cancelBtn()
    {
        MainMenu.Instance.ShowButtons();
        MainMenu.Instance.SetAdditionalObjects(true);
        ClearContent();
        gameObject.SetActive(false);
        // Outside the main menu, control returns to the in-game top menu with its load button
        // focused.
        if (Game.Instance.CurrentState != GameState.MainMenu)
        {
            Menus.Instance.ChangeState(InGameMenuState.TopMenu);
            Menus.Instance.topMenu.GetComponent<TopMenu>().loadGameButton.Select();
        }
        // Clearing the choice means a later accept does nothing until another entry is pressed.
        savePath = string.Empty;
        saveName = string.Empty;
    }

    public void acceptBtn()
    {
        if (savePath != string.Empty)
        {
            var splittedPath = savePath.Split(Path.DirectorySeparatorChar);
            var fileName = splittedPath[splittedPath.Length - 1];
            int day;
            // Characters 16 and 17 of the file name are parsed as the day number used for the
            // paywall check.
            if (int.TryParse(fileName.Substring(16, 2), out day))
            {
                try
                {
                    // Without the full game, a day at or past Debrief.PayWallDay starts the
                    // purchase and closes the menu instead of loading. Any exception from this
                    // check is caught, and execution continues to the load step.
                    if (!GamingPlatformManager.InAppPurchases.IsDlcPurchased("FullGame"))
                    {
                        if (day >= Debrief.PayWallDay)
                        {
                            Debug.LogError("You should buy full game first");
                            GamingPlatformManager.InAppPurchases.BuyDlc("FullGame");
                            cancelBtn();
                            return;
                        }
                    }
                }
                catch
                {

                }
                finally
                {
                    // Runs whether or not the check threw.
                    Debug.LogError("Day: " + day);
                }
            }
            else
            {
                Debug.LogError("Cannot Parse");
            }
            // Loading the newest autosave skips confirmation; any other save asks first, with the
            // accept and cancel handlers attached.
            if (savePath != InGameSaveManager.GetLastAutoSave("NO").FullName)
            {
                confirmationWindow.Show("M_LOADGAME_CONFIRMATION", true, string.Empty, true);
                confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Accept, ConfirmationAcceptHandler);
                confirmationWindow.AddListener(ConfirmationWindow.ButtonType.Cancel, ConfirmationDenyHandler);

            }
            else
            {
                ConfirmationAcceptHandler();
            }
        }
    }
    public void ConfirmationAcceptHandler()
    {
        InGameSaveManager.SwitchGameOver(false);
        // From the main menu, the menu state changes and this screen closes; in game, the level
        // controller fades out to load.
        if (Game.Instance.CurrentState == GameState.MainMenu)
        {
            MainMenu.Instance.LoadForceChangeState();
            LoadGameMenu.Instance.gameObject.SetActive(false);
        }
        else
        {
            GameLevelController.Instance.LoadForceFade();
        }
    }

    public void ConfirmationDenyHandler()
    {
        confirmationWindow.Hide();
    }

    public void ClearContent()
    {
        // Each child is detached before Destroy because Destroy takes effect only at the end of
        // the frame; without the detach, childCount would not fall and the loop would not end.
        while (scrollViewContent.transform.childCount > 0)
        {
            GameObject child = scrollViewContent.transform.GetChild(0).gameObject;
            scrollViewContent.transform.GetChild(0).SetParent(null);
            Destroy(child);
        }
    }

    /// <summary>
    /// Steps the scrollbar, the third child of the scroll view's parent, by 0.01 until the selected
    /// button's position lies inside the mask rectangle.
    /// </summary>
    public void scrollViewPort(Vector2 vec)
    {
        if (vec.y > 0)
        {
            Mask mask = scrollViewContent.transform.parent.gameObject.GetComponent<Mask>();

            while (!RectTransformUtility.RectangleContainsScreenPoint(mask.rectTransform, scrollViewContent.transform.GetChild(choosenButton).GetComponent<RectTransform>().position))
            {
                // Upward steps raise the value: near the end it snaps to exactly 1, and from 1 it
                // wraps to 0, for a selection that wrapped from first to last. For example, 0.995
                // snaps to 1, then goes to 0 if the entry is still not visible.
                if (scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value + 0.01f > 1 && scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value != 1)
                {
                    scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value = 1f;
                }
                else if (scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value == 1)
                {
                    scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value = 0;
                }
                else
                {
                    scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value += 0.01f;
                }
            }

        }
        else if (vec.y < 0)
        {
            Mask mask = scrollViewContent.transform.parent.gameObject.GetComponent<Mask>();

            while (!RectTransformUtility.RectangleContainsScreenPoint(mask.rectTransform, scrollViewContent.transform.GetChild(choosenButton).GetComponent<RectTransform>().position))
            {
                // Downward steps mirror this: values below 0.01 snap to 0, and from 0 the value
                // jumps to 1.
                if (scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value - 0.01f < 0 && scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value != 0)
                {
                    scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value = 0;
                }
                else if (scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value == 0)
                {
                    scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value = 1;
                }
                else
                {
                    scrollViewContent.transform.parent.parent.GetChild(2).GetComponent<Scrollbar>().value -= 0.01f;
                }
            }

        }
    }
}
