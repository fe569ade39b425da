/*
 * Opens the linked interior's door when a collider named "Feet" enters this trigger while that
 * interior is active and enabled.
 */
using UnityEngine;

public class InteriorSpawnPoint : MonoBehaviour
{
	public InteriorNPC interior;

	public void OnTriggerEnter2D(Collider2D collider)
	{
		if (collider.name == "Feet" && this.interior.isActiveAndEnabled)
		{
			this.interior.OpenDoor();
		}
	}
}
