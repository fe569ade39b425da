/*
 * Shows a debug list of in-app purchase test entries as colored boxes on screen. Entries live in a
 * static list that any code can add to through AddInApp. The first Awake seeds two samples, and
 * OnGUI draws every entry while fbDebugShow is set.
 */
using System.Collections.Generic;
using UnityEngine;

public class InAppTestClass
{
    public Dictionary<string, object> iapParameters = new Dictionary<string, object>();
    public float Price;
    public string PriceCurrencyCode;
    public bool Success;

    public InAppTestClass(float P, string PCC, Dictionary<string, object> IAP, bool S)
    {
        Price = P;
        PriceCurrencyCode = PCC;
        iapParameters = IAP;
        Success = S;
    }
}

public class FB_SDK_Test : MonoBehaviour
{
    private int width = 400;
    private int startx = 20;
    private int x = 20;

    private int starty = 20;
    private int y = 20;

    private int height = 50;
    private int spacing = 20;
    private static List<InAppTestClass> InAppList = new List<InAppTestClass>();

    public static bool FirstTime = true;
    public static bool fbDebugShow = true;

    private void Awake()
    {
        // FirstTime and the list are static and outlive this object, so later instances do not add
        // the samples again.
        if (FirstTime)
        {
            var iap = new Dictionary<string, object>();
            iap["mygame_packagename"] = "INAPP TEST TRUE";
            var iap2 = new Dictionary<string, object>();
            iap2["mygame_packagename"] = "INAPP TEST FALSE";

            AddInApp(new InAppTestClass(99.99f, "PLN", iap, true));
            AddInApp(new InAppTestClass(99.99f, "USD", iap2, false));
            FirstTime = false;
        }
    }

    public static void SetDebugShow(bool val)
    {
        fbDebugShow = val;
    }

    public static void AddInApp(InAppTestClass InApp)
    {
        InAppList.Add(InApp);
    }

    private void OnGUI()
    {
        if (fbDebugShow)
        {
            // OnGUI can run several times per frame, so the layout restarts at starty on each
            // call. Entries stack 70 units apart, at 20, 90, 160 and so on.
            y = starty;

            foreach (var InApp in InAppList)
            {
                var fontStyle = new GUIStyle();
                fontStyle.fontSize = 32;

                // Success entries are drawn green and failed ones red.
                if (InApp.Success)
                {
                    GUI.color = Color.green;
                }
                else
                {
                    GUI.color = Color.red;
                }

                // Each entry's dictionary must contain the "mygame_packagename" key, or the
                // indexer throws.
                GUI.Box(new Rect((float) x, (float) y, width, height),
                    InApp.iapParameters["mygame_packagename"] + " " + InApp.Price + " " + InApp.PriceCurrencyCode,
                    fontStyle);
                y += height + spacing;
            }
        }
    }
}
