/*
 * Value snapshot of a spectator NPC for saving: spawn, despawn and destination positions, plus
 * whether it is on its second half.
 */
using UnityEngine;
public struct SpectatorNPCToSave
{
    public Vector3 spawnPos;
    public Vector3 despawnPos;
    public Vector3 destinationPos;
    public bool onSecondHalf;

    public SpectatorNPCToSave(Vector3 spwnPos, Vector3 dspwnPos, Vector3 dstntnPos, bool nScndHlf)
    {
        spawnPos = spwnPos;
        despawnPos = dspwnPos;
        destinationPos = dstntnPos;
        onSecondHalf = nScndHlf;
    }
}
