/*
 * Crowd generator for the precinct that draws spawn points from passerby and police spawns
 * together and generates no spectators.
 */
using System.Linq;
using UnityEngine;

public class PrecinctCrowd : CrowdGenerator {
    public Transform[] PasserbySpawns;
    public Transform[] PoliceSpawns;
    
    private Transform[] _allSpawns;

    private void Start() {
        Game.Instance.people = FindObjectOfType<People>();
        _allSpawns = PasserbySpawns.Concat(PoliceSpawns).ToArray();
    }

    protected override Transform GetRandomSpawn(Transform relativeTo) {
        while (true) {
            var point = Globals.RandomElement(_allSpawns);
            // Redraws until the point is more than 50 units from relativeTo, or takes the first
            // point drawn when relativeTo is missing.
            if (!relativeTo || Vector3.Distance(point.transform.position, relativeTo.position) > 50) {
                return point;
            }
        }
    }

    protected override void GenerateSpectator(Transform destination) {
    }
}
