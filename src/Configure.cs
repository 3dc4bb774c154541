/*
 * Parses the decoded game configuration into static lookup tables shared by the rest of the game.
 * initConfig(Response) clears the tables, parses the server data and, on success, caches it to
 * config.dat; if parsing throws anything, it clears again and rebuilds from that cache through
 * initConfigNoConnection. The dictionary overload fills the tables in a fixed order and broadcasts
 * OnConfigurationComplete only after the last table is built, which is where the billing component
 * learns the product list is ready.
 */
using System;
using System.Collections.Generic;


public class Configure
{
    #region Enums & Structures

    public enum CurrencyType
    {
        GRIND,
        PREMIUM
    }

    /// <summary>
    /// Global tuning numbers, read only from the first entry of the RedballGlobal list.
    /// </summary>
    public class Values
    {
        public readonly int                        HealthRegenAmount;
        public readonly float                      HealthRegenTime;

        #region Constructors / Destructors / De-Constructors

        public Values(Dictionary<string, object> initial_values)
        {
            HealthRegenAmount       = (int) (long) initial_values["health_regen_amount"];
            // Unboxed as long and widened implicitly to float, so a stored 300 becomes 300f.
            HealthRegenTime         = (long)       initial_values["health_regen_time"];
        }

        #endregion
    }

    #endregion


    /// <summary>
    /// Null until the first parse; ClearConfig leaves it holding the previous values.
    /// </summary>
    private static Values                                   m_ConfigValues;

    //
    //  Accessors.
    //
    public static Values                                    ConfigValues        { get { return m_ConfigValues; } }
    public static Dictionary<string, CrewMemberTemplate>    CrewTemplates		= new Dictionary<string, CrewMemberTemplate>();
	public static Dictionary<string, CrewMemberTemplate>    EnemyTemplates		= new Dictionary<string, CrewMemberTemplate>();
    public static Dictionary<string, Item>                  Items		        = new Dictionary<string, Item>();
    /// <summary>
    /// Ordered tables; CashPurchaseProducts ends up in ascending PremiumAwarded order, which
    /// billing setup iterates.
    /// </summary>
    public static PelvivioOrderedDictionary<string, ProductSpecification>            Products            = new PelvivioOrderedDictionary<string, ProductSpecification>();
    public static PelvivioOrderedDictionary<string, CashProductSpecification>			       CashPurchaseProducts = new PelvivioOrderedDictionary<string, CashProductSpecification>();
    public static Dictionary<int, Level>                    Levels              = new Dictionary<int, Level>();
    public static Dictionary<int, CurrencyGeneratorTemplate> CurrencyGeneratorTemplates = new Dictionary<int, CurrencyGeneratorTemplate>();
    /// <summary>
    /// Level number to the names unlocked at that level; several entries for one level share a
    /// list.
    /// </summary>
    public static Dictionary<int, List<string>>	            LevelUnlocksCrewMembers	= new Dictionary<int, List<string>>();
    public static Dictionary<int, List<string>>	            LevelUnlocksItems	= new Dictionary<int, List<string>>();
	public static Dictionary<int, GateInfo>		            LevelNumberToGateInfo   = new Dictionary<int, GateInfo>();



    #region Initialisation

    /// <summary>
    /// Must run before re-parsing: the Dictionary tables are filled with Add, which throws on a key
    /// already present.
    /// </summary>
    public static void ClearConfig()
    {
        CrewTemplates.Clear();
		EnemyTemplates.Clear();
        Items.Clear();
        Products.Clear();
        CashPurchaseProducts.Clear();
        Levels.Clear();
        CurrencyGeneratorTemplates.Clear();
        LevelUnlocksCrewMembers.Clear();
        LevelUnlocksItems.Clear();
        LevelNumberToGateInfo.Clear();
    }

    /// <summary>
    /// Ignores its argument and rebuilds from the copy cached by the last successful online parse;
    /// it does not clear the tables itself, so callers clear first.
    /// </summary>
    public static void initConfigNoConnection(PelvivioBackend.Response response)
    {
        Dictionary<string, object>        configs = PelvivioFileHelpers.LoadDictionaryFromDisk("config.dat", true);

        Configure.initConfig(configs);
    }

    public static void initConfig(PelvivioBackend.Response response)
    {
        // If the payload is not a dictionary this is null, and the parse below throws, sending
        // control to the cached fallback.
        Dictionary<string, object>        configs                 = response.Data() as Dictionary<string, object>;

		bool							success					= false;
		try
		{
        	ClearConfig();
			initConfig(configs);

			success													= true;
		}
		catch (Exception e)
		{
			UnityEngine.Debug.LogWarning("Online config processing threw exception " + e);
		}

		// Only a fully parsed payload is cached, so config.dat holds the last payload that parsed
		// without error.
		if (success)
		{
        	PelvivioFileHelpers.SaveDictionaryToDisk("config.dat", configs, true);
		}
		else
		{
			// Drops whatever the failed parse left half-built before reloading from the cache.
			Configure.ClearConfig();
        	Configure.initConfigNoConnection(null);
		}
    }

