/*
 * Connects the game's premium products to the Unibill store and verifies completed purchases with
 * a backend. When configuration completes it registers every valid cash product and its event
 * handlers with Unibill; RequestPurchase stores one static set of callbacks and starts a store
 * purchase, and the purchase handlers report back through them. A completed purchase credits
 * premium or an entitlement, then queues its receipt, which is saved to receipts.dat and drained
 * by Update with exponential backoff between failed attempts. Callbacks and the receipt queue are
 * static, so they are shared by every instance and only the latest request's callbacks fire.
 */
#define PELVIVIO_DEBUG

using UnityEngine;
using System;
using System.Collections.Generic;

public class PelvivioUnibill : MonoBehaviour
{
	/// <summary>
	/// Overwritten by each RequestPurchase and emptied by ClearCallbacks; a null entry is simply
	/// skipped.
	/// </summary>
	static PelvivioUnibillResponse	m_CallbackOnSuccess;
	static PelvivioUnibillResponse	m_CallbackOnFailure;
	static PelvivioUnibillResponse	m_CallbackOnCancelled;

	/// <summary>
	/// Set once Unibill reports a successful start, even with errors; nothing here resets it.
	/// </summary>
	bool		m_BillerReady;


	/// <summary>
	/// Must contain the prefix checked in Awake; copied to ms_PackageName and used as the first
	/// part of every store product id.
	/// </summary>
	public string m_PackageName	= "com.bravaza.";

	public bool CanMakePurchases {get {return m_BillerReady;}}


	#region PelvivioUnibillResponse

	/// <summary>
	/// Tracks one receipt through Created, Processing and then Processed or Failure; Resend puts a
	/// failed receipt back to Created so Process sends it again.
	/// </summary>
	class ReceiptVerfication
	{
		readonly string			m_Receipt;
		readonly string			m_PaymentNetwork;
		readonly string			m_FallbackProductId;
		ProcessState			m_ProcessState;

		public enum ProcessState
		{
			Created,
			Processing,
			Processed,
			Failure
		}

		#region Constructors / De-Constructors / Destructors

		public ReceiptVerfication(string receipt, string payment_network, string fallback_product_id)
		{
			m_ProcessState			= ProcessState.Created;

			m_Receipt				= receipt;
			m_PaymentNetwork		= payment_network;
			m_FallbackProductId		= fallback_product_id;
		}

		/// <summary>
		/// Reads the shape written by Serialise; product_id is optional and becomes null when
		/// absent.
		/// </summary>
		public ReceiptVerfication(Dictionary<string, object> data)
		{
			m_ProcessState		= ProcessState.Created;

			m_Receipt			= (string) data["receipt"];
			m_PaymentNetwork	= (string) data["payment_network"];
			m_FallbackProductId	= data.ContainsKey("product_id") ? (string) data["product_id"] : null;
		}


		#endregion

		#region Serialisation

		public Dictionary<string, object> Serialise()
		{
			// The product_id key is left out when there is none, so loading it back restores null.
			return m_FallbackProductId != null ?
				                new Dictionary<string, object> {
					{ "receipt",         m_Receipt         },
					{ "payment_network", m_PaymentNetwork  },
					{ "product_id",      m_FallbackProductId}
				} :
				new Dictionary<string, object> {
					{ "receipt",         m_Receipt         },
					{ "payment_network", m_PaymentNetwork  }
				};
		}


		#endregion

		public void Resend()
		{
			m_ProcessState	= ProcessState.Created;
		}


		public ProcessState Process()
		{
			// Only a Created receipt sends a request; while Processing, repeated calls each frame
			// just report the state until a backend callback changes it.
			if (m_ProcessState == ProcessState.Created)
			{
				// Purchases on an unrecognised platform are queued with network UNKNOWN
				// (upper-cased "unknown") and are dropped without any backend call.
				if (m_PaymentNetwork.Equals("UNKNOWN"))
				{
					m_ProcessState	= ProcessState.Processed;
					return m_ProcessState;
				}

				PelvivioBackend.Call("verifyPremiumProduct",
				                Serialise(),
				                OnReceiptValidationResponse,
				                OnReceiptValidationResponseFailure,
				                "https://payments.example/_ah/api/redball_payment/v1/");

				m_ProcessState	= ProcessState.Processing;
			}

			return m_ProcessState;
		}


		void OnReceiptValidationResponse(PelvivioBackend.Response response)
		{
			m_ProcessState	= ProcessState.Processed;
		}

