/*
 * Per-level currency generator settings read from a config entry; Configure stores each under its
 * LevelNumber with Add, so two entries for the same level make the parse throw.
 */
using System.Collections.Generic;


public class CurrencyGeneratorTemplate
{
    public readonly int                 LevelNumber;
    public readonly int                 GrindPerHour;
    public readonly int                 MaximumGrind;

    #region Init

    public CurrencyGeneratorTemplate(Dictionary<string, object> currency_generator_template)
    {
        LevelNumber                     = (int) (long) currency_generator_template["level_number"];
        GrindPerHour                    = (int) (long) currency_generator_template["grind_per_hour"];
        MaximumGrind                    = (int) (long) currency_generator_template["maximum_grind"];
    }

    #endregion
}
