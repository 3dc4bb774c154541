// Namespaces that scripts import but take nothing from (Pelvivio.Environment: CashCollectInfoPanel,
// InventoryControl; Pelvivio.XmlUtils: TutorialStateCondition; Pelvivio.Parsing: MapController;
// Pelvivio.MathInternal: InventoryControl; Pelvivio.CurrencySystem: MapMarker; Pelvivio.Brawling:
// SetupCharacterOnTileNode; SpriteMemoryPool: BrawlScene). No Pelvivio.Brawl: it would hide class Brawl from the graph nodes.
namespace Pelvivio.Environment {}
namespace Pelvivio.XmlUtils {}
namespace Pelvivio.Parsing {}
namespace Pelvivio.MathInternal {}
namespace Pelvivio.CurrencySystem {}
namespace Pelvivio.Brawling {}
namespace SpriteMemoryPool {}
