/*
 * Fires one tweened bullet per Shoot call. The "Bullet" resource is spawned beside the gun,
 * rotated toward the target, and tweened there. On arrival, Shoot calls the stored callback with
 * true and destroys the bullet. A sound and a vibration accompany each shot. Ammo counts down and
 * Reload restores the capacity set by Init. Shoot does not check HasAmmo itself, and only the most
 * recent callback is kept.
 */
using System;
using UnityEngine;

public class Gun : MonoBehaviour
{
	private GameObject bulletPrefabObj;

	private GameObject bulletContainer;

	private Action<bool> callback;

	private int ammoCapacity;

	public int ammo;

	public void Init(int ammoCapacity = 6)
	{
		// Sets capacity and current ammo together. The container is created only on the first
		// call, so calling Init again just changes the counts.
		this.ammoCapacity = ammo = ammoCapacity;
		if (this.bulletContainer)
		{
			return;
		}
		this.bulletContainer = new GameObject("BulletContainer");
		this.bulletContainer.transform.SetParent(base.transform);
	}

	public void Shoot(Vector3 targetPos, bool isLeftDir, Action<bool> methodCallback, string wwiseEvent)
	{
		this.callback = methodCallback;
		this.bulletPrefabObj = (UnityEngine.Object.Instantiate(Resources.Load("Bullet")) as GameObject);
		this.bulletContainer.transform.SetParent(this.bulletContainer.transform);
		this.bulletPrefabObj.transform.localScale = new Vector2(3f, 1f);
		// Spawn point is 30 units right of the gun, or 30 left when isLeftDir, and 15 units up.
		this.bulletPrefabObj.transform.position = base.transform.position + new Vector3((!isLeftDir) ? 30 : -30, 15f, 0f);
		Vector3 direction = targetPos - this.bulletPrefabObj.transform.position;
		direction.Normalize();
		// Converts the direction to degrees so the stretched bullet points along its path.
		float z = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		this.bulletPrefabObj.transform.rotation = Quaternion.Euler(0f, 0f, z);
		Sounds.PostEvent(wwiseEvent, base.gameObject);
		VibrationSystem.VibrationManager.Vibrate(VibrationSystem.VibrationType.Fast_Pop);
		GameObject bullet = this.bulletPrefabObj;
		Go.to(bullet.transform, this.GetBulletSpeed(targetPos), new GoTweenConfig().position(targetPos, false).onComplete(delegate(AbstractGoTween c)
		{
			this.ShotComplete(bullet);
		}));
		// The decrement stops at zero, so a shot fired with no ammo still flies but ammo stays 0.
		if (this.ammo > 0)
		{
			this.ammo--;
		}
	}

	public bool HasAmmo()
	{
		return this.ammo > 0;
	}

	private float GetBulletSpeed(Vector3 targetPos)
	{
		// Distance is measured from the gun, not from the bullet's spawn point. Duration is 0.001
		// s per unit, so a target 500 units away takes 0.5 s, a constant 1000 units per second.
		float distance = Vector2.Distance(targetPos, base.transform.position);
		return distance * 0.001f;
	}

	private void ShotComplete(GameObject obj)
	{
		this.DispatchCallback();
		UnityEngine.Object.Destroy(obj);
	}

	private void DispatchCallback()
	{
		if (this.callback != null)
		{
			this.callback(true);
		}
	}

	public void Reload()
	{
		this.ammo = this.ammoCapacity;
	}

	/// <summary>
	/// Removes the container and this component only; the GameObject the gun sits on remains.
	/// </summary>
	public void Destroy()
	{
		UnityEngine.Object.Destroy(this.bulletContainer);
		UnityEngine.Object.Destroy(this);
	}
}
