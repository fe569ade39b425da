/*
 * Logs the build version and writes it into the attached text. On console builds the text also
 * says whether the debug trigger is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(TextMeshProUGUI))]
public class DisplayVersion : MonoBehaviour
{
    public static string watermarkText = string.Empty;

    private TextMeshProUGUI text;

    void Awake()
    {
        text = GetComponent<TextMeshProUGUI>();
    }

    void Start()
    {
        Debug.LogFormat("[Display Version] Beat Cop version {0}", Build.Version.VersionString);
        if (GameSettings.Console)
        {
            if (SRDebug.Instance.IsTriggerEnabled)
            {
                // The size tag has no closing tag, so it applies to the whole line.
                text.text = string.Format("<size=12>Version {0} (Console)", Build.Version.VersionString);
            }
            else
            {
                text.text = string.Format("<size=12>Version {0} (Console No Trigger)", Build.Version.VersionString);
            }
        }
        else
        {
            text.text = string.Format("<size=12>Version {0}", Build.Version.VersionString);
        }
    }
}
