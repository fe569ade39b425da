/*
 * Plain value snapshot of a driver NPC for saving: car name, parking slot, exit flag, destination,
 * state and whether its driver script is enabled. The constructor takes the enabled flag last.
 */
using UnityEngine;

public struct DriverNPCToSave
{
    public bool IsDriverScriptEnabled;
    public string carName;
    public int parkingSlot;
    public bool exitImmediately;
    public Vector3 currentDestinationPos;
    public DriverNPCState DNPCState;

    public DriverNPCToSave(string crNm, int prkngSlt, bool xtMmdtl, Vector3 crrntDstntnPs, DriverNPCState DNPCStt, bool IDSE)
    {
        carName = crNm;
        parkingSlot = prkngSlt;
        exitImmediately = xtMmdtl;
        currentDestinationPos = crrntDstntnPs;
        DNPCState = DNPCStt;
        IsDriverScriptEnabled = IDSE;
    }
}
