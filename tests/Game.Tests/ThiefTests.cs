using UnityEngine;
using Xunit;

// Car and radio thieves: the NPC street with a car parked in slot 4; the story manager starts the row, the thief
// finds the car, does its theft and gets away unseen.
public partial class NpcTests
{
	// The car thief works on the car unseen and drives it off; the radio thief takes the radio and walks back to where
	// it came from. Either way the thief is missed and the row's penalty is given; the car is no target any more.
	[Fact]
	public void ACarThiefAndARadioThiefThatGetAwayCountAsMissed()
	{
		foreach (string row in new[] { "r_02_carthief", "r_02_radiothief" })
		{
			Random.InitState(4);
			Street(2, row);
			ParkingSlot slot = TrafficManager.Instance.slots[4];
			StreetTests.Park(4, "sedan", 240, 240);
			Assert.NotNull(slot.driver);
			pc.transform.position = new Vector3(0f, -400f, 0f);
			err.GetStringBuilder().Clear();
			int police = Globals.Police;
			Assert.True(World.RunUntil(() => Holds("daily:" + row), 60), row);
			Assert.True(World.RunUntil(() => slot.parkedCar.isThiefTarget, 120), row + " target");
			bool car = row == "r_02_carthief";
			Assert.True(World.RunUntil(() => Holds(car ? "daily:m_carthief" : "daily:m_radiothief"), 1500), row + " attack");
			Assert.Equal(4, Globals.GlobalVariables["carthief"]);
			MonoBehaviour thief = car ? (MonoBehaviour)Object.FindObjectOfType<CarThiefNPC>() : Object.FindObjectOfType<RadioThiefNPC>();
			Assert.NotNull(thief);
			Assert.True(World.RunUntil(() => thief == null, car ? 1200 : 6000), row + " done");
			Assert.Equal(1, Globals.ThievesMissed);
			Assert.Equal(0, Globals.ThievesSpawned);
			Assert.Equal(police - 1, Globals.Police);
			Assert.False(slot.parkedCar != null && slot.parkedCar.isThiefTarget);
			Assert.Empty(story.activeArrestableList);
			if (car) Assert.True(slot.isDriverInside);
			NoFaults();
		}
	}
}
