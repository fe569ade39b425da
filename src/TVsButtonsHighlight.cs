/*
 * Highlights one button among TV slot buttons: a static field holds the selected button, and each
 * instance compares itself with it in LateUpdate to choose the selected or default sprite.
 */
using UnityEngine;
using ProceduralNoiseProject;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BehaviorDesigner.Runtime;
using SA.Android.Graphics;
using TelteVel.Interface;

public class TVsButtonsHighlight : MonoBehaviour {
	public Sprite selectedSprite;
	public Sprite defaultSprite;
    public Transform SlotsTransform; 
	void Start () {
    }
	public static Button selected;

	/// <summary>
	/// -1 selects this object's own Button, found through its parent and sibling index; other
	/// values pick that child of SlotsTransform.
	/// </summary>
	public void TVsSelectButton(int no){
        if (no == -1)
        {
            no = transform.GetSiblingIndex();
            selected = transform.parent.GetChild(no).GetComponent<Button>();
        }
        else
            selected = SlotsTransform.GetChild(no).GetComponent<Button>();
    }
	void LateUpdate(){
		if (selected == GetComponent<Button> ()) {
			GetComponent<Button> ().image.sprite = selectedSprite;
		} else {
			GetComponent<Button> ().image.sprite = defaultSprite;
		}

	}
}
