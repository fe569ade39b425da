// Stand-in for Stan's Assets result objects (SA.Common.Models.Result, GooglePlayResult, GP_*Result, BillingResult): only the members the game calls.
namespace SA.Common.Models
{
	public class Result
	{
		public Result(bool succeeded)
		{
			IsFailed = !succeeded;
		}

		public bool IsFailed { get; private set; }
	}
}

public class GooglePlayResult
{
	public GooglePlayResult(bool succeeded, string message = "")
	{
		IsSucceeded = succeeded;
		Message = message;
	}

	public bool IsSucceeded { get; private set; }
	public string Message { get; private set; }
}

public class GP_AchievementResult : GooglePlayResult
{
	public GP_AchievementResult(string id, bool succeeded, string message = "") : base(succeeded, message)
	{
		achievementId = id;
	}

	public string achievementId { get; private set; }
}

public class GP_SpanshotLoadResult : GooglePlayResult
{
	public GP_SpanshotLoadResult(GP_Snapshot snapshot, bool succeeded, string message = "") : base(succeeded, message)
	{
		Snapshot = snapshot;
	}

	public GP_Snapshot Snapshot { get; private set; }
}

public class GP_DeleteSnapshotResult : GooglePlayResult
{
	public GP_DeleteSnapshotResult(string snapshotId, bool succeeded, string message = "") : base(succeeded, message)
	{
		SnapshotId = snapshotId;
	}

	public string SnapshotId { get; private set; }
}

public class BillingResult
{
	public BillingResult(string sku, bool succeeded, string message = "")
	{
		Sku = sku;
		IsFailure = !succeeded;
		Message = message;
	}

	public string Sku { get; private set; }
	public bool IsFailure { get; private set; }
	public string Message { get; private set; }
}
