/*
 * Contracts that gameplay objects implement to be arrested, clicked, set on fire, selected, talked
 * to, toggled or stored in a heap.
 */
using UnityEngine;

public interface IArrestable
{
	GameObject arrestableObject { get; set; }

	void ArrestableSpawned();
	void ArrestableDespawned();
	void GoToPoliceCar(Car policeCar);
	void FleeFaster();
	void ArrestableDetained();
	bool CanBeArrested();
	void SetHandcuffsIcon(bool enabled);
	void SetHandcuffsIconState(HandcuffsIcon.HandcuffsType state);
	void TryChangeFleeDirection();
}

public interface IClickable
{
	bool IsClickable { get; }

	Vector3 GetDestination(PolyNav2D walkmesh);
	PlayerState GetState();
}

public interface IFireObject
{
	void WindowBurnt();
	void PutOutFire();
	/// <summary>
	/// The fire object reports back through two callbacks, one with no arguments and one given a
	/// bool.
	/// </summary>
	void StartFire(System.Action OnObjectHeatUpCallback, System.Action<bool> OnObjectBurntCallback);
	GameObject GetObject();
	bool IsBurning();
}

/// <summary>
/// Combines CompareTo ordering with a settable heapIndex so a heap holding the item can record
/// where it sits.
/// </summary>
public interface IHeapItem<T> : System.IComparable<T>
{
	int heapIndex { get; set; }
}

public interface IOptionalInterior
{
	void SetActive(bool isActive);
}

public interface ISelectable
{
	bool IsSelected { get; set; }

	void Select();
	void UnSelect();
}

public interface ITalkable
{
	GameObject GetActorObject();
	string GetConversation();
	void EnterConversation();
	void ExitConversation();
}