		void OnReceiptValidationResponseFailure(PelvivioBackend.Response response)
		{
			m_ProcessState		= ProcessState.Failure;
		}
	}

	/// <summary>
	/// Read-only snapshot of a store item for display; a null item yields placeholder text, price 0
	/// and not purchasable.
	/// </summary>
	public class PurchasableInfo
	{
		public readonly string	LocalisedTitle;
		public readonly string	LocalisedDescription;
		public readonly string	LocalisedPrice;
		public readonly float	Price;
		public readonly bool	IsPurchasable;


		internal PurchasableInfo(PurchasableItem item)
		{
			if (item == null)
			{
				LocalisedTitle			= "not available";
				LocalisedDescription	= "not available";
				LocalisedPrice			= "not available";
				Price					= 0;
				IsPurchasable			= false;
			}
			else
			{
				LocalisedTitle			= item.localizedTitle;
				LocalisedDescription	= item.localizedDescription;
				LocalisedPrice			= item.localizedPriceString;
				Price					= (float)item.priceInLocalCurrency;
				IsPurchasable			= item.AvailableToPurchase;
			}
		}

		public override string ToString()
		{
			return string.Format("{0} - {1} : {2} [ {3} ]", LocalisedTitle, LocalisedDescription, LocalisedPrice, IsPurchasable ? "Available" : "Not Available");
		}
	}

	public delegate void PelvivioUnibillResponse(string product_id);


	#endregion


	#region Receipt verification

	static readonly string	ms_ReceiptsFileName		= "receipts.dat";
	static List<ReceiptVerfication>	ms_ReceiptsQueue	= new List<ReceiptVerfication>();
	static String			ms_PackageName			= null;
	/// <summary>
	/// Null means no backoff is pending; it is shared by all receipts, so while it is not ready the
	/// whole queue waits.
	/// </summary>
	static PelvivioBackend.RetryWithExponentialBackoff	m_Retry	= null;


	void Update()
	{
		if (m_Retry != null)
		{
			m_Retry.Update(Time.deltaTime);
			if (m_Retry.ReadyToRetry == false)
			{
				return;
			}
		}

		// Processed receipts are removed after the loop, because changing a List during foreach
		// throws.
		List<ReceiptVerfication>	receipts_processed	= new List<ReceiptVerfication>();
		foreach (ReceiptVerfication receipt in ms_ReceiptsQueue)
		{
			ReceiptVerfication.ProcessState process_state	= receipt.Process();
			if (process_state == ReceiptVerfication.ProcessState.Processed)
			{
				receipts_processed.Add(receipt);
				// Any success ends the backoff, even if another receipt later in the same pass
				// fails and starts a new one.
				m_Retry										= null;
			}
			else if (process_state == ReceiptVerfication.ProcessState.Failure)
			{
				receipt.Resend();

				// The first failure starts a backoff; later failures while it exists report
				// another failed retry to it.
				if (m_Retry == null)
				{
					m_Retry									= new PelvivioBackend.RetryWithExponentialBackoff();
				}
				else
				{
					m_Retry.OnRetryFailed();
				}
			}
		}

		foreach (ReceiptVerfication receipt in receipts_processed)
		{
			ms_ReceiptsQueue.Remove(receipt);
		}

		// The file is rewritten only when the queue shrank; additions save themselves in
		// onPurchaseComplete.
		if (receipts_processed.Count > 0)
		{
			SaveReceiptQueueToDisk();
		}
	}

	void Awake()
	{
		// Copied to a static so the static id helpers can use it.
		ms_PackageName	= m_PackageName;

		if (m_PackageName == null || m_PackageName.Length == 0 || !m_PackageName.Contains("com.bravaza."))
		{
			Debug.LogError("Malformed PackageName - should contain com.bravaza.<game name>");
		}

		// Billing setup only happens if this registration is in place before Configure sends the
		// message.
		Pelvivio.Messaging.RegisterMessage("OnConfigurationComplete",	OnConfigurationComplete);
		// Restores receipts that were saved but not yet verified.
		LoadReceiptQueueFromDisk();
	}


	void OnDestroy()
	{
		Pelvivio.Messaging.DeRegisterMessage("OnConfigurationComplete",	OnConfigurationComplete);
	}


	void onBillerReady(UnibillState state)
	{
		if (state == UnibillState.SUCCESS || state == UnibillState.SUCCESS_WITH_ERRORS)
		{
			m_BillerReady									= true;
		}

		// Logs each store item's id and details for inspection.
		PurchasableItem[] all_purchasable_items				= Unibiller.AllPurchasableItems;

		foreach (PurchasableItem item in all_purchasable_items)
		{
			Debug.Log(item.LocalId);
			Debug.Log((new PurchasableInfo(item)).ToString());
		}
	}

