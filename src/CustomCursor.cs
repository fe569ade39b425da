using UnityEngine;

// The mouse cursor: a default picked by the player's state (busy while an action runs) and a local
// one that menus set while they are open. Nothing is drawn; the cursor in use is kept.
public class CustomCursor : MonoBehaviour
{
	public enum Cursors
	{
		Arrow,
		Busy
	}

	private static CustomCursor instance;

	public static CustomCursor Instance
	{
		get { return instance; }
		private set
		{
			if (instance != null) Debug.LogError("[Custom Cursor] Singleton already set");
			instance = value;
		}
	}

	private Cursors defaultCursor = Cursors.Arrow;
	private Cursors current = Cursors.Arrow;
	private bool localActive;

	private void Awake()
	{
		Instance = this;
	}

	public void SetDefaultCursor(Cursors cursor)
	{
		defaultCursor = cursor;
		if (!localActive)
		{
			Apply(cursor);
		}
	}

	public void SetLocalCursor(Cursors cursor)
	{
		localActive = true;
		Apply(cursor);
	}

	public void RestoreDefaultCursor()
	{
		if (localActive)
		{
			localActive = false;
			Apply(defaultCursor);
		}
	}

	private void Apply(Cursors cursor)
	{
		if (current != cursor)
		{
			current = cursor;
			Debug.Log("[Custom Cursor] Cursor: " + cursor);
		}
	}
}
