/*
 * Holds one parking slot's state: occupancy and reservation flags, the parked car and driver,
 * timers and a search-ticket cooldown. CallUpdate must be called each frame from outside; it ticks
 * the cooldowns, keeps the colliders in step with occupancy and player state, and refreshes the
 * search button. Only a full slot is clickable, and GetState then opens the slot menu for the
 * parked car if CarManager reports it interactable.
 */
using UnityEngine;
using PathologicalGames;
using UnityEngine.UI;
using System.Linq;

[RequireComponent(typeof(PolygonCollider2D))]
public class ParkingSlot : InterfaceBase, IClickable
{
    //---------- public ----------
    [Header("Permanent references")]
    public Transform gotoSlot; // The location of the actual carstop
    public Transform parkingPosition;

    public ParkingMeterDisplay meter; // Meter controller

    public SWS.PathManager parkingPath; // Path here
    public SWS.PathManager unparkingPath;

    [Header("Slot instance settings")]
    public Transform[] driverExits; // Path here

    public bool hasParkingMeter = false; // Whether it has a parking meter
    public bool noParking = false; // Whether anyone can park here

    public int number = 0;
    public string address;

    [Header("Important flags")]
    public bool isInteractingWithPC = false;
    public bool isReservedForEventCars = false;

    public bool isCarComing = false;

    bool isFull = false;
    public bool IsFull
    {
        get
        {
            return isFull;
        }
        set
        {
            isFull = value;
        }
    }
    public bool isDriverInside = false;
    public bool isTowCarComing = false;
    public bool? forceTicketsActivation;

    [Header("Debug variables")]
    public int timeToPaid = 0;
    public int timeToReturnDriver = 0;
    public float cooldown;
    public Car parkedCar;
    public TrafficCar trafficCar;
    
	public DriverNPC driver;

    public PolygonCollider2D polygon;
    public BoxCollider2D box;

    public float searchTicketCooldownCurrVal;
    public float searchTicketCooldownMaxVal;
    public bool isSearchTicketCooldown;

    private void Awake()
    {
		box = GetComponent<BoxCollider2D>();
		polygon = GetComponent<PolygonCollider2D>();
	}

    void Start()
    {
        // A slot starts empty with no car on its way, overriding inspector values.
        IsFull = false;
        isCarComing = false;

        forceTicketsActivation = null;
    }

    public bool IsClickable
    {
        get
        {
            return IsFull;
        }
    }
    public PlayerState GetState()
    {
        // Needs parkedCar set; a car reported non-interactable leaves the player idle and the
        // chosen car unchanged.
        if (!CarManager.Instance.IsCarInteractable(parkedCar.gameObject))
        {
            return PlayerState.Idle;
        }
        else
        {
            Game.Instance.PC.chosenCar = parkedCar;
        }
        return PlayerState.ShowSlotMenu;
    }
    public Vector3 GetDestination(PolyNav2D walkmesh)
    {
        return gotoSlot.position;
    }

    public int GetTimeLeftToPaidTimerComplete()
    {
        return Game.SubtractTime(timeToPaid);
    }
    
    public int GetTimeLeftToParkTimerComplete()
    {
        return Game.SubtractTime(timeToReturnDriver);
    }

    public void SetSearchBtnCooldown( float maxVal )
    {
        searchTicketCooldownMaxVal = maxVal;
        searchTicketCooldownCurrVal = maxVal;
        isSearchTicketCooldown = true;
    }

    public void ReleaseSlot()
    {
        // Only reservation, incoming car and occupancy flags are cleared; parkedCar, driver,
        // timers and isTowCarComing keep their values.
        if (isReservedForEventCars)
        {
            isReservedForEventCars = false;
        }

        trafficCar = null;
        isCarComing = false;
        isFull = false;
        isDriverInside = false;
    }

    public void CallUpdate()
    {
        if (isSearchTicketCooldown)
        {
            // Emptying the slot cancels the cooldown, though the bar is still updated below in the
            // same frame.
            if (!isFull)
            {
                isSearchTicketCooldown = false;
            }

            if (searchTicketCooldownCurrVal > 0f)
            {
                searchTicketCooldownCurrVal -= Time.deltaTime;
            }
            else
            {
                isSearchTicketCooldown = false;
            }
            // The remaining fraction: 4 of 10 seconds left gives 0.4.
            float barVal = searchTicketCooldownCurrVal / searchTicketCooldownMaxVal;

            if (isSearchTicketCooldown == false)
            {
                // Forcing 0 once the cooldown ends also covers a zero maximum, where the division
                // gave zero over zero.
                barVal = 0;
                // The button is refreshed only for the slot the player last used, and
                // lastParkingSlot must then be set.
                if (number == Game.Instance.PC.lastParkingSlot.number)
                {
                    UpdateSearchBtnState("search");
                }
            }

            ParkingSlotMenu.Instance.UpdateSearchBtnBar( barVal, 1f );
        }

        // The polygon collider follows occupancy each frame, matching IsClickable.
        if( polygon != null ) polygon.enabled = IsFull;

        if (this.cooldown > 0.0f)
        {
            this.cooldown = Mathf.Max(0.0f, this.cooldown - Time.deltaTime);
        }

        // While an overlay is open the box collider keeps its current state.
        if (Game.Instance.IsOverlayElementActive())
        {
            return;
        }
        // The box collider is on only for a full slot while the player is choosing a car to
        // ticket.
        if (IsFull && Game.Instance.PC.CurrentState == PlayerState.ChooseCarForTicket)
        {
            if (box.enabled == false)
            {
                box.enabled = true;
            }
        }
        else
        {
            if (box.enabled == true)
            {
                box.enabled = false;
            }
        }
    }
    
    public void UpdateSearchBtnState(string btnName)
    {
        bool value = true;
        if( btnName == "search" )
        {
            // The button ends enabled only if no cooldown runs, the car carries contraband, it is
            // unsearched and the menu allows searching; each check can only clear value, and any
            // other button name changes nothing.
            if (isSearchTicketCooldown)
            {
                ParkingSlotMenu.Instance.ShowSearchBtnBar();
                value = false;
            }
            else
            {
                ParkingSlotMenu.Instance.HideSearchBtnBar();
            }

            if (string.IsNullOrEmpty(this.parkedCar.info.contraband))
            {
                value = false;
            }

            if (this.parkedCar.isSearched)
            {
                value = false;
            }

            if (ParkingSlotMenu.IsPSlotSearchBtnActive == false)
            {
                value = false;
            }

            ParkingSlotMenu.Instance.searchButton.interactable = value;

        }
    }
}