	/// <summary>
	/// Builds the store id, looks it up and wraps the result; a null lookup result gives the
	/// not-available placeholder.
	/// </summary>
	public static PurchasableInfo GetPurchasableInfo(CashProductSpecification product)
	{
		string key											= GetPlatformSpecificProductIdForProduct(product);
		PurchasableItem purchase_item						= Unibiller.GetPurchasableItemById(key);

		return new PurchasableInfo(purchase_item);
	}

	void onPurchaseFailed(PurchasableItem purchased_item)
	{
		string					platform_specific_puchase_id			= purchased_item.Id;
		// Reduces the store id back to the bare product id expected by the caller's callback.
		string					product_on_fail							= GetProductIdFromPlatformSpecificId(platform_specific_puchase_id);

		if (m_CallbackOnFailure != null)
		{
			m_CallbackOnFailure(product_on_fail);
		}
	}

	void onPurchaseCancelled(PurchasableItem purchased_item)
	{
		string					platform_specific_puchase_id			= purchased_item.Id;
		string					product_on_cancelled					= GetProductIdFromPlatformSpecificId(platform_specific_puchase_id);

		if (m_CallbackOnCancelled != null)
		{
			m_CallbackOnCancelled(product_on_cancelled);
		}
	}


	static string GetBillingPlatformName()
	{
		string			platform			= PelvivioPlatform.GetPlatform();

		// Anything other than these three platforms maps to unknown, which also skips receipt
		// verification.
		if (platform.Equals("AMAZON"))			{ return "amazon"; }
		if (platform.Equals("ANDROID"))			{ return "google"; }
		if (platform.Equals("IOS"))				{ return "apple_ios"; }
		return "unknown";
	}

	static string GetPlatformSpecificProductIdForProduct(CashProductSpecification product)
	{
		// E.g. package name pkg on ANDROID with Id gems_small gives pkg.google.gems_small.
		return ms_PackageName + "." + GetBillingPlatformName() + "." + product.Id;
	}

	static string GetProductIdFromPlatformSpecificId(string platform_specific_product_id)
	{
		// Keeps the text after the last '.', e.g. pkg.google.gems_small → gems_small; with no '.'
		// LastIndexOf is -1 and the whole id is kept.
		return platform_specific_product_id.Substring(platform_specific_product_id.LastIndexOf('.') + 1);
	}


	public static void ClearCallbacks()
	{
		m_CallbackOnSuccess										= null;
		m_CallbackOnFailure										= null;
		m_CallbackOnCancelled									= null;
	}

	public static void RequestPurchase(CashProductSpecification product, PelvivioUnibillResponse callback_on_success, PelvivioUnibillResponse callback_on_failure, PelvivioUnibillResponse callback_on_cancelled)
	{
		m_CallbackOnSuccess										= callback_on_success;
		m_CallbackOnFailure										= callback_on_failure;
		m_CallbackOnCancelled									= callback_on_cancelled;

		// An entitlement already in the inventory reports success at once with no store call.
		if (product.Category == CashProductSpecification.CategoryType.Entitlement && Player.InventoryAvailableItemCount(product.Id) > 0)
		{
			if (m_CallbackOnSuccess != null)
			{
				m_CallbackOnSuccess(product.Id);
			}

			return;
		}

		string platform_specific_purchase_id					= GetPlatformSpecificProductIdForProduct(product);

		// The outcome arrives later through the Unibill event handlers attached in
		// OnConfigurationComplete.
		Unibiller.initiatePurchase(platform_specific_purchase_id, string.Empty);
	}


