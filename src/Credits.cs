/*
 * Credits scene driven by a state machine. It fades in from black, scrolls the credits rect upward
 * at a constant speed, and fades out when the scroll ends or Escape is pressed. Once the screen is
 * black it sends the game back to the main menu. Audio and analytics events mark the start, the
 * skip or the finish, and the stop.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;
using Prime31.StateKitLite;


public class Credits : StateKitLite<CreditsStates>
{
	private ScreenFader fader;

    public RectTransform rect;

    const float SCROLL_SPEED = 24f;
    private float newY;
    private float endY;

    void Start ()
    {
        initialState = CreditsStates.Initialize;
    }

	void Initialize_Enter()
    {
        fader = Game.Instance.screenFader;

        fader.Black ();
		fader.FadeIn ();
        
		currentState = CreditsStates.WaitForFadeIn;

        Sounds.PostEvent( "Play_Credits", this.gameObject );
        Analytics.CustomEvent( "Credits Started" );
    }

	void WaitForFadeIn_Tick()
    {
		if (fader.IsClear ())
		{
			currentState = CreditsStates.Show;
		}
    }

    public void EndScene()
    {
        Analytics.CustomEvent( "Credits Skipped" );
        FinishScene();
    }

    private void FinishScene()
    {
        currentState = CreditsStates.WaitForFadeOut;
    }

    void Show_Enter()
    {
        newY = rect.anchoredPosition.y;
        // Scrolls the rect's full height plus 360 units. For example, a start y of 0 and a height
        // of 1000 end once newY passes 1360, about 57 s at 24 units per second.
        endY = rect.anchoredPosition.y + rect.sizeDelta.y + 360;
    }

	void Show_Tick()
	{
        if ( GlobalInput.GetKeyDown ( KeyCode.Escape ) )
        {
            EndScene();
        }
        else
        {
            // Kept as a float so that sub-pixel movement each frame accumulates instead of being
            // lost to the rounding below.
            newY += SCROLL_SPEED * Time.deltaTime;

            // The position is snapped to whole units, while newY keeps the exact value.
            rect.anchoredPosition = new Vector2(rect.anchoredPosition.x, Mathf.RoundToInt(newY));

            if ( newY > endY )
            {
                Analytics.CustomEvent( "Credits Finished" );
                FinishScene();
            }
        }
    }

	void WaitForFadeOut_Enter()
    {
        fader.FadeOut ();

        Sounds.PostEvent( "Stop_Credits", this.gameObject );
    }

	void WaitForFadeOut_Tick()
    {
		if (fader.IsBlack ())
		{
			currentState = CreditsStates.Done;
		}
    }

	void Done_Enter()
    {
        Game.Instance.CurrentState = GameState.MainMenu;
        // Tells MainMenu that it is being entered from the credits.
        MainMenu.fromCredits = true;
    }
}
