/*
 * Defines the purchase action. Modify charges the product's price to the balance for its currency
 * and adds the product's item quantities to the inventory, while the argument methods round-trip
 * the product id.
 */
namespace UserModelActions
{
	public class BuyProduct : UserModelAction
	{
		string				m_ProductId;
	
		public BuyProduct()
		{}

		public BuyProduct(string product_id)
		{
			m_ProductId = product_id;
		}

		protected override string			GetActionName() 
		{ 
			return "buyProduct"; 
		}

		protected override void Modify(System.Collections.Generic.Dictionary<string, object> user_data)
		{
			// The product id must exist in Configure.Products, and the full price is charged in
			// one step.
			int			cost = Configure.Products[m_ProductId].Price;

			// Charge for the goods from whichever balance they use:
			if(Configure.Products[m_ProductId].Currency == Configure.CurrencyType.GRIND)
			{
				int			grind_balance = (user_data["grind"] is long) ? (int)(long)user_data["grind"] : (int)(double)user_data["grind"];
				// The balance clamps at zero and is written back as a long, e.g. 30 grind minus a
				// cost of 50 stores 0.
				user_data["grind"] = (long)UnityEngine.Mathf.Max(0, grind_balance - cost);
			}
			else
			{
				int			premium_balance = (user_data["premium"] is long) ? (int)(long)user_data["premium"] : (int)(double)user_data["premium"];
				user_data["premium"] = (long)UnityEngine.Mathf.Max(0, premium_balance - cost);
			}

			// Update The Items with the products items
			System.Collections.Generic.Dictionary<string, object>	items_data = (System.Collections.Generic.Dictionary<string, object>)user_data["items"];
			foreach(System.Collections.Generic.KeyValuePair<string, int> pair in Configure.Products[m_ProductId].Items)
			{
				string			item_id = pair.Key;
				int			item_quantity = pair.Value;
				if(items_data.ContainsKey(item_id))
				{
					// An existing count gains the quantity, e.g. 2 plus 3 stores 5. A product that
					// lists the same item twice adds both amounts.
					items_data[item_id] = (long)( (int)(long)items_data[item_id] + item_quantity );
				}
				else
				{
					// A new item id starts at the product's quantity.
					items_data[item_id] = (long)item_quantity;
				}
			}
		}

		protected override System.Collections.Generic.Dictionary<string, object> SerialiseArguments()
		{
			return new System.Collections.Generic.Dictionary<string, object>{
					{"product_id", m_ProductId}
			};
		}

		/// <summary>
		/// Rebuilds the action from the product_id written by SerialiseArguments, so the two keys
		/// must match.
		/// </summary>
		protected override UserModelAction DeserialiseArguments(System.Collections.Generic.Dictionary<string, object> arguments)
		{
			string product_id = (string)arguments["product_id"];
			return new BuyProduct(product_id);
		}
	}
};
