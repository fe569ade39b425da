/*
 * Lets a UI button fall back to other navigation targets when its usual neighbours are hidden. On
 * Awake it records the button's original up, down, left and right targets and subscribes to two
 * OptionsMenu events. One event swaps each inactive target for the matching inspector-assigned
 * Selectable, and the other restores the recorded originals.
 */
using UnityEngine;
using ProceduralNoiseProject;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class RedirectMove : MonoBehaviour {
	Button thisButton;
	public Selectable upSelectable = null;
	public Selectable downSelectable = null;
	public Selectable leftSelectable = null;
	public Selectable rightSelectable = null;

	Selectable standardUpS;
	Selectable standardDownS;
	Selectable standardLeftS;
	Selectable standardRightS;
	/// <summary>
	/// Requires a Button on the same object, since all navigation is read from and written to it.
	/// </summary>
	void Awake () {
		thisButton = GetComponent<Button> ();
		// Static events are subscribed here and unsubscribed in OnDestroy.
		OptionsMenu.CheckButtonEnabled += CheckButtonsEnabled;
		OptionsMenu.ResetButtonsNavigation += ReturnToStandard;
		standardUpS = thisButton.navigation.selectOnUp;
		standardDownS = thisButton.navigation.selectOnDown;
		standardLeftS = thisButton.navigation.selectOnLeft;
		standardRightS = thisButton.navigation.selectOnRight;
	}
	
	void OnDestroy () {
		OptionsMenu.CheckButtonEnabled -= CheckButtonsEnabled;
		OptionsMenu.ResetButtonsNavigation -= ReturnToStandard;
	}

	// Update is called once per frame
	void Update () {
	}
	/// <summary>
	/// A direction changes only when its current target exists and IsActive is false; null targets
	/// stay null, and an unassigned fallback leaves that direction null. Navigation is a struct, so
	/// each change copies it, edits the copy and assigns it back.
	/// </summary>
	public void CheckButtonsEnabled(){
		
		if(thisButton.navigation.selectOnUp != null){
			if(!thisButton.navigation.selectOnUp.IsActive()){
				Navigation nav = thisButton.navigation;
				nav.selectOnUp = upSelectable;
				thisButton.navigation = nav;
			}
		}
		if(thisButton.navigation.selectOnDown != null){
			if(!thisButton.navigation.selectOnDown.IsActive()){
				Navigation nav = thisButton.navigation;
				nav.selectOnDown = downSelectable;
				thisButton.navigation = nav;
			}
		}
		if(thisButton.navigation.selectOnRight != null){
			if(!thisButton.navigation.selectOnRight.IsActive()){
				Navigation nav = thisButton.navigation;
				nav.selectOnRight = rightSelectable;
				thisButton.navigation = nav;
			}
		}
		if(thisButton.navigation.selectOnLeft != null){
			if(!thisButton.navigation.selectOnLeft.IsActive()){
				Navigation nav = thisButton.navigation;
				nav.selectOnLeft = leftSelectable;
				thisButton.navigation = nav;
			}
		}
	}
	/// <summary>
	/// Restores all four directions from the values captured in Awake, undoing any redirects.
	/// </summary>
	public void ReturnToStandard(){
		Navigation nav = thisButton.navigation;
		nav.selectOnUp = standardUpS;
		nav.selectOnDown = standardDownS;
		nav.selectOnLeft = standardLeftS;
		nav.selectOnRight = standardRightS;
		thisButton.navigation = nav;
	}
}
