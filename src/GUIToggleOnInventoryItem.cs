using UnityEngine;

public class GUIToggleOnInventoryItem : MonoBehaviour
{
	public bool ActivateWhenItemExists = true;
	public string ItemId = string.Empty;

	void Awake()
	{
		// Every change to the user data sets the currencies too, so the toggle is re-checked then,
		// also while this object is inactive.
		Player.AddCurrencyModifiedObserver(_OnCurrencyModified);
	}

	void OnDestroy()
	{
		Player.RemoveCurrencyModifiedObserver(_OnCurrencyModified);
	}

	void _OnCurrencyModified(IObservedValue value, object context, object previous_value, object new_value)
	{
		Update();
	}

	void Update()
	{
		// Runs every frame; with the default empty ItemId the result depends on what the inventory
		// reports for that id.
		bool itemExists = Player.InventoryAvailableItemCount(ItemId) > 0;
		if (ActivateWhenItemExists)
		{
			// Deactivating this object also stops its Update; the observer set in Awake
			// reactivates it.
			gameObject.SetActive(itemExists);
		}
		else
		{
			gameObject.SetActive(!itemExists);
		}
	}

}
