using System.Collections.Generic;

/// <summary>
/// One car's data record: filled by CarManager from a CarsDB row for every spawn, read by the
/// parking rules, and saved with the parked car.
/// </summary>
public class CarInfo
{
	/// <summary>
	/// Which lamps work; a false lamp shows the bad image and gives sparks.
	/// </summary>
	public class LightSet
	{
		public bool frontL = true;
		public bool frontR = true;
		public bool rearL = true;
		public bool rearR = true;
	}

	public string name;
	public string model;
	public string sprite;
	public string driver;
	public string goal;
	public int slot;
	public int parkTime;
	public int paidTime;
	public string registration;
	public string lights;
	public string tires;
	public string tireSet;
	public LightSet lightSet = new LightSet();
	public List<string> passengers = new List<string>();
	public string contraband;
	public bool wanted;
	public int disputeChance;
	public List<string> disputeValid = new List<string>();
	public List<string> disputeInvalid = new List<string>();
	public List<string> parkRewards = new List<string>();
	public List<string> platesRewards = new List<string>();
	public List<string> tiresRewards = new List<string>();
	public List<string> lightsRewards = new List<string>();
	public List<string> towRewards = new List<string>();
	public List<string> ticketRewards = new List<string>();
	public List<string> leaveRewards = new List<string>();
	public List<string> searchRewards = new List<string>();
	public List<string> searchPenalties = new List<string>();
	public bool presented;
	public bool ticketed;
}
