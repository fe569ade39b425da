using System;

namespace TelteVel.Interface
{
	/// <summary>
	/// Contains methods to manage user's in app purchases.
	/// This interface is implemented for each platform
	/// </summary>
	public interface IInAppPurchasesInterface: IGamingPlatformSystem
	{
		/// <summary>
		/// Callbacks are settable properties, not events: assigning replaces the previous handler
		/// instead of adding one.
		/// </summary>
		Action<string> ErrorCallback { set; get; }
		Action<string, bool> TransactionCallback { get; set; }
		Action<bool> InAppModuleInitializeCallback { set; get; }
		Action<string> DefferedPurchaseCallback { set; get; }
		
		bool Initialized { get; }

		/// <summary>
		/// Check if dlc is available to user. dlcType is a string identifier of a single dlc.
		/// </summary>
		bool IsDlcPurchased( string dlcType );
		void BuyDlc( string dlcType );
		/// <summary>
		/// The price comes back as a string, not a number.
		/// </summary>
		string GetCurrentPrice( string dlcType );
		
		/// <summary>
		/// Restore purchases for user. If platform doesn't support restoring purchases then this method should do nothing.
		/// </summary>
		void RestorePurchases();
	}
}
