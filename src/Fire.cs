/*
 * Runs one fire story event, either a burning building or a burning person, and keeps its state in
 * static fields that the save code reads. Init clears leftover statics, registers this component
 * with InGameSaveManager, and picks the building or person and a fire-truck slot from aux[0]. It
 * then starts CallFireTruck, which activates the fire and, when aux[1] is 1, calls the truck after
 * the delay taken from aux[5]. CompleteFireEvent runs the event's done rewards, resets the
 * statics, re-enables the ledge colliders and destroys the object. The three structs are plain
 * save records for the fire, its building and each window.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Save snapshot of a fire. The constructor copies each argument into the field in the same order.
/// </summary>
public struct FireToSave //データ保存のため必要 
{
    public Fire.Firetype type;
    //FireBuildingの場合
    public int CurrentFireBuilding;
    public CurrentFireBuildingToSave buildingStruct;
    //FirePersonの場合
    public string CurrentFirePerson;
    //Fire system
    public bool TruckCalled;
    //fireのstoryEvent
    public EventToSave storyEvent;

    public int fireTruckSlot;
    public float firetruckDelay;
    public FireToSave(Fire.Firetype T, int CFB, CurrentFireBuildingToSave BS, string CFP, bool TC, EventToSave SE, int FTS, float FTD)
    {
        this.type = T;
        this.CurrentFireBuilding = CFB;
        this.buildingStruct = BS;
        this.CurrentFirePerson = CFP;
        this.TruckCalled = TC;
        this.storyEvent = SE;
        this.fireTruckSlot = FTS;
        this.firetruckDelay = FTD;
    }
}

public struct CurrentFireBuildingToSave //データ保存のため必要 
{
    public List<FireWindowToSave> windows;
    public int currentFireWindowNumber;
    public List<int> nonBurntWindowsNumbers;

    public CurrentFireBuildingToSave(List<FireWindowToSave> W, int CFW, List<int> NBW) {
        this.windows = W;
        this.currentFireWindowNumber = CFW;
        this.nonBurntWindowsNumbers = NBW;
    }
}

public struct FireWindowToSave //データ保存のため必要 
{
    public int individualNumber;
    public bool isBurning;
    public bool isLast;
    public bool isHeatedUp;
    public float fireDuration;
    public float fireDurationLeft;
    public float fireDurationRatio;
    public FireWindowToSave(int IN, bool IB, bool IL, bool IHU, float FD, float FDL, float FDR)
    {
        this.individualNumber = IN;
        this.isBurning = IB;
        this.isLast = IL;
        this.isHeatedUp = IHU;
        this.fireDuration = FD;
        this.fireDurationLeft = FDL;
        this.fireDurationRatio = FDR;
    }
}

public class Fire : MonoBehaviour {
	//火災の種類。Inactiveの場合は火災が起きていない。
	public enum Firetype{Inactive , Building , Person};
	/// <summary>
	/// Static, so the value persists across scenes until Init sets it again or CompleteFireEvent
	/// resets it to Inactive.
	/// </summary>
	public static Firetype type;
	//Story.Eventが入る。名前、説明、ルートにある。
	[HideInInspector]
	public Story.Event storyEvent;
	//この2つはどちらか一方にだけ使われ、一方はただのnull
	public static FireBuilding CurrentFireBuilding = null;
	public static FirePerson CurrentFirePerson = null;

	//TrafficManagerが入る
	private TrafficManager tm;
	private GameObject fireTruckSlot;
	//一度でもfiretruckが発火したばどうかを記録する
	public static bool TruckCalled = false;
	//fire truckが発火するまでの猶予。auxから来る。
	public float firetruckDelay;
    // Use this for initialization
    public void Init(Story.Event storyEvent) {
		InGameSaveManager.isThereFireToSave=true;
		InGameSaveManager.WholeFire=this;
		tm = TrafficManager.Instance;
		this.storyEvent = storyEvent;
		//必要なフィールドが定義されていなければエラー
		if(this.storyEvent.aux.Count == 0) Debug.LogError("[Fire] Require field 'aux' is undefined");
		if (this.storyEvent.conversations.Count == 0) Debug.LogError("[Fire] Require field 'conversations' is undefined");
		if (!string.IsNullOrEmpty(this.storyEvent.actor) && this.storyEvent.spawns.Count == 0){Debug.LogError("[Fire] Field 'spawns' is required if you want use burning people");}
		//FireBuildingとFirePersonが前のシーンから持ち込まれているかもしれない。一旦nullにする。
		CurrentFireBuilding = null;
		CurrentFirePerson = null;
		TruckCalled = false;
		//actorがあれば最初からFirePersonの想定
		if(!string.IsNullOrEmpty(this.storyEvent.actor)){
			type = Firetype.Person;
			GameObject buildingOrActor = GameObject.Find(this.storyEvent.actor);
			if(buildingOrActor!=null){
				CurrentFirePerson = buildingOrActor.AddComponent<FirePerson>();
				switch(this.storyEvent.aux[0]){
					case 1:
						fireTruckSlot = tm.GetMiddleSlot(6);
					break;
					case 2:
						fireTruckSlot = tm.GetMiddleSlot(11);
					break;

					case 3:
						fireTruckSlot = tm.GetMiddleSlot(16);
					break;
				}
			}else{
				Debug.LogError("[Fire] There is no actor like " + this.storyEvent.actor);
			}

		}else{//そうでなければFireBuildingインスタンスとなる
			type = Firetype.Building;
			switch(this.storyEvent.aux[0]){
				case 1:
					fireTruckSlot = tm.GetMiddleSlot(6);
					CurrentFireBuilding = InteriorsManager.Instance.fireBuildings[0];
					AnimalManager.Instance.DisableLedgeGroupColliders(AnimalManager.LedgeGroup.b611);
				break;
				case 2:
					fireTruckSlot = tm.GetMiddleSlot(11);
					CurrentFireBuilding = InteriorsManager.Instance.fireBuildings[1];
					AnimalManager.Instance.DisableLedgeGroupColliders(AnimalManager.LedgeGroup.b621);
				break;
				case 3:
					fireTruckSlot = tm.GetMiddleSlot(16);
					CurrentFireBuilding = InteriorsManager.Instance.fireBuildings[2];
					AnimalManager.Instance.DisableLedgeGroupColliders(AnimalManager.LedgeGroup.b631);
				break;
			}
		}

		// aux[5], when present, is the truck delay. Example: aux {2,1,0,0,0,4} gives slot 11 and a
		// truck after about 4 s of frame time.
		if(storyEvent.aux.Count>5){
			firetruckDelay = storyEvent.aux[5];
		} else {
			firetruckDelay = 0;
		}
		//もう火災は起きているので、火災を始める起動をする。
		StartCoroutine(CallFireTruck());
    }

	IEnumerator CallFireTruck() {
		// Either guard ends the coroutine before the building or person fire is activated, so
		// nothing burns.
		if(TruckCalled) {
			Debug.LogWarning("[Fire] FireTruck is called already. You cannot call it twice");
			yield break;
		}
		if(GarbageManager.Instance.dumptruckCalled){
			Debug.LogWarning("[Fire] DumpTruck is called already. You cannot call another car on that same lane");
			yield break;
		}
		//もしFireBuildingだったら
		if(type == Firetype.Building){
			CurrentFireBuilding.gameObject.SetActive(true);
			//FireBuildingを（mission中のみ）ロードする。
			CurrentFireBuilding.Init(this);
			//近くの動物を逃がす
			FlushNearbyAnimals();
		//もしFirePersonだったら
		} else {
			CurrentFirePerson.Init(this, storyEvent);
		}
		//もしauxにtruckの指定があれば
		if(storyEvent.aux[1] == 1){
			//delayがある限り待つ
			StartCoroutine(WaitForSeconds());
			while(firetruckDelay>0){yield return null;}
			//火災の発生を遠慮なく伝えて
	    	StartCoroutine(tm.CallFireTruck(this, fireTruckSlot));
	    	TruckCalled = true;
		} 
	}

	/// <summary>
	/// Subtracts the frame time from firetruckDelay until the value is negative. yield return false
	/// simply waits one frame.
	/// </summary>
	IEnumerator WaitForSeconds(){
		while(firetruckDelay>=0){
			firetruckDelay-=Time.deltaTime;
			yield return false;
		}
	}

	void FlushNearbyAnimals(){
		// Every pigeon within 200 units of the building's parent is switched to the flying state.
		var pigeons = AnimalManager.Instance.GetNearbyPigeons(CurrentFireBuilding.transform.parent.position, 200);
		foreach (Pigeon pigeon in pigeons) {
			pigeon.ChangeState(PigeonState.Flying);
		}
	}

	//storyEventのrewardsを実行する
    public void ProcessRewards() {
        if(storyEvent != null)
            Globals.Rewards(storyEvent.rewards);
    }

    /// <summary>
    /// Unregisters from the save manager and runs the done rewards, then clears the statics so the
    /// next Init starts fresh. The GameObject is destroyed last.
    /// </summary>
    public void CompleteFireEvent() {
		InGameSaveManager.isThereFireToSave=false;
		InGameSaveManager.WholeFire=null;
        if(storyEvent != null)
            Globals.Rewards(storyEvent.done);
		
        TruckCalled = false;
		CurrentFireBuilding = null;
		CurrentFirePerson = null;
		type = Firetype.Inactive;
		AnimalManager.Instance.EnableAllLedgeGroupColliders();
        Destroy(gameObject);
    }
}