	/// <summary>
	/// While true, the next completion asks the trigger store and passes that answer to metrics;
	/// after any completion it is false, so later purchases by this instance pass false.
	/// </summary>
	bool m_FirstTimePurchase			= true;
	void onPurchaseComplete(PurchaseEvent purchase_event)
	{
		if (m_FirstTimePurchase)
		{
			m_FirstTimePurchase		= Player.CheckSetTriggerOnce("first_time_purchase");
		}

		string				receipt							= purchase_event.Receipt;
		string				platform_specific_puchase_id	= purchase_event.PurchasedItem.Id;
		string				product_on_completion			= GetProductIdFromPlatformSpecificId(platform_specific_puchase_id);

		string				currency_symbol					= purchase_event.PurchasedItem.isoCurrencySymbol;
		float				price_in_local_currency			= (float) purchase_event.PurchasedItem.priceInLocalCurrency;
		string				billing_network_name			= GetBillingPlatformName();

		PelvivioMetrics.TrackPremiumPurchase(product_on_completion, currency_symbol, price_in_local_currency, Player.MaxLevelReached.LevelNumber, billing_network_name, m_FirstTimePurchase);
		m_FirstTimePurchase		= false;

		// Keyed by the bare id, which matches Configure's keys only when the store id was built
		// from that id.
		CashProductSpecification	purchase_product		= Configure.CashPurchaseProducts[product_on_completion];

		if (purchase_product.PremiumAwarded > 0)
		{
			// The stored balance is a boxed long; e.g. 250 plus an award of 100 sets 350.
			int		new_balance      = (int) (long) Player.UserData["premium"] + purchase_product.PremiumAwarded;

			Player.ApplyUserUpdateAction(new UserModelActions.SetPremiumBalance(new_balance));
		}

		if (purchase_product.Category == CashProductSpecification.CategoryType.Entitlement)
		{
			Player.ApplyUserUpdateAction(new UserModelActions.SetEntitlement(purchase_product.Id));
		}


		if (m_CallbackOnSuccess != null)
		{
			m_CallbackOnSuccess(purchase_product.Id);
		}

		// Queued after the player is credited and saved at once, so verification can resume after
		// a restart; the network is upper-cased, e.g. GOOGLE.
		ReceiptVerfication		receipt_to_verify		= new ReceiptVerfication(receipt, GetBillingPlatformName().ToUpper(), product_on_completion);
		ms_ReceiptsQueue.Add(receipt_to_verify);

		SaveReceiptQueueToDisk();
	}


	static void SaveReceiptQueueToDisk()
	{
		List<object>	all_receipts		= new List<object>();
		foreach (ReceiptVerfication receipt in ms_ReceiptsQueue)
		{
			all_receipts.Add(receipt.Serialise());
		}

		// Rewrites the full queue each time, so the file mirrors the in-memory list.
		PelvivioFileHelpers.SaveListToDisk(ms_ReceiptsFileName, all_receipts, true);
	}

	static void LoadReceiptQueueFromDisk()
	{
		// Cleared first so loading twice never duplicates entries; no file leaves the queue empty.
		ms_ReceiptsQueue.Clear();

		if (PelvivioFileHelpers.IsExisting(ms_ReceiptsFileName, false))
		{
			List<object>	all_receipts					= PelvivioFileHelpers.LoadListFromDisk(ms_ReceiptsFileName, true, false);

			foreach (Dictionary<string, object> receipt in all_receipts)
			{
				ms_ReceiptsQueue.Add(new ReceiptVerfication(receipt));
			}
		}
	}

	#endregion


	void OnConfigurationComplete(Dictionary<string, Pelvivio.Messaging.MessageData> args)
	{
		// Runs only until Unibill is initialised, so a later configuration reload does not
		// re-register products or handlers.
		if (Unibiller.Initialised == false)
		{
			List<Unibill.ProductDefinition>	product_definitions		= new List<Unibill.ProductDefinition>();

			foreach (KeyValuePair<string, CashProductSpecification> pair in Configure.CashPurchaseProducts)
			{
				CashProductSpecification	product		= pair.Value;
				string						platform_specific_product_id	= GetPlatformSpecificProductIdForProduct(product);

				// Invalid categories are left out; items and actions are consumable, entitlements
				// non-consumable.
				if (product.Category != CashProductSpecification.CategoryType.Invalid)
				{
					bool						is_consumable	= product.Category == CashProductSpecification.CategoryType.ConsumableAction || product.Category == CashProductSpecification.CategoryType.ConsumableItem;
					PurchaseType				purchase_type	= is_consumable ? PurchaseType.Consumable : PurchaseType.NonConsumable;
					Unibill.ProductDefinition	product_def		= new Unibill.ProductDefinition(platform_specific_product_id, purchase_type);

					product_definitions.Add(product_def);
				}
			}

			// Handlers are attached before Initialise so the ready and purchase events reach this
			// component.
			Unibiller.onBillerReady						+= onBillerReady;
			Unibiller.onPurchaseCancelled				+= onPurchaseCancelled;
			Unibiller.onPurchaseCompleteEvent			+= onPurchaseComplete;
			Unibiller.onPurchaseFailed					+= onPurchaseFailed;

			Unibiller.Initialise(product_definitions);
		}
	}
}
