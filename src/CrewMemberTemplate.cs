/*
 * Holds the fixed combat stats of one crew member or enemy, read from a config entry; every number
 * is stored boxed as long and narrowed to int, and the two layout codes become MapNav tile layouts
 * through IntToMapLayout.
 */
using System.Collections.Generic;


public class CrewMemberTemplate
{
    public readonly string              Id;
    public readonly int                 Health;
    public readonly int                 AttackDamage;
    public readonly int                 ElAttackDamage;
    public readonly int                 MoveRange;
    public readonly int                 AttackRange;
    public readonly int                 AttackDisplacement;
    public readonly int                 AttackChain;

    public readonly MapNav.TilesLayout  MoveLayout;
    public readonly MapNav.TilesLayout  AttackLayout;


	public CrewMemberTemplate(Dictionary<string, object> crew)
	{
            // A missing key throws KeyNotFoundException, which aborts the whole config parse.
            Id                      = (string)      crew["name"];
            Health                  = (int)     (long) crew["health"];
            AttackDamage            = (int)     (long) crew["attack_damage"];
            ElAttackDamage          = (int)     (long) crew["el_attack_damage"];
            AttackDisplacement      = (int)     (long) crew["attack_displacement"];
            AttackChain             = (int)     (long) crew["attack_chain"];
            MoveRange               = (int)     (long) crew["move_range"];
            AttackRange             = (int)     (long) crew["attack_range"];
            MoveLayout              = IntToMapLayout((int) (long) crew["move_layout"]);
            AttackLayout            = IntToMapLayout((int) (long) crew["attack_layout"]);

	}


    /// <summary>
    /// Codes 4, 6 and 8 give Square_4, Hex and Square_8; any other code, such as 5, falls back to
    /// Square_4.
    /// </summary>
    private MapNav.TilesLayout IntToMapLayout(int layout)
    {
        switch (layout)
        {
            case 4:
                return MapNav.TilesLayout.Square_4;

            case 6:
                return MapNav.TilesLayout.Hex;

            case 8:
                return MapNav.TilesLayout.Square_8;

            default:
                return MapNav.TilesLayout.Square_4;
        }
    }
}