    /// <summary>
    /// Each listed key must exist and hold the expected types, otherwise a cast or lookup throws
    /// partway, with earlier tables already filled.
    /// </summary>
    public static void initConfig(Dictionary<string, object> data)
    {
		foreach (Dictionary<string, object> crew in (List<object>) data["RedballCrewPlayer"])
		{
			CrewMemberTemplate crew_template	= new CrewMemberTemplate(crew);
			Configure.CrewTemplates.Add(crew_template.Id, crew_template);
		}
		foreach (Dictionary<string, object> crew in (List<object>) data["RedballCrewEnemy"])
		{
			CrewMemberTemplate crew_template	= new CrewMemberTemplate(crew);
			Configure.EnemyTemplates.Add(crew_template.Id, crew_template);
		}
        m_ConfigValues											= new Configure.Values((Dictionary<string, object>) ((List<object>) data["RedballGlobal"])[0]);
        foreach (Dictionary<string, object> currency_gen in (List<object>) ((Dictionary<string, object>)((List<object>) data["RedballGlobal"])[0])["currency_generators"])
        {
            CurrencyGeneratorTemplate template_gen          = new CurrencyGeneratorTemplate(currency_gen);
            Configure.CurrencyGeneratorTemplates.Add(template_gen.LevelNumber, template_gen);
        }

        // Groups unlock names by level, e.g. entries (3, "sword") and (3, "shield") give 3 →
        // [sword, shield].
        foreach (Dictionary<string, object> level_unlock in (List<object>) ((Dictionary<string, object>) ((List<object>) data["RedballGlobal"])[0])["item_unlocks"])
        {
            int         level_number            = (int)     (long) level_unlock["level_number"];
            string      item_name               = (string)         level_unlock["name"];

            if (Configure.LevelUnlocksItems.ContainsKey(level_number))
            {
                Configure.LevelUnlocksItems[level_number].Add(item_name);
            }
            else
            {
                Configure.LevelUnlocksItems.Add(level_number, new List<string> {item_name});
            }
        }

        foreach (Dictionary<string, object> crew_unlock in (List<object>) ((Dictionary<string, object>) ((List<object>) data["RedballGlobal"])[0])["crew_unlocks"])
        {
            int         level_number            = (int)     (long) crew_unlock["level_number"];
            string      crew_name               = (string)         crew_unlock["name"];

            if (Configure.LevelUnlocksCrewMembers.ContainsKey(level_number))
            {
                Configure.LevelUnlocksCrewMembers[level_number].Add(crew_name);
            }
            else
            {
                Configure.LevelUnlocksCrewMembers.Add(level_number, new List<string> {crew_name});
            }
        }

        foreach (Dictionary<string, object> gate in (List<object>) ((Dictionary<string, object>) ((List<object>) data["RedballGlobal"])[0])["gates"])
		{
			GateInfo		gate_info				= new GateInfo(gate);
			// Indexer assignment, so a repeated level number replaces the earlier gate instead of
			// throwing; Levels below works the same way.
			LevelNumberToGateInfo[gate_info.LevelNumber]	= gate_info;
		}

        foreach (Dictionary<string, object> item in (List<object>) data["RedballItem"])
        {
            Item spec = new Item(item);
            Configure.Items.Add(spec.Id, spec);
        }

		foreach (Dictionary<string, object> level in (List<object>) data["RedballLevel"])
		{
			Level level_spec = new Level(level);
			Configure.Levels[level_spec.LevelNumber] = level_spec;
		}

        foreach (Dictionary<string, object> product in (List<object>) data["RedballProduct"])
        {
            ProductSpecification product_spec = new ProductSpecification(product);
            Configure.Products.Add(product_spec.Id, product_spec);
        }

		// Collected first so they can be sorted before insertion fixes the ordered table's order.
		List<CashProductSpecification>	ordered_cash_products		        = new List<CashProductSpecification>();
        foreach (Dictionary<string, object> cash_product in (List<object>) data["RedballPremiumProduct"])
        {
            CashProductSpecification product_spec = new CashProductSpecification(cash_product);
            // Billing recovers product ids from the text after the last '.' of a store id, so a
            // dot inside an id would break that mapping.
            Pelvivio.Debug.Assert(!product_spec.Id.Contains("."), "Invalid character in product id: '.'");
            ordered_cash_products.Add(product_spec);
        }

		// Ascending by premium, e.g. 500, 100, 1200 becomes 100, 500, 1200; List.Sort is unstable,
		// so ties may swap.
		ordered_cash_products.Sort((CashProductSpecification x, CashProductSpecification y) => x.PremiumAwarded.CompareTo(y.PremiumAwarded));
    	foreach (CashProductSpecification product_spec in ordered_cash_products)
		{
			Configure.CashPurchaseProducts.Add(product_spec.Id, product_spec);
		}

		// Sent only once every table is built; listeners such as the billing component read
		// CashPurchaseProducts in response.
		Pelvivio.Messaging.SendMessage("OnConfigurationComplete");
    }

    #endregion
}
