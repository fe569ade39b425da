/*
 * Keeps a shared ring buffer of recent log lines, which any code can add to through the static
 * Print, and shows them in a text field. Update redraws after new lines arrive and drops the
 * oldest line after ten seconds without new ones.
 */
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class DebugConsole : MonoBehaviour {
    public TextMeshProUGUI console;

    private const int LINES = 11;
    private static string[] buffer = new string[LINES];
    /// <summary>
    /// head == tail means empty, so at most LINES - 1 = 10 lines are kept. The eleventh Print moves
    /// head past the oldest line.
    /// </summary>
    private static int head = 0;
    private static int tail = 0;
    private static bool update = false;
    private static float scrollTimer = 0f;
    private const float TIME = 10f;

    public static void Print(string format, params object[] args)
    {
        var line = string.Format(format, args);
        var text = string.Format("{0, 8} | {1}\n", Time.frameCount, line);
        buffer[tail] = text;
        tail = (tail + 1) % LINES;
        if (tail == head)
        {
            head = (head + 1) % LINES;
        }
        update = true;
    }

    void Update ()
    {
        if (update)
        {
            console.text = string.Empty;
            for (int i = head; i != tail; i = (i + 1) % LINES)
            {
                console.text += buffer[i];
            }
            update = false;
            scrollTimer = TIME;
        }
        else
        {
            scrollTimer = Mathf.Max(scrollTimer - Time.deltaTime, 0f);
            // Each new Print resets the timer, so lines scroll off only while nothing is being
            // printed.
            if (scrollTimer == 0f && head != tail)
            {
                head = (head + 1) % LINES;
                if (head != tail)
                {
                    scrollTimer = TIME;
                }
                update = true;
            }
        }
    }
}
