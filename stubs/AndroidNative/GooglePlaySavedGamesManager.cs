// Stand-in for Stan's Assets GooglePlaySavedGamesManager: cloud snapshots are kept in memory for the run.
using System;
using System.Collections.Generic;
using UnityEngine;

public class GP_SnapshotMeta
{
	public string Title { get; internal set; }
	public string Description { get; internal set; }
	public string CoverImageUrl { get; internal set; }
	public long LastModifiedTimestamp { get; internal set; }
	public long TotalPlayedTime { get; internal set; }
}

public class GP_Snapshot
{
	public GP_SnapshotMeta meta;
	public byte[] bytes;
}

public class GP_SnapshotConflict
{
	public GP_Snapshot Snapshot { get; internal set; }
	public GP_Snapshot ConflictingSnapshot { get; internal set; }

	public void Resolve(GP_Snapshot snapshot)
	{
		GooglePlaySavedGamesManager.Instance.Keep(snapshot);
		GooglePlaySavedGamesManager.Instance.LoadSpanshotByName(snapshot.meta.Title);
	}
}

public class GooglePlaySavedGamesManager : SA.Common.Pattern.Singleton<GooglePlaySavedGamesManager>
{
	public static event Action<GooglePlayResult> ActionAvailableGameSavesLoaded;
	public static event Action<GP_SpanshotLoadResult> ActionGameSaveLoaded;
	public static event Action<GP_DeleteSnapshotResult> ActionGameSaveRemoved;
	// One in-memory store never holds two versions of a snapshot, so no conflict is raised.
	public static event Action<GP_SnapshotConflict> ActionConflict;
	public static event Action<GP_SpanshotLoadResult> ActionGameSaveResult;
	// Raised by the native saves UI's "new" button, which the stand-in does not draw.
	public static event Action ActionNewGameSaveRequest;

	private readonly List<GP_Snapshot> snapshots = new List<GP_Snapshot>();
	private readonly List<GP_SnapshotMeta> availableGameSaves = new List<GP_SnapshotMeta>();

	public List<GP_SnapshotMeta> AvailableGameSaves
	{
		get { return availableGameSaves; }
	}

	public void LoadAvailableSavedGames()
	{
		availableGameSaves.Clear();
		foreach (GP_Snapshot snapshot in snapshots)
		{
			availableGameSaves.Add(snapshot.meta);
		}
		if (ActionAvailableGameSavesLoaded != null)
		{
			ActionAvailableGameSavesLoaded(new GooglePlayResult(true));
		}
	}

	/// <summary>
	/// Draws nothing and only logs the title and count, so no pick, add or delete comes back from
	/// it. The other three arguments are ignored.
	/// </summary>
	public void ShowSavedGamesUI(string title, int maxNumberOfSavedGamesToShow, bool allowAddButton, bool allowDelete)
	{
		Debug.Log("[Google Play] Saved games UI '" + title + "': " + snapshots.Count + " snapshots");
	}

	public void CreateNewSnapshot(string name, string description, Texture2D coverImage, byte[] data, long playedTime)
	{
		// The cover image is ignored and CoverImageUrl stays empty. A null data array is stored as
		// an empty one.
		GP_Snapshot snapshot = new GP_Snapshot
		{
			meta = new GP_SnapshotMeta
			{
				Title = name,
				Description = description,
				CoverImageUrl = string.Empty,
				LastModifiedTimestamp = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
				TotalPlayedTime = playedTime
			},
			bytes = data == null ? new byte[0] : (byte[])data.Clone()
		};
		Keep(snapshot);
		// Result events fire before the call returns, not later as replies from the device would.
		if (ActionGameSaveResult != null)
		{
			ActionGameSaveResult(new GP_SpanshotLoadResult(snapshot, true));
		}
	}

	public void LoadSpanshotByName(string snapshotName)
	{
		GP_Snapshot snapshot = Find(snapshotName);
		if (ActionGameSaveLoaded != null)
		{
			ActionGameSaveLoaded(snapshot == null
				? new GP_SpanshotLoadResult(null, false, "Snapshot not found: " + snapshotName)
				: new GP_SpanshotLoadResult(snapshot, true));
		}
	}

	public void DeleteSpanshotByName(string snapshotName)
	{
		bool removed = snapshots.RemoveAll(s => s.meta.Title == snapshotName) > 0;
		if (ActionGameSaveRemoved != null)
		{
			ActionGameSaveRemoved(new GP_DeleteSnapshotResult(snapshotName, removed, removed ? string.Empty : "Snapshot not found: " + snapshotName));
		}
	}

	internal void Keep(GP_Snapshot snapshot)
	{
		snapshots.RemoveAll(s => s.meta.Title == snapshot.meta.Title);
		snapshots.Add(snapshot);
	}

	private GP_Snapshot Find(string snapshotName)
	{
		return snapshots.Find(s => s.meta.Title == snapshotName);
	}
}
