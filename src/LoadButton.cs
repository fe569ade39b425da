/*
 * One save-slot entry that holds its labels and file path; pressing it copies the path and name
 * into LoadGameMenu's statics, which acceptBtn reads.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;


public class LoadButton : MonoBehaviour
{
    public TextMeshProUGUI GameTimeText;
    public TextMeshProUGUI StatsText;
    public TextMeshProUGUI DateText;
    public string savePath;
    public string saveName;
    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Reset every frame because reparenting under the scroll content keeps world scale and can
        // change the local scale.
        GetComponent<RectTransform>().localScale = Vector3.one;
    }

    public void onButtonPress()
    {
        LoadGameMenu.savePath = savePath;
        LoadGameMenu.saveName = saveName;
    }
}
