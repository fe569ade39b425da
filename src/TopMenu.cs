/*
 * In-game top menu that refreshes itself on every enable. It fills the localized labels and sets
 * the achievements button to open either achievements or Google Play, depending on
 * OptionsMenu.ShowAchievementButton. It also disables the load-game button during briefing and
 * debriefing. A disabled button is shown by halving its label alpha while keeping its colour.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TopMenu : MonoBehaviour
{
    public TextMeshProUGUI continueText;
    public TextMeshProUGUI rewindText;
    public TextMeshProUGUI restartText;
    public TextMeshProUGUI optionsText;
    public TextMeshProUGUI mainText;
    public Button loadGameButton;
    public Button achievementsButton;

    void OnEnable()
    {
        // Runs on every enable, so changes to the option or the language take effect the next time
        // the menu opens.
        ControlAchievementBtn();
        continueText.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("M_IGMENU_CONTINUE"));
        rewindText.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("M_MENU_REWIND"));
        restartText.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("M_IGMENU_RESTART"));
        optionsText.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("M_IGMENU_OPTIONS"));
        mainText.text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("M_IGMENU_MAIN"));

        // Alpha 0.5 marks the disabled state. The else branch restores alpha 1 for the other
        // states.
        if (Game.Instance.CurrentState == GameState.Debriefing || Game.Instance.CurrentState == GameState.Briefing)
        {
            loadGameButton.interactable = false;
            Color loadgameColor = loadGameButton.GetComponentInChildren<TextMeshProUGUI>().color;
            loadGameButton.GetComponentInChildren<TextMeshProUGUI>().color = new Color(loadgameColor.r, loadgameColor.g, loadgameColor.b, 0.5f);
        }
        else
        {
			loadGameButton.interactable = true;
            Color loadgameColor = loadGameButton.GetComponentInChildren<TextMeshProUGUI>().color;
            loadGameButton.GetComponentInChildren<TextMeshProUGUI>().color = new Color(loadgameColor.r, loadgameColor.g, loadgameColor.b, 1.0f);
        }
    }

    private void ControlAchievementBtn()
    {
        if (OptionsMenu.ShowAchievementButton)
        {
            // RemoveAllListeners clears only listeners added in code, so re-enabling the menu
            // never stacks handlers.
            achievementsButton.onClick.RemoveAllListeners();
            achievementsButton.onClick.AddListener(AchievementAction);
            achievementsButton.GetComponentInChildren<TextMeshProUGUI>().text = AutoLocalize.RemoveConstantSizesFromString(Strings.GetCodeString("ACHIEVEMENTS_BTN_NEW").ToUpper());
        }
        else
        {
            achievementsButton.onClick.RemoveAllListeners();
            achievementsButton.onClick.AddListener(GooglePlayAction);
            // This label is fixed text and is not looked up through Strings.
            achievementsButton.GetComponentInChildren<TextMeshProUGUI>().text = "GOOGLE PLAY";
        }
    }

    private void GooglePlayAction()
    {
        Menus.Instance.GooglePlay_Button();
    }
    private void AchievementAction()
    {
        Menus.Instance.Achievement_Button();
    }
}
