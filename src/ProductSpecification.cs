/// <summary>
/// Builds a shop product from a parsed config dictionary. Price may be boxed as long or double, and
/// a double is truncated (9.99 gives 9). Any currency other than "grind" counts as premium. Items
/// keeps each item id and quantity pair in config order, duplicates included.
/// </summary>
public class ProductSpecification
{
	public readonly string			Id;
	public readonly int				Price;
	public readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int> >	Items;
	public readonly string			Category;
	public readonly Configure.CurrencyType	Currency;

	public ProductSpecification(System.Collections.Generic.Dictionary<string, object> product)
	{
		Id = (string)product["name"];
		Price = (product["price"] is long) ? (int)(long)product["price"] : (int)(double)product["price"];
		Currency = (((string)product["currency"]).Equals("grind")) ? Configure.CurrencyType.GRIND : Configure.CurrencyType.PREMIUM;
		Category = (string)product["category"];

		Items = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, int>>();
		foreach(System.Collections.Generic.Dictionary<string, object> item in (System.Collections.Generic.List<object>)product["items"])
		{
			string item_id = (string)item["item"];
			int item_quantity = (int)(long)item["qty"];

			Items.Add(new System.Collections.Generic.KeyValuePair<string, int>(item_id, item_quantity));
		}
	}
}
