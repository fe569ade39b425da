/*
 * Keeps the level's parking slots ticking and highlights the car under the pointer. Update
 * forwards each frame to every slot's CallUpdate. CheckCarOutline is polled every 0.2 seconds
 * while the component is enabled: it raycasts the pointer onto the "Slots" layer and outlines the
 * parked car of a clickable slot whose car is interactable. lastSlot and _cursorChanged carry the
 * hover state between polls, so outlines change only when the hovered slot changes and are cleared
 * once when the pointer leaves or the player is busy.
 */
using UnityEngine;
using Behavior = BehaviorDesigner.Runtime.BehaviorTree;
using BehaviorDesigner.Runtime;

public class ParkingSlotManager : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so it points to the most recently woken manager.
    /// </summary>
    public static ParkingSlotManager Instance;
    public ParkingSlot[] parkingSlotArr;
    public GameObject[] middleSlotArr;

    public ExternalBehaviorTree externalParkTree;
    public ExternalBehaviorTree externalUnparkTree;

    /// <summary>
    /// True while an outline may be on, so clearing happens once per hover rather than on every
    /// poll.
    /// </summary>
    bool _cursorChanged = false;
    
    
    private void Awake() {
        Instance = this;
    }

    /// <summary>
    /// Forces the clean slot.
    /// </summary>
    /// <param name="num">Number.</param>
    public void ForceClearSlot(int num) {
        // Only the first slot whose number matches is acted on; with no match nothing happens.
        for (int i = 0; i < parkingSlotArr.Length; i++) {
			if(parkingSlotArr[i].number == num) {
 				parkingSlotArr[i].trafficCar.ForceClearCar();
				parkingSlotArr[i].ReleaseSlot();
				break;
			}
		}
	}

    /// <summary>
    /// Forces the return driver.
    /// </summary>
    /// <param name="slotNum">Slot number.</param>
	void ForceReturnDriver(int slotNum) {
		for (int i = 0; i < parkingSlotArr.Length; i++) {
			if(parkingSlotArr[i].number == slotNum) {
				parkingSlotArr[i].timeToReturnDriver = Game.CurrentGameTime();
				break;
			}
		}
	}

    void Update() {
        int arrSize = parkingSlotArr.Length;
		for (int i = 0; i < arrSize; i++) {
			parkingSlotArr[i].CallUpdate();
        }
    }

    void UnHighlightCars() {
        for (int i = 0; i < parkingSlotArr.Length; i++) {
            if(parkingSlotArr[i].parkedCar) {
                parkingSlotArr[i].parkedCar.SetOutline(false);
            }
		}
    }

    RaycastHit2D hit;
    ParkingSlot currentSlot;
    ParkingSlot lastSlot;

    void CheckCarOutline() {
        if(Game.Instance.PC.NotBusy) {
            // A zero direction makes this a point test at the pointer's world position.
            hit = Physics2D.Raycast(Camera.main.ScreenToWorldPoint(Input.mousePosition), Vector2.zero, 100, LayerMask.GetMask("Slots"));

            if(Game.isTvOS || Game.IsAndroidTV) {
                if(hit.collider == null) {
                    // On tvOS and Android TV, when the real pointer hits nothing, the emulated
                    // cursor's screen position is tested instead.
                    Ray ray = Game.Instance.gameCamera.Camera.ScreenPointToRay(new Vector3(MouseEmulatorScript.instance.rTransform.position.x,
                        MouseEmulatorScript.instance.rTransform.position.y,
                        MouseEmulatorScript.instance.rTransform.position.z));
                    hit = Physics2D.Raycast(ray.origin, Vector2.zero, 100, LayerMask.GetMask("Slots"));
                }
            }

            if(hit.collider != null) {
                currentSlot = hit.collider.gameObject.GetComponent<ParkingSlot>();
                if(currentSlot && Game.Instance.PC.NotBusy && currentSlot.IsClickable &&
                    CarManager.Instance.IsCarInteractable(currentSlot.parkedCar.gameObject) && currentSlot != lastSlot) {
                    UnHighlightCars();
                    currentSlot.parkedCar.SetOutline(true);
                    lastSlot = currentSlot;
                    _cursorChanged = true;
                }
            } else {
                if(_cursorChanged) {
                    UnHighlightCars();
                    lastSlot = null;
                    _cursorChanged = false;
                }
            }
        } else {
            if(_cursorChanged) {
                UnHighlightCars();
                lastSlot = null;
                _cursorChanged = false;
            }
        }
    }

    private void OnEnable() {
        // First poll one second after enabling, then every 0.2 seconds; OnDisable cancels it, so
        // re-enabling does not stack a second schedule.
        InvokeRepeating(nameof(CheckCarOutline), 1, 0.2f);
    }

    private void OnDisable() {
        CancelInvoke(nameof(CheckCarOutline));
    }
}
