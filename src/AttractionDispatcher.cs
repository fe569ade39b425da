/*
 * Once a second, scans 50 units around this object. Each eligible passerby found there has a 20%
 * chance of being stopped and handed to its SpectatorNPC component, with a target point drawn near
 * this object. The repeating scan starts in OnEnable.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttractionDispatcher : MonoBehaviour
{
    private List<Collider2D> colliders = null;
    /// <summary>
    /// Used as a probability (0.2 = 20%), not a percentage.
    /// </summary>
    private float attractChance = 0.2f;

    private void OnEnable()
    {
        InvokeRepeating("DispatchAttraction", 0f, 1f);
    }

    private void DispatchAttraction()
    {
        colliders = new List<Collider2D>(Physics2D.OverlapCircleAll(transform.position, 50f));

        foreach (Collider2D c in colliders)
        {
            if (c.transform.name != "Feet")
                continue;
            
            // Skips an NPC whose name matches this object's name.
            if (gameObject.name == c.transform.parent.gameObject.name)
                continue;

            PassingNPC passingNPC = c.transform.parent.GetComponent<PassingNPC>();

            if (!passingNPC || !passingNPC.isSimplePasserby)
                continue;
            
            if (Random.value < attractChance)
            {
                // The SpectatorNPC is expected on the same object as the PassingNPC. Both agents
                // are stopped before the spectator gets its new target.
                SpectatorNPC spectatorNPC = c.transform.parent.GetComponent<SpectatorNPC>();
                passingNPC.agent.Stop();
                passingNPC.isSimplePasserby = false;
                spectatorNPC.agent.Stop();
                spectatorNPC.Init(Game.DrawRandomVectorNearToPosition(transform.position, 1f, 1f, 0f, 0f));
            }
        }
    }
}
