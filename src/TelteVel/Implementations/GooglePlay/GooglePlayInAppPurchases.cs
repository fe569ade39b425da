/*
 * Wraps the Android billing plugin. Initialize subscribes to its setup, product and purchase
 * events and connects the client; a successful setup then requests product details, and that reply
 * sets Initialized and reports it through InAppModuleInitializeCallback. Purchase results go to
 * TransactionCallback with the SKU and a success flag, and failures are also logged and sent to
 * ErrorCallback. Every callback is optional and skipped when null.
 */
using System;
using TelteVel.Interface;
using TelteVel.Utils;

namespace TelteVel.Implementations.GooglePlay
{
	class GooglePlayInAppPurchases : IInAppPurchasesInterface
	{
		public Action<string> ErrorCallback { get; set; }
		public Action<string, bool> TransactionCallback { get; set; }
		public Action<bool> InAppModuleInitializeCallback { get; set; }
		public Action<string> DefferedPurchaseCallback { get; set; }

		public bool Initialized { get; private set; }

		public void Initialize()
		{
			// Unsubscribing first means a second Initialize does not double the handlers.
			UnregisterCallbacks();
			AndroidInAppPurchaseManager.ActionBillingSetupFinished += OnBillingSetupFinished;
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished += OnRetrieveProductsFinished;
			AndroidInAppPurchaseManager.ActionProductPurchased += OnProductPurchased;
			AndroidInAppPurchaseManager.Client.Connect();
		}

		public void Shutdown()
		{
			UnregisterCallbacks();
		}

		public void FixedUpdate()
		{
		}

		public bool IsDlcPurchased(string dlcType)
		{
			return AndroidInAppPurchaseManager.Client.Inventory.IsProductPurchased(dlcType);
		}

		public void BuyDlc(string dlcType)
		{
			GamingPlatformLogger.Log("Purchase requested: " + dlcType);
			AndroidInAppPurchaseManager.Client.Purchase(dlcType);
		}

		// The store lists no product details, so there is no price to show.
		public string GetCurrentPrice(string dlcType)
		{
			return string.Empty;
		}

		public void RestorePurchases()
		{
			// Restoring only asks for product details again; the reply comes back through
			// OnRetrieveProductsFinished and InAppModuleInitializeCallback.
			AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
		}

		private void UnregisterCallbacks()
		{
			AndroidInAppPurchaseManager.ActionBillingSetupFinished -= OnBillingSetupFinished;
			AndroidInAppPurchaseManager.ActionRetrieveProducsFinished -= OnRetrieveProductsFinished;
			AndroidInAppPurchaseManager.ActionProductPurchased -= OnProductPurchased;
		}

		private void OnBillingSetupFinished(BillingResult result)
		{
			if (result.IsFailure)
			{
				ReportError("Billing setup failed. " + result.Message);
				// A failed setup reports false without ever setting Initialized.
				if (InAppModuleInitializeCallback != null)
				{
					InAppModuleInitializeCallback(false);
				}
				return;
			}
			AndroidInAppPurchaseManager.Client.RetrieveProducDetails();
		}

		private void OnRetrieveProductsFinished(BillingResult result)
		{
			// Set on every reply, so a later failed retrieval, such as one from RestorePurchases,
			// turns Initialized back off.
			Initialized = !result.IsFailure;
			GamingPlatformLogger.Log("In-app purchases initialized: " + Initialized);
			if (InAppModuleInitializeCallback != null)
			{
				InAppModuleInitializeCallback(Initialized);
			}
		}

		private void OnProductPurchased(BillingResult result)
		{
			// A failed purchase still reaches TransactionCallback, with false.
			if (result.IsFailure)
			{
				ReportError(string.Format("Purchase of {0} failed. {1}", result.Sku, result.Message));
			}
			if (TransactionCallback != null)
			{
				TransactionCallback(result.Sku, !result.IsFailure);
			}
		}

		private void ReportError(string message)
		{
			GamingPlatformLogger.LogError(message);
			if (ErrorCallback != null)
			{
				ErrorCallback(message);
			}
		}
	}
}
