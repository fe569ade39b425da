/*
 * Copies DisplayVersion.watermarkText into its label on the first Update, then disables itself.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class Watermark : MonoBehaviour
{
    private TextMeshProUGUI text;

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Update()
    {
        text.text = DisplayVersion.watermarkText;
        this.enabled = false;
    }
}
