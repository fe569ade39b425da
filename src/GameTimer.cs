/*
 * Draws the game clock each frame from the hhmm integer returned by Game.CurrentGameTime. While
 * TimeScale is below 0.9 it hides the display and pulses zzzImage instead. While down is set,
 * through the button methods, it shows the time left until 18:00 rather than the clock.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameTimer : MonoBehaviour {

    public Text hoursL, hoursR, colon, minutesL, minutesR, am, pm;
	public GameObject display;
	public Image zzzImage;

	bool down;

	Color opa = new Color(1, 1, 1, 0.9f);
	Color tra = new Color(1, 1, 1, 0.2f);

	public void PressButton() {
		down = !down;
	}

	public void ButtonDown() {
		down = true;
	}

	public void ButtonUp() {
		down = false;
	}

	void Start()
    {
		down = false;
    }

    void Update()
    {
		if (Game.Instance == null) {
			return;
		}
		    
		if (Game.Instance.TimeScale < 0.9f) {
			if (!zzzImage.gameObject.activeInHierarchy) {
				zzzImage.gameObject.SetActive (true);
			}
			if (display.activeInHierarchy) {
				display.SetActive (false);
			}
			// The lerp factor (cos + 1) / 2 swings between 0 (alpha 0.9) and 1 (alpha 0.2) about
			// every 2.1 seconds.
			zzzImage.color = Color.Lerp (opa, tra, (Mathf.Cos (3.0f * Time.time % (2.0f * Mathf.PI)) + 1) * 0.5f );
		} else {
			if (zzzImage.gameObject.activeInHierarchy) {
				zzzImage.gameObject.SetActive (false);
			}
			if (!display.activeInHierarchy) {
				display.SetActive (true);
			}
		}

		int t = Game.CurrentGameTime();
		int hours = t / 100;
        int minutes = t % 100;
        if (down)
        {
			// Counts down to 18:00: at 1415, hours becomes 4 and minutes 45, and because minutes
			// is nonzero hours drops to 3, giving 3:45.
			hours = 18 - hours;
			minutes = (60 - minutes) % 60;
			if (minutes != 0)
				hours--;
			t = hours * 100 + minutes;
			am.text = "";
			pm.text = "";
			hours = t / 100;
			minutes = t % 100;
        }
        else
        {
			// The digits turn red from 17:50 onward.
			if (t < 1750) {
				hoursL.color = Color.black;
				hoursR.color = Color.black;
				colon.color = Color.black;
				minutesL.color = Color.black;
				minutesR.color = Color.black;
			} else {
				hoursL.color = Color.red;
				hoursR.color = Color.red;
				colon.color = Color.red;
				minutesL.color = Color.red;
				minutesR.color = Color.red;
			}
			
			if (t < 1200) {
				am.text = "AM";
				pm.text = "";
			} else {
				am.text = "";
				pm.text = "PM";
			}

            // Converts to 12-hour form; 12:00 to 12:59 stay as 12.
            if (t >= 1300)
            {
                t -= 1200;
            }
            hours = t / 100;
			// Minutes are floored to a multiple of five, so 47 shows as 45; the countdown shows
			// exact minutes.
			minutes = (t % 100) / 5 * 5;
        }
			
		// The leading hour digit is left blank below 10.
		hoursL.text = (hours >= 10) ? "" + (hours / 10) : "";
        hoursR.text = "" + (hours % 10);
        minutesL.text = "" + (minutes / 10);
        minutesR.text = "" + (minutes % 10);
        // The colon blinks, shown on even whole seconds.
        if ((((int)(Time.time)) % 2) == 0) {
            colon.text = ":";
        } else {
            colon.text = "";
        }
    }

}
