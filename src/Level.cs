/// <summary>
/// Builds a level description from one parsed config dictionary. Each number must arrive boxed as a
/// long, because unboxing straight to int would throw, and is then narrowed to int. Every key read
/// is required, so a missing one throws.
/// </summary>
public class Level
{
	public readonly System.Collections.Generic.List<string>		RequiredPlayerCrewMembers;
	public readonly System.Collections.Generic.List<string>		EnemiesToSpawn;
	public readonly string	Id;
	public readonly int		Par;
	public readonly string	Scene;
	public readonly int		PlayerSpawnPointCount;
	public readonly string	TileMap;
	public readonly int		LevelNumber;
	public readonly int		GrindReward;

	public Level(System.Collections.Generic.Dictionary<string, object> level)
	{
		Id = (string)level["name"];
		Par = (int)(long)level["par"];
		Scene = (string)level["scene"];
		PlayerSpawnPointCount = (int)(long)level["player_spawn_point_count"];
		TileMap = (string)level["tilemap"];
		LevelNumber = (int)(long)level["level_number"];
		GrindReward = (int)(long)level["grind_reward"];

		RequiredPlayerCrewMembers = new System.Collections.Generic.List<string>();
		// The two id lists are copied into new typed lists. The foreach casts each element to
		// string, so a non-string entry throws InvalidCastException.
		foreach(string id in (System.Collections.Generic.List<object>)level["required_player_crew_members"]) RequiredPlayerCrewMembers.Add(id);
		EnemiesToSpawn = new System.Collections.Generic.List<string>();
		foreach(string id in (System.Collections.Generic.List<object>)level["enemies_to_spawn"]) EnemiesToSpawn.Add(id);
	}
}
