/*
 * Runs the intercom dialog for an interior. Show fills the GUI name slots from the interior's
 * tenants, and the GUI reports clicks and closes through the handlers that Start wires up. A click
 * blocks the GUI and picks that button's conversation list from InteriorsManager.intConversations.
 * An empty list unblocks after a short delay; otherwise a delayed conversation runs between two
 * anchor transforms that Update keeps over the GUI portraits. TalkEnd, passed as the conversation
 * callback, clears the conversing state and the per-button flag, then hands control back to the
 * player controller according to flags set during the talk.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Intercom : MonoBehaviour {
	IntercomGUI gui;
	Transform player;
	Transform speaker;

	Transform guiPlayer;
	Transform guiSpeaker;

	InteriorNPC interior;
	public bool conversing;
	List<string> conversations;

	string idFlag;

	/// <summary>
	/// Needs Start to have run so gui is set, and needs a non-null attachedEvent, because the
	/// tenant names come from that event's interior.
	/// </summary>
	public void Show(InteriorNPC _interior) {
		interior = _interior;
		UpdateNames(interior.attachedEvent.interior);
		gui.gameObject.SetActive(true);
		InGameSaveManager.intercomIsOn = true;
	}

	public void Hide() {
		gui.gameObject.SetActive(false);
		InGameSaveManager.intercomIsOn = false;
	}

	public void Block() {
		gui.blocker.SetActive(true);
	}

	public void Unblock() {
		gui.blocker.SetActive(false);
	}

	// GUI gives close event
	void Closed() {
		// Closing is ignored while a conversation runs; conversing is set in Clicked and cleared
		// only in TalkEnd.
		if(!conversing) {
			Hide();
			Game.Instance.PC.IntercomAbort();
		}
	}

	public void UpdateNames(string interior) {
		// Writes one label per tenant slot (ten, from InteriorDefaults), so gui.names must have at
		// least that many entries.
		for(int i = 0; i < InteriorsManager.interiorDefaults[interior].tenants.Length; i++) {
			gui.names[i].text = InteriorsManager.interiorDefaults[interior].tenants[i];
		}
	}

	// GUI gives us these messages:
	//  - button click => Clicked(index)
	//  - close => Closed()
	void Clicked(int button) {
		Block();

		// Priority 0 maps to row 0 and any other priority to row 1, matching how InteriorsManager
		// stores the table; e.g. priority 3 uses row 1, and if that row's list for the button is
		// empty, row 0 is tried next.
		int tmpPrio = (interior.attachedEvent.priority == 0) ? 0 : 1;
		conversations = InteriorsManager.intConversations[interior.attachedEvent.interior][tmpPrio][button];

		if(conversations.Count == 0) {
			conversations = InteriorsManager.intConversations[interior.attachedEvent.interior][0][button];
		}

		if(conversations.Count == 0) {
			Debug.Log("[Intercom] Nobody home started");
			Invoke("EmptyEnd", UnityEngine.Random.Range(0.5f, 0.7f));

		} else {
			conversing = true;
			// Cleared before the talk so that TalkEnd only continues into the interior if this
			// conversation sets the flag again.
			Globals.ClearFlag("m_enter");
			UpdateSpeakersPosition();
			// button is zero-based while flag names are one-based: button 0 sets "intercom_1".
			idFlag = "intercom_" + (button+1);
			Globals.SetFlag(idFlag);
			// Invoke calls by method name, so renaming StartConversation or EmptyEnd breaks the
			// delayed call.
			Invoke("StartConversation", UnityEngine.Random.Range(1f, 2f));
			Debug.Log("[Intercom] Conversation started");
		}

		Sounds.PostEvent("Play_Intercom", gameObject);
	}

	void EmptyEnd() {
		Unblock();
	}

	// Called by conversation callback
	void TalkEnd() {
		conversing = false;
		Unblock();
		Globals.ClearFlag(idFlag);
		// m_enter is checked first; if neither flag is set, the intercom stays open and unblocked
		// for another button.
		if(Globals.FlagIsSet("m_enter")) {
			Game.Instance.PC.IntercomContinue();
		}
		else if(Globals.FlagIsSet("m_intercom_exit")) {
			Game.Instance.PC.IntercomAbort();
			Globals.ClearFlag("m_intercom_exit");
		}
	}

	// Event wait start
	void StartConversation() {
		// Picks one conversation at random from the list chosen in Clicked.
		Conversations.Instance.Talk(player.gameObject, speaker.gameObject, Globals.RandomElement(conversations), null, TalkEnd);
	}

	void UpdateSpeakersPosition() {
		// The GUI portrait positions are mapped from screen to world space so the speaking anchors
		// follow the portraits.
		player.position = Camera.main.ScreenToWorldPoint(guiPlayer.position);
		speaker.position = Camera.main.ScreenToWorldPoint(guiSpeaker.position);
	}

	void OnDestroy() {
		// Cancels pending EmptyEnd or StartConversation calls so they can't run after this object
		// is gone.
		CancelInvoke();
	}

	void Update() {
		if(conversing) {
			UpdateSpeakersPosition();
		}
	}

	void Start() {
		player = new GameObject().transform;
		player.name = "IntercomPlayerAnchor";
		player.SetParent(transform);

		speaker = new GameObject().transform;
		speaker.name = "IntercomSpeakerAnchor";
		speaker.SetParent(transform);

		gui = Game.Instance.intercomGUI;
		guiPlayer = gui.player.transform;
		guiSpeaker = gui.speaker.transform;

		gui.buttonHandler = Clicked;
		gui.closeHandler = Closed;

		// Starts hidden with intercomIsOn reset, after the handlers are in place.
		Hide();
	}
}
