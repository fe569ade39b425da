/// <summary>
/// State codes for dump, fire, police, tow and traffic cars, plus the traffic manager, each as its
/// own enum type.
/// </summary>
public enum DumpTruckState : int
{
	Inactive = 0,
	Move = 1,
	Work = 2,
	ChooseNextDump = 3,
	Leave = 4,
	Done = 5,
}

public enum FireTruckState : int
{
	Inactive = 0,
	Approach = 1,
	Wait = 2,
	Leave = 3,
	Done = 4,
}

public enum PoliceCarState : int
{
	None = 0,
	ArrestCarInit = 1,
	ArrestCarApproach = 2,
	ArrestCarWait = 3,
	ArrestCarLeave = 4,
	ArrestDone = 5,
	Done = 6,
}

public enum TowCarState : int
{
	None = 0,
	Approach = 1,
	Lift = 2,
	Leave = 3,
	Done = 4,
}

public enum TrafficCarState : int
{
	Inactive = 0,
	Pass = 1,
	Done = 2,
	/// <summary>
	/// LOPass (3) and LODone (13) are numbered apart from Pass (1) and Done (2), so range checks on
	/// the integer would not group them.
	/// </summary>
	LOPass = 3,
	Approach = 4,
	Park = 5,
	Parked = 6,
	WaitForDriver = 7,
	WaitForQueue = 8,
	WaitForTraffic = 9,
	Unpark = 10,
	Towed = 11,
	Police = 12,
	LODone = 13,
}

public enum TrafficManagerState : int
{
	Running = 0,
	Unparking = 1,
	Blocked = 2,
}
