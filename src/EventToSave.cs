/*
 * Plain data holders for saving game state. EventToSave mirrors a story event's settings,
 * condition lists and progress as strings, numbers and lists, while StoryNPCToSave and
 * BehaviourTreeToSave capture an NPC's flags and position and a tree's run state. StoryNPCToSave
 * converts its live Story.Event into an EventToSave through InGameSaveManager, and WaitEventSave
 * pairs a stored event with a time value.
 */
using System.Collections.Generic;
using UnityEngine;
using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;
using Ionic.Zlib;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

public class EventToSave
{
	public Story.EventTypes type;
	public int day;
	public int time;
	
	public string name;
	
	public List<string> conditionsStart;
	public List<string> conditionsActivate;
	public List<string> conditionsLeave;
	public List<string> conditionsFail;
	
	public string actor;
	
	public List<string> spawns;
	
	public List<string> goals;

	public List<string> despawns;
	
	public string action;
	
	public string marker;
	
	public List<string> conversations;
	
    public List<int> aux; 

	public List<string> rewards;
	public List<string> penalties;

	public List<string> done;

    public int no;
	
	public Story.EventStatus status;
	
	private StoryNPCToSave StoryNPCData;
	private BehaviourTreeToSave BehaviourTreeData;
}

public struct StoryNPCToSave
{
	/// <summary>
	/// The short parameter names map in order onto the fields below; the event is converted instead
	/// of being stored live, so the struct holds only save data.
	/// </summary>
	public StoryNPCToSave(bool IC, bool CA, bool FB, Story.Event AE, 
		bool AA, bool WA, bool FF, bool IDC, bool IS, bool P, int LC, bool TR,
		Vector3 pos, int ID, string name)
	{
		IsClickable = IC;
		ContinueAction = CA;
		ForcedBreak = FB;
		AttachedEvent = InGameSaveManager.GetEventToSave(AE);
		AutoActivate = AA;
		wasActivated = WA;
		forcedFinish = FF;
		IsDuringConversation = IDC;
		IsSelected = IS;
		passive = P;
		lastConversation = LC;
		triggerReached = TR;
		sNPCPosition = pos;
		lastDoneTaskID = ID;
		actorName = name;
	}
	
	public bool IsClickable;
	public bool ContinueAction;
	public bool ForcedBreak;
	public EventToSave AttachedEvent;
	public bool AutoActivate;
	public bool wasActivated;
	public bool forcedFinish;
	public bool IsDuringConversation;
	public bool IsSelected;
	public bool passive;
	public int lastConversation;
	public bool triggerReached;
	public Vector3 sNPCPosition;
	/// <summary>
	/// The same value that the tasks compare against base.ID to skip steps that are already
	/// finished.
	/// </summary>
	public int lastDoneTaskID;
	
	public string actorName;
}

public struct BehaviourTreeToSave
{
	public BehaviourTreeToSave(TaskStatus ES, bool E, bool SWE)
	{
		ExecutionStatus = ES;
		enabled = E;
		StartWhenEnabled = SWE;
	}
	
	public TaskStatus ExecutionStatus;
	public bool enabled;
	public bool StartWhenEnabled;
}

public class WaitEventSave
{
	public EventToSave ETS;
	public int time;
}
