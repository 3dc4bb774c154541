using UnityEngine;

public class GUIToggleOnInventoryItem : MonoBehaviour
{
	public bool ActivateWhenItemExists = true;
	public string ItemId = string.Empty;

	void Update()
	{
		// Runs every frame; with the default empty ItemId the result depends on what the inventory
		// reports for that id.
		bool itemExists = Player.InventoryAvailableItemCount(ItemId) > 0;
		if (ActivateWhenItemExists)
		{
			// Deactivating this object also stops its Update, so it will not reactivate itself.
			gameObject.SetActive(itemExists);
		}
		else
		{
			gameObject.SetActive(!itemExists);
		}
	}

}
