public class Item
{
	public readonly string	Id;
	
	// All items are assumed to add health (0 if item does not add health)
	public readonly int		Health;
	
	public readonly bool	IsGear;
	public readonly float	Defense;
	public readonly float	Attack;

	public Item(System.Collections.Generic.Dictionary<string, object> item)
	{
		Id = (string)item["name"];
		Health = (int)(long)item["health"];
		// A boxed long must be unboxed as long first; casting it straight to float or int throws
		// InvalidCastException.
		Defense = (float)(long)item["defense"];
		Attack = (float)(long)item["attack"];
		IsGear = (bool)item["is_gear"];
	}
}
