/// <summary>
/// Builds a gate from a parsed dictionary. Its star threshold is stars_required if that key is
/// present, else twice the locked level number (level 5 needs 10).
/// </summary>
public class GateInfo
{
	public readonly int		GateNumber;
	public readonly int		LevelNumber;
	public readonly int		StarsRequired;

	public GateInfo(System.Collections.Generic.Dictionary<string, object> gate_info_template)
	{
		GateNumber = (int)(long)gate_info_template["gate_number"];
		LevelNumber = (int)(long)gate_info_template["locked_level_number"];
		StarsRequired = gate_info_template.ContainsKey("stars_required") ? (int)(long)gate_info_template["stars_required"] : LevelNumber * 2;
	}
}
