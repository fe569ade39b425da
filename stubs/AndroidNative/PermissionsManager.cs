// Stand-in for Stan's Assets PermissionsManager: a desktop has no runtime permissions, so every permission is granted.
using System;
using System.Collections.Generic;

public enum AN_Permission
{
	READ_EXTERNAL_STORAGE,
	WRITE_EXTERNAL_STORAGE,
}

public enum AN_PermissionState
{
	GRANTED = 0,
	PERMISSIONS_REQUEST_COMPLETED = 1,
}

public class AN_GrantPermissionsResult
{
	public AN_GrantPermissionsResult(Dictionary<AN_Permission, AN_PermissionState> states)
	{
		RequestedPermissionsState = states;
	}

	public Dictionary<AN_Permission, AN_PermissionState> RequestedPermissionsState { get; private set; }
}

public class PermissionsManager : SA.Common.Pattern.Singleton<PermissionsManager>
{
	public static event Action<AN_GrantPermissionsResult> ActionPermissionsRequestCompleted;

	public static bool IsPermissionGranted(AN_Permission permission)
	{
		return true;
	}

	/// <summary>
	/// The completion event fires at once, with every requested permission marked GRANTED and no
	/// dialog shown.
	/// </summary>
	public void RequestPermissions(params AN_Permission[] permissions)
	{
		Dictionary<AN_Permission, AN_PermissionState> states = new Dictionary<AN_Permission, AN_PermissionState>();
		foreach (AN_Permission permission in permissions)
		{
			states[permission] = AN_PermissionState.GRANTED;
		}
		if (ActionPermissionsRequestCompleted != null)
		{
			ActionPermissionsRequestCompleted(new AN_GrantPermissionsResult(states));
		}
	}
}
