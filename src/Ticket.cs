/*
 * Ticket form whose issue button is enabled only when at least one violation toggle and both the
 * issuedBy and badgeNo toggles are on. Start collects the child toggles. OnEnable clears them on
 * later openings. ValidateValues recomputes the button state. IssueAndBadge flips both signature
 * toggles together, and HighlighIssueAndBadge swaps their sprites.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using TMPro;

public class Ticket : MonoBehaviour
{
    public Button issueButton;
    public Toggle lights;
    public Toggle plates;
    public Toggle tires;
	public Toggle parking;
	public Toggle issuedBy;
	public Toggle badgeNo;
    public TextMeshProUGUI platesNo;
    public Image progressBar; 

    List<Toggle> toggles = new List<Toggle>();

    public void ValidateValues()
    {
        bool oneSelected = false;

        // Every collected toggle except the two signature toggles counts as a violation, including
        // any extra child toggles beyond the four fields.
        for (int i = 0; i < toggles.Count; ++i)
        {
            Toggle toggle = toggles[i];
            if(toggle == issuedBy || toggle == badgeNo)
            {
                continue;
            }

            oneSelected = oneSelected || toggle.isOn;
        }

        issueButton.interactable = oneSelected && issuedBy.isOn && badgeNo.isOn;
    }

    public void IssueAndBadge()
    {
        // Each toggle is inverted separately, so if the two differ they stay different.
        issuedBy.isOn = !issuedBy.isOn;
        badgeNo.isOn = !badgeNo.isOn;
        
        ValidateValues();
    }

    void Start()
    {
        // By default only toggles on active children are collected.
        Toggle[] fountToggles = gameObject.GetComponentsInChildren<Toggle>();
        foreach (Toggle toggle in fountToggles)
        {
            toggles.Add(toggle);
        }

        issueButton.interactable = false;
    }

    /// <summary>
    /// On the first enable OnEnable runs before Start, when the list is still empty. The reset
    /// therefore affects reopenings only.
    /// </summary>
    void OnEnable()
    {
        for (int i = 0; i < toggles.Count; ++i)
        {
            Toggle toggle = toggles[i];
            toggle.isOn = false;
        }

        issueButton.interactable = false;
    }

    public void UpdateProgressBar(float currentVal, float maxVal)
    {
        // Negative ratios are clamped to 0. For example, 3 of 10 gives 0.3 and -2 of 10 gives 0.
        progressBar.fillAmount = Mathf.Max(0.0f, currentVal / maxVal);
    }

    public void HighlighIssueAndBadge(bool value)
    {
        if (value)
        {
            // Each toggle supplies its own highlighted and standard sprites through a SpriteBank
            // component.
            issuedBy.GetComponentInChildren<Image>().sprite = issuedBy.GetComponent<SpriteBank>().HighlightedSprite;
            badgeNo.GetComponentInChildren<Image>().sprite = badgeNo.GetComponent<SpriteBank>().HighlightedSprite;
        }
        else
        {
            issuedBy.GetComponentInChildren<Image>().sprite = issuedBy.GetComponent<SpriteBank>().StandardSprite;
            badgeNo.GetComponentInChildren<Image>().sprite = badgeNo.GetComponent<SpriteBank>().StandardSprite;
        }
    }
}
