/// <summary>
/// State codes for each NPC kind, one enum per behaviour, so values are not interchangeable without
/// a cast. The thief-type enums share names such as Appear, Hunt, Attack, Leave, Flee,
/// WaitForPoliceman and GoToPoliceCar, but not numbers: Leave is 6 for car thieves, because
/// PrepareToLeave and PrepareToFlee come first, and 4 for radio thieves and shoplifters. Converting
/// between them through int would land on a different state.
/// </summary>
public enum ArmedNPCState : int
{
	Initialize = 0,
	Prepare = 1,
	DrawGun = 2,
	WaitForPC = 3,
	Aim = 4,
	Shoot = 5,
	Reload = 6,
	Dead = 7,
}

public enum CarThiefNPCStates : int
{
	Initialized = 0,
	Appear = 1,
	Hunt = 2,
	Attack = 3,
	PrepareToLeave = 4,
	PrepareToFlee = 5,
	Leave = 6,
	Flee = 7,
	WaitForPoliceman = 8,
	GoToPoliceCar = 9,
	StealCar = 10,
	Done = 11,
}

/// <summary>
/// Ground and Ledge states form two groups, numbered 1-4 on the ground and 5-11 on a ledge.
/// </summary>
public enum CatState : int
{
	None = 0,
	GroundIdle = 1,
	GroundWalking = 2,
	GroundRunning = 3,
	GroundLicking = 4,
	LedgeIdle = 5,
	LedgeWalking = 6,
	LedgeHunting = 7,
	LedgeLicking = 8,
	LedgeGoingToSleep = 9,
	LedgeBeforeSleep = 10,
	LedgeSleeping = 11,
}

public enum DriverNPCState : int
{
	None = 0,
	Leave = 1,
	Hidden = 2,
	Return = 3,
	Approach = 4,
	Dispute = 5,
	InCar = 6,
	Done = 7,
}

public enum FiremanNPCState : int
{
	Inactive = 0,
	Approach = 1,
	StartWorking = 2,
	LookForTarget = 3,
	StopWorking = 4,
	Smoke = 5,
	Return = 6,
	Hide = 7,
}

public enum GarbagemanNPCState : int
{
	Inactive = 0,
	WaitForEmptyStreetApproach = 1,
	Approach = 2,
	ReturnWithBag = 3,
	WaitForEmptyStreetReturn = 4,
	PrepareThrow = 5,
	Throw = 6,
	ReturnForNextBag = 7,
	ReturnToCar = 8,
	Hide = 9,
}

public enum HitmanNPCStates : int
{
	Wait = 0,
	Seek = 1,
	Destroy = 2,
	Flee = 3,
}

public enum PassengerNPCState : int
{
	None = 0,
	Leave = 1,
	Hide = 2,
	Return = 3,
	Done = 4,
}

public enum PolicemanNPCState : int
{
	None = 0,
	Approach = 1,
	Return = 2,
	Hide = 3,
}

public enum PreacherNPCStates : int
{
	Initialized = 0,
	Walk = 1,
	Stay = 2,
	Leave = 3,
	Done = 4,
}

public enum RadioThiefNPCStates : int
{
	Initialized = 0,
	Appear = 1,
	Hunt = 2,
	Attack = 3,
	Leave = 4,
	Flee = 5,
	WaitForPoliceman = 6,
	GoToPoliceCar = 7,
	Done = 8,
}

public enum RobberNPCState : int
{
	Initialized = 0,
	Leave = 1,
	Hide = 2,
	Return = 3,
	EnterCar = 4,
	Shootout = 5,
	Dead = 6,
	InCar = 7,
	Done = 8,
}

public enum ShoplifterNPCState : int
{
	Initialized = 0,
	Appear = 1,
	Hunt = 2,
	Attack = 3,
	Leave = 4,
	Flee = 5,
	WaitForPoliceman = 6,
	GoToPoliceCar = 7,
	Done = 8,
	/// <summary>
	/// None is 9 here, so the zero default is Initialized, not None.
	/// </summary>
	None = 9,
}

public enum WantedNPCStates : int
{
	Initialized = 0,
	Walk = 1,
	Stay = 2,
	Leave = 3,
	Done = 4,
}
