using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Pelvivio;
using Pelvivio.JSON;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using Xunit;

public class EconomyTests : GameTest
{
	// Boot, and the audio controller that every scene holds (screens play their sounds through it).
	new GameObject Boot()
	{
		GameObject root = base.Boot();
		GameObject audio = new GameObject("audio");
		audio.SetActive(false);
		audio.AddComponent<AudioController>().MainMixer = new AudioMixer("Master/General", "Master/Character", "Master/GUI", "Master/Music", "Master/Backgrounds");
		audio.SetActive(true);
		return root;
	}

	static T Get<T>(GameObject root, string path) where T : Component
	{
		return root.transform.Find(path).GetComponent<T>();
	}

	static long Balance(string currency)
	{
		return (long)Player.UserData[currency];
	}

	static long Count(string item)
	{
		return Player.InventoryAvailableItemCount(item);
	}

	/// <summary>The action names logged in actions.dat and in send.dat (they must agree).</summary>
	static List<string> Logged()
	{
		List<string> names = new List<string>();
		if (PelvivioFileHelpers.IsExisting("actions.dat", false))
		{
			foreach (Dictionary<string, object> action in PelvivioFileHelpers.LoadListFromDisk("actions.dat", true, false))
			{
				names.Add((string)action["action"]);
			}
			Assert.Equal(PelvivioFileHelpers.LoadListFromDisk("actions.dat", true, false).Count, PelvivioFileHelpers.LoadListFromDisk("send.dat", true, false).Count);
		}
		return names;
	}

	// A shop tile as the prefabs hold it: the item button, its texts and masks, and the price plates of its layout.
	static GameObject ShopItemPrefab(bool gold)
	{
		GameObject item = new GameObject(gold ? "shop_gold_item" : "shop_item");
		item.AddComponent<RectTransform>();
		item.SetActive(false);
		Go("button_item", item, typeof(Button));
		Go("button_item/sprite_item", item, typeof(Image));
		Go("button_item/text_item", item, typeof(PelvivioGUIText));
		Go("button_item/text_info", item, typeof(PelvivioGUIText));
		Go("button_item/locked_mask", item).SetActive(false);
		foreach (string plate in gold ? new[] { "plate_price" } : new[] { "plate_price_grind", "plate_price_premium" })
		{
			Go(plate + "/text_price", item, typeof(PelvivioGUIText));
			Go(plate + "/sprite_money", item, typeof(Image));
			Go(plate + "/locked_mask", item).SetActive(false);
		}
		if (gold)
		{
			Go("star_most_popular", item).SetActive(false);
			Go("star_best_value", item).SetActive(false);
		}
		item.AddComponent<ShopItem>();
		return item;
	}

	// The shop screen as the scene holds it, activated after its inspector fields are set.
	static ShopScreen Shop(bool gold)
	{
		GameObject go = new GameObject(gold ? "gold_shop" : "shop");
		go.SetActive(false);
		ShopScreen shop = go.AddComponent<ShopScreen>();
		shop.m_InGoldShop = gold;
		shop.m_ScrollPanel = Go("scroll", go, typeof(ScrollRect));
		shop.m_ItemGrid = Go("scroll/grid", go, typeof(RectTransform), typeof(HorizontalLayoutGroup));
		shop.m_ShopItemPrefab = ShopItemPrefab(false);
		shop.m_ShopGoldItemPrefab = ShopItemPrefab(true);
		shop.m_ConfirmPanel = Go("confirm", go);
		Go("confirm/sprite_item", go, typeof(Image));
		Go("confirm/button_confirm_grind/amount_text", go, typeof(PelvivioGUIText));
		Go("confirm/button_confirm_premium/amount_text", go, typeof(PelvivioGUIText));
		shop.m_OutOfMoneyPanel = Go("out_of_money", go);
		shop.m_ItemLockedPanel = Go("item_locked", go);
		shop.m_TabHealth = Go("tab_health/selected", go).transform.parent.gameObject;
		shop.m_TabGear = Go("tab_gear/selected", go).transform.parent.gameObject;
		shop.m_TabPowerup = Go("tab_powerup/selected", go).transform.parent.gameObject;
		go.SetActive(true);
		FrameLoop.Step();
		return shop;
	}

	static List<ShopItem> Tiles(ShopScreen shop)
	{
		List<ShopItem> tiles = new List<ShopItem>();
		foreach (Transform tile in shop.m_ItemGrid.transform)
		{
			tiles.Add(tile.GetComponent<ShopItem>());
		}
		return tiles;
	}

	static void Click(ShopItem tile)
	{
		tile.transform.Find("button_item").GetComponent<Button>().onClick.Invoke();
	}

	[Fact]
	public void ShopBuysWithGrindOrPremiumAndRefusesWhenShort()
	{
		Boot();
		ShopScreen shop = Shop(false);
		ShopItem health = Tiles(shop)[0];
		Assert.Equal("health_small", health.GetVisualProduct().Id);

		Click(health);
		Assert.True(shop.m_ConfirmPanel.activeSelf);
		shop.OnBuyGrindClicked();
		Assert.Equal(60L, Balance("grind"));
		Assert.Equal(4L, Count("health_small"));
		shop.OnBuyPremiumClicked();
		Assert.Equal(8L, Balance("premium"));
		Assert.Equal(5L, Count("health_small"));
		Assert.Equal(new[] { "buyProduct", "buyProduct" }, Logged());

		shop.OnBuyGrindClicked();
		// 20 grind left: the grind price turns red, and a further grind purchase is refused.
		Assert.Equal(Color.red, Get<PelvivioGUIText>(health.gameObject, "plate_price_grind/text_price").color);
		shop.OnBuyGrindClicked();
		Assert.Equal(20L, Balance("grind"));
		Assert.Equal(6L, Count("health_small"));
		Assert.Equal(3, Logged().Count);
	}

	[Fact]
	public void PremiumBombAndReviveBuyTheirProductsOrSendThePlayerForGold()
	{
		Boot();
		List<string> sent = new List<string>();
		Messaging.MessageHandler bomb = delegate { sent.Add("powerbomb"); }, revive = delegate { sent.Add("TriggerRevive"); };
		Messaging.RegisterMessage("powerbomb", bomb);
		Messaging.RegisterMessage("TriggerRevive", revive);
		ShopScreen gold = Shop(true);
		gold.gameObject.SetActive(false);

		GameObject bomb_panel = new GameObject("panel_premium_bomb");
		bomb_panel.SetActive(false);
		Go("premium_price/text_premium_price", bomb_panel, typeof(PelvivioGUIText));
		bomb_panel.AddComponent<PremiumBombPanel>().m_OutOfGoldPanel = Go("out_of_gold", bomb_panel);
		GameObject continue_screen = new GameObject("continue_screen");
		continue_screen.SetActive(false);
		Go("sprite_premium_currency/text_amount", continue_screen, typeof(PelvivioGUIText));
		continue_screen.AddComponent<ContinueScreen>().m_GoldShopPanel = gold.gameObject;

		bomb_panel.SetActive(true);
		bomb_panel.GetComponent<PremiumBombPanel>().OnBuyPremiumBomb();
		continue_screen.SetActive(true);
		continue_screen.GetComponent<ContinueScreen>().OnBuyRevive();
		Assert.Equal(2L, Balance("premium"));
		Assert.Equal(new[] { "powerbomb", "TriggerRevive" }, sent);
		Assert.False(bomb_panel.activeSelf || continue_screen.activeSelf);

		// 2 gold is short of either: the bomb panel shows its out-of-gold notice, the revive opens the gold shop
		// that comes back to it.
		bomb_panel.SetActive(true);
		Assert.Equal(Color.red, Get<PelvivioGUIText>(bomb_panel, "premium_price/text_premium_price").color);
		bomb_panel.GetComponent<PremiumBombPanel>().OnBuyPremiumBomb();
		Assert.True(bomb_panel.transform.Find("out_of_gold").gameObject.activeSelf);
		continue_screen.SetActive(true);
		continue_screen.GetComponent<ContinueScreen>().OnBuyRevive();
		Assert.True(gold.gameObject.activeSelf);
		gold.OnButtonClose();
		Assert.True(continue_screen.activeSelf);
		Assert.Equal(2L, Balance("premium"));
		Assert.Equal(new[] { "buyProduct", "buyProduct" }, Logged());
	}

	[Fact]
	public void ShopsListTheirProductsLockedOrAffordable()
	{
		Boot();
		ShopScreen shop = Shop(false);
		List<ShopItem> tiles = Tiles(shop);
		// Grind shop: the products with a premium twin, those owned first, each group by price.
		Assert.Equal(new[] { "health_small", "health_large", "brass_knuckles", "riot_shield" }, tiles.ConvertAll(tile => tile.GetVisualProduct().Id));
		// The grid scrolls sideways: it is as wide as its four tiles of 100.
		Assert.Equal(400f, ((RectTransform)shop.m_ItemGrid.transform).sizeDelta.x);
		Assert.Equal("40", Get<PelvivioGUIText>(tiles[0].gameObject, "plate_price_grind/text_price").text);
		Assert.Equal("2", Get<PelvivioGUIText>(tiles[0].gameObject, "plate_price_premium/text_price").text);
		Assert.False(tiles[1].Available);
		Assert.True(tiles[1].transform.Find("button_item/locked_mask").gameObject.activeSelf);
		Click(tiles[1]);
		Assert.True(shop.m_ItemLockedPanel.activeSelf);

		// With 1 gold and 100 grind the item is still affordable; with 20 grind left, a click sends the player to
		// the gold shop.
		shop.m_GoldShopPanel = new GameObject("gold_shop_panel");
		shop.m_GoldShopPanel.SetActive(false);
		Player.ApplyUserUpdateAction(new UserModelActions.SetPremiumBalance(1));
		Assert.Equal(Color.red, Get<PelvivioGUIText>(tiles[0].gameObject, "plate_price_premium/text_price").color);
		Assert.True(tiles[0].Available);
		Player.BuyProduct(Configure.Products["health_small"]);
		Player.BuyProduct(Configure.Products["health_small"]);
		Assert.False(tiles[0].Available);
		Click(tiles[0]);
		Assert.True(shop.m_GoldShopPanel.activeSelf);
		Assert.False(shop.gameObject.activeSelf);

		// Gold shop: the currency packs and the entitlement, by the gold they give, priced by the store.
		List<ShopItem> gold = Tiles(Shop(true));
		Assert.Equal(new[] { "vip_pass", "premium_currency_pack_small", "premium_currency_pack_medium", "premium_currency_pack_xl", "premium_currency_pack_gigantic" },
			gold.ConvertAll(tile => tile.GetVisualProduct().Id));
		Assert.Equal("$0.00", Get<PelvivioGUIText>(gold[3].gameObject, "plate_price/text_price").text);
		Assert.True(gold[3].transform.Find("star_most_popular").gameObject.activeSelf);
		Assert.True(gold[4].transform.Find("star_best_value").gameObject.activeSelf);
		Assert.True(gold.TrueForAll(tile => tile.Available));
	}

	[Fact]
	public void GoldIsGrantedOnlyWhenTheStoreCompletesThePurchase()
	{
		Boot();
		ShopScreen shop = Shop(true);
		ShopItem xl = Tiles(shop)[3], vip = Tiles(shop)[0];

		// The store stand-in answers unpaid: nothing is granted.
		Click(xl);
		Assert.Equal(10L, Balance("premium"));
		Assert.Empty(Logged());

		Unibiller.CompletePurchaseForTest("com.bravaza.game.google.premium_currency_pack_xl", "receipt-xl");
		Assert.Equal(160L, Balance("premium"));
		Assert.True(RunUntilServed(() => Server.Receipts.Count == 1));
		Assert.Equal("receipt-xl", Server.Receipts[0].ReceiptText);
		Assert.Equal("premium_currency_pack_xl", Server.Receipts[0].ProductId);
		Assert.Equal("GOOGLE", Server.Receipts[0].PaymentNetwork);

		Click(vip);
		Unibiller.CompletePurchaseForTest("com.bravaza.game.google.vip_pass", "receipt-vip");
		Assert.Equal(1L, Count("vip_pass"));
		Assert.False(vip.Available);
		Assert.True(vip.transform.Find("plate_price/locked_mask").gameObject.activeSelf);
		Assert.Equal(new[] { "setPremiumBalance", "setEntitlement" }, Logged());

		// An owned entitlement answers at once without the store; anything else fails in the store.
		List<string> answers = new List<string>();
		foreach (string id in new[] { "vip_pass", "premium_currency_pack_small" })
		{
			PelvivioUnibill.RequestPurchase(Configure.CashPurchaseProducts[id], done => answers.Add("ok " + done), failed => answers.Add("failed " + failed), null);
		}
		Assert.Equal(new[] { "ok vip_pass", "failed premium_currency_pack_small" }, answers);
		Assert.Equal(160L, Balance("premium"));
	}

	// A map marker with its info bubble (envelope panels, the collector) as the spawner builds it.
	static MapMarker Marker(int level, CashCollectInfoPanel info_panel)
	{
		GameObject marker = new GameObject("marker");
		GameObject bubble = Go("panel_social", marker, typeof(CollectCash));
		bubble.SetActive(false);
		MapMarkerInfoBubble info = bubble.AddComponent<MapMarkerInfoBubble>();
		info.FriendPanel = Go("FriendPanel", bubble);
		info.PizzaPanel = Go("PizzaPanel", bubble);
		info.UnlockablePanel = Go("UnlockablePanel", bubble);
		info.EnvelopePanel = Go("EnvelopePanel", bubble);
		info.EnvelopeOpenedPanel = Go("EnvelopePanel/EnvelopeOpened", bubble);
		info.EnvelopeClosedPanel = Go("EnvelopePanel/EnvelopeClosed", bubble);
		Go("EnvelopePanel/EnvelopeClosed/timer/plate/timer_text", bubble, typeof(PelvivioGUIText));
		bubble.SetActive(true);
		MapMarker map_marker = marker.AddComponent<MapMarker>();
		map_marker.id = level;
		map_marker.InfoBubble = info;
		map_marker.CashCollectInfoPanel = info_panel;
		map_marker.UpdateMoneyCollector();
		return map_marker;
	}

	static bool EnvelopeOpen(MapMarker marker)
	{
		Assert.True(marker.InfoBubble.EnvelopePanel.activeSelf);
		return marker.InfoBubble.EnvelopeOpenedPanel.activeSelf;
	}

	// Hours left on a countdown text (hh:mm:ss).
	static double Hours(string countdown)
	{
		return TimeSpan.Parse(countdown).TotalHours;
	}

	[Fact]
	public void GeneratorsFillInUtcTimeAndCollectUpToTheirMaximum()
	{
		// The timers are written in UTC; this machine's clock is nine hours ahead of it.
		string zone = Environment.GetEnvironmentVariable("TZ");
		Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
		TimeZoneInfo.ClearCachedData();
		try
		{
			Boot();
			// Level 0 (40 an hour, up to 200) was first won 2 hours ago, level 2 (60 an hour, up to 300) 6 hours ago.
			DateTime now = PelvivioMetrics.GetUtcTimeTruncated();
			Player.ApplyUserUpdateAction(new UserModelActions.SetScore(0, 3, now.AddHours(-2)));
			Player.ApplyUserUpdateAction(new UserModelActions.SetScore(2, 3, now.AddHours(-6)));
			Assert.Equal(220L, Balance("grind"));

			GameObject panel = new GameObject("cash_collect_info");
			panel.SetActive(false);
			CashCollectInfoPanel info = panel.AddComponent<CashCollectInfoPanel>();
			info.AmountText = Go("amount", panel, typeof(PelvivioGUIText)).GetComponent<PelvivioGUIText>();
			info.TimerText = Go("timer", panel, typeof(PelvivioGUIText)).GetComponent<PelvivioGUIText>();
			MapMarker partial = Marker(0, info), full = Marker(2, info);

			// 80 of 200: the envelope stays closed, 3 hours to go, on the marker and in the info panel.
			Assert.False(EnvelopeOpen(partial));
			Assert.InRange(Hours(Get<PelvivioGUIText>(partial.InfoBubble.gameObject, "EnvelopePanel/EnvelopeClosed/timer/plate/timer_text").text), 2.99, 3.0);
			partial.InfoBubble.OnClosedEnvelopClick();
			FrameLoop.Step();
			Assert.Equal("200", info.AmountText.text);
			Assert.InRange(Hours(info.TimerText.text), 2.99, 3.0);

			// Level 2 is full: its envelope opens, the prompt controller sees a full generator, and opening it
			// collects the maximum and restarts the timer.
			Assert.True(EnvelopeOpen(full));
			MessagePromptController prompts = new GameObject("prompts").AddComponent<MessagePromptController>();
			Assert.True(prompts.CashCollectorAvailable());
			full.InfoBubble.OnOpenEnvelopeClick();
			Assert.Equal(520L, Balance("grind"));
			Assert.False(prompts.CashCollectorAvailable());
			full.UpdateMoneyCollector();
			Assert.False(EnvelopeOpen(full));
			Assert.InRange(Hours(Get<PelvivioGUIText>(full.InfoBubble.gameObject, "EnvelopePanel/EnvelopeClosed/timer/plate/timer_text").text), 4.99, 5.0);

			// The timer restarted: a second collection straight away finds nothing.
			Assert.Equal(0, full.InfoBubble.GetComponent<CollectCash>().Collect());
			Assert.Equal(520L, Balance("grind"));
			Assert.Equal(new[] { "setScore", "setScore", "collectGrind", "collectGrind" }, Logged());
		}
		finally
		{
			Environment.SetEnvironmentVariable("TZ", zone);
			TimeZoneInfo.ClearCachedData();
		}
	}

	// Drags from the screen point `from` and lets go at `to`, a frame each.
	static void Drag(Vector3 from, Vector3 to)
	{
		Input.SetMouse(from, true);
		FrameLoop.Step();
		Input.SetMouse(to, false);
		FrameLoop.Step();
	}

	[Fact]
	public void ItemsDroppedOnCrewHealAndEquipThemOrGoBack()
	{
		Boot();
		Player.SetScore(1, 3);
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 5));

		// The prefabs the bar loads: a slot, the dragged sprite and the item cards.
		GameObject slot = new GameObject("inventory_item");
		slot.AddComponent<RectTransform>();
		Go("sprite_item", slot, typeof(Image));
		Go("plate_dotted_outline", slot);
		Go("plate_full_outline", slot);
		Go("sprite_amount_plate/label_amount", slot, typeof(Text)).GetComponent<Text>().text = "0";
		slot.AddComponent<Slot>();
		Resources.SetPrefab("inventory_item", slot);
		Resources.SetPrefab("SpriteItem", Go("SpriteItem", null, typeof(Image)));
		Resources.SetPrefab("brawl_prefabs/cards/health_small", new GameObject("card_health_small"));
		Resources.SetPrefab("brawl_prefabs/cards/brass_knuckles", new GameObject("card_brass_knuckles"));

		// The brawl: its camera looking down on knuckles, and the inventory bar along the bottom of the screen.
		GameObject camera = Go("brawl_camera", null, typeof(Camera));
		camera.transform.position = new Vector3(0, 10, 0);
		camera.transform.rotation = Quaternion.Euler(90, 0, 0);
		camera.AddComponent<PelvivioCamera>();
		GameObject knuckles = Go("knuckles", null, typeof(BoxCollider));
		knuckles.layer = 9;
		Unit unit = knuckles.AddComponent<Unit>();
		unit.SetUnitType(Player.GetCrewMember("knuckles"));
		GameObject bar = new GameObject("inventory");
		bar.SetActive(false);
		InventoryControl inventory = bar.AddComponent<InventoryControl>();
		inventory.m_ScrollView = Go("scroll", bar, typeof(RectTransform), typeof(ScrollRect));
		inventory.m_ScrollView.transform.position = new Vector3(640, 60, 0);
		((RectTransform)inventory.m_ScrollView.transform).sizeDelta = new Vector2(1280, 120);
		inventory.m_InventoryGrid = Go("scroll/grid", bar, typeof(RectTransform), typeof(HorizontalLayoutGroup));
		bar.SetActive(true);
		FrameLoop.Step();
		// The bar scrolls sideways: its grid is as wide as its two slots of 100 side by side.
		Assert.Equal(200f, ((RectTransform)inventory.m_InventoryGrid.transform).sizeDelta.x);
		Dictionary<string, Vector3> slots = new Dictionary<string, Vector3>();
		foreach (Transform item in inventory.m_InventoryGrid.transform)
		{
			item.position = new Vector3(100 + slots.Count * 120, 60, 0);
			slots[((InventoryControl.InventoryItemSlot)item.GetComponent<Slot>().Content).ItemTemplate.Id] = item.position;
		}
		Vector3 on_knuckles = camera.GetComponent<Camera>().WorldToScreenPoint(knuckles.transform.position);

		// A health item heals up to the template's 30; gear goes on with its buff.
		Drag(slots["health_small"], on_knuckles);
		Assert.Equal(2L, Count("health_small"));
		Assert.Equal(30, Player.GetCrewMember("knuckles").Health.HealthExact);
		Drag(slots["brass_knuckles"], on_knuckles);
		Assert.Equal(4L, Count("brass_knuckles"));
		Assert.True(Player.GetCrewMember("knuckles").HasGear("brass_knuckles"));
		Assert.Equal(10f, Player.GetCrewMember("knuckles").AttackDamage);
		Assert.Equal(new[] { "setScore", "takeDamage", "useItem", "useItem" }, Logged());

		// Knuckles is at full health now: the item is refused and tweens back to its slot, then the drag ends.
		Drag(slots["health_small"], on_knuckles);
		Assert.True(InventoryControl.IsDragActive);
		Assert.True(FrameLoop.RunUntil(() => !InventoryControl.IsDragActive, 60));
		Assert.Null(bar.transform.Find("SpriteItem(Clone)"));
		Assert.Equal(2L, Count("health_small"));
		Assert.Equal(4, Logged().Count);

		// A tap on knuckles, hurt again, while a refused item goes back does not use it.
		Drag(slots["health_small"], on_knuckles);
		Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage("knuckles", 5));
		Drag(on_knuckles, on_knuckles);
		Assert.True(FrameLoop.RunUntil(() => !InventoryControl.IsDragActive, 60));
		Assert.Equal(2L, Count("health_small"));

		// Hidden, the bar's slots are no longer under the pointer.
		bar.SetActive(false);
		Input.SetMouse(slots["brass_knuckles"], false);
		Assert.Null(Slot.CurrentlyOverSlot);
	}

	[Fact]
	public void CrewHealsOverTimeAndSavesTheDamageItTakes()
	{
		Boot();
		DateTime now = PelvivioMetrics.GetUtcTimeTruncated();
		Player.ApplyUserUpdateAction(new UserModelActions.UpdateHealth(now.AddMinutes(-10)));

		// A blast of 12 on knuckles and a thug: the crew member's damage is saved, the enemy's stays on its unit.
		Unit knuckles = new GameObject("knuckles").AddComponent<Unit>();
		knuckles.SetUnitType(Player.GetCrewMember("knuckles"));
		Unit thug = new GameObject("thug").AddComponent<Unit>();
		thug.playerSide = (int)Brawl.PlayerId.ENEMY;
		thug.SetUnitType(new CrewMemberInstance(Configure.EnemyTemplates["thug"], now));
		RuleSystem.Action blast = new RuleSystem.Action { physicalAction = 12 };
		blast.units.AddRange(new[] { knuckles, thug });
		new GameObject("barrel").AddComponent<Unit>().OnHit(blast);
		Assert.Equal(18, Player.GetCrewMember("knuckles").Health.HealthExact);
		Assert.Equal(8, thug._unitType.Health.HealthExact);

		// One point a minute (health_regen_amount 1 per 60 s): ten minutes give 10; no one goes past the template.
		Player.UpdateHealth();
		Assert.Equal(28, Player.GetCrewMember("knuckles").Health.HealthExact);
		Assert.Equal(24, Player.GetCrewMember("bottles").Health.HealthExact);
		Player.ApplyUserUpdateAction(new UserModelActions.UpdateHealth(now.AddDays(1)));
		Assert.Equal(30, Player.GetCrewMember("knuckles").Health.HealthExact);
		Assert.Equal(new[] { "updateHealth", "takeDamage", "updateHealth", "updateHealth" }, Logged());
	}

	[Fact]
	public void LevelResultsRecordStarsAndRewardsAndUnlockOnce()
	{
		Boot();
		Player.SetScore(0, 2);
		Assert.Equal(150L, Balance("grind"));
		Assert.Equal(3L, Count("health_small"));
		string timer = (string)((Dictionary<string, object>)Player.UserData["timer"])["0"];
		Assert.Equal(1, Player.MaxLevelReached.LevelNumber);

		Player.SetScore(1, 3);
		Assert.True(Player.IsCrewMember("blades"));
		Assert.Equal(26, Player.GetCrewMember("blades").Health.HealthExact);
		Assert.Equal(5L, Count("brass_knuckles"));
		Assert.False(((Dictionary<string, object>)Player.UserData["timer"]).ContainsKey("1"));
		Assert.Equal(2, Player.MaxLevelReached.LevelNumber);

		// A replay overwrites the stars and pays again, but unlocks nothing more.
		Player.ApplyUserUpdateAction(new UserModelActions.UseItem("health_small", 3));
		Player.SetScore(0, 1);
		Assert.Equal(1, Player.GetStarsAwardedForLevel(0));
		Assert.Equal(4, Player.StarCount);
		Assert.Equal(260L, Balance("grind"));
		Assert.Equal(0L, Count("health_small"));
		Assert.Equal(timer, ((Dictionary<string, object>)Player.UserData["timer"])["0"]);

		// The last level stays the furthest reached.
		Player.SetScore(4, 3);
		Assert.Equal(4, Player.MaxLevelReached.LevelNumber);
	}

	// The gate screen of the map with its panels, and the spawner that opens it.
	static MapMarkerSpawner GateScreen()
	{
		MapMarkerSpawner spawner = new GameObject("spawner").AddComponent<MapMarkerSpawner>();
		spawner.m_panel_gate_screen = new GameObject("panel_gate_screen");
		foreach (string panel in new[] { "not_enough_levels", "enough_stars", "not_enough_stars" })
		{
			Go(panel + "/text_stars_amount", spawner.m_panel_gate_screen, typeof(PelvivioGUIText));
		}
		foreach (string panel in new[] { "enough_friends", "buy_confirm", "ask_friends", "shared_panel", "backdrop_black" })
		{
			Go(panel, spawner.m_panel_gate_screen);
		}
		spawner.m_panel_gate_screen.SetActive(false);
		return spawner;
	}

	// Which panel the roadblock of level 3 (gate 1, 6 stars) shows, with its star count if it has one.
	static string Roadblock(MapMarkerSpawner spawner)
	{
		spawner.OnMarkerRoadblockClicked(Configure.Levels[3], null);
		foreach (Transform panel in spawner.m_panel_gate_screen.transform)
		{
			if (panel.gameObject.activeSelf && panel.name != "shared_panel" && panel.name != "backdrop_black")
			{
				Transform stars = panel.Find("text_stars_amount");
				return panel.name + (stars == null ? "" : " " + stars.GetComponent<PelvivioGUIText>().text);
			}
		}
		return null;
	}

	static BribePoliceScreen BribeScreen(MapMarkerSpawner spawner, GameObject gold_shop)
	{
		GameObject go = Go("bribe", spawner.m_panel_gate_screen);
		go.SetActive(false);
		BribePoliceScreen bribe = go.AddComponent<BribePoliceScreen>();
		bribe.m_GUIBribeAmount = Go("amount", go, typeof(PelvivioGUIText)).GetComponent<PelvivioGUIText>();
		bribe.m_ShopScreen = gold_shop;
		bribe.m_UnlockAnimator = Go("gate_animator", null, typeof(Animator));
		go.SetActive(true);
		return bribe;
	}

	[Fact]
	public void GateOpensWithStarsOnceTheLevelIsReached()
	{
		Boot();
		MapMarkerSpawner spawner = GateScreen();
		Player.SetScore(0, 1);
		Player.SetScore(1, 1);
		Assert.Equal("not_enough_levels 2/6", Roadblock(spawner));
		Player.SetScore(2, 1);
		Assert.Equal("not_enough_stars 3/6", Roadblock(spawner));

		// Short of the key's 10 gold: the bribe opens the gold shop instead.
		ShopScreen gold = Shop(true);
		gold.gameObject.SetActive(false);
		Player.BuyProduct(Configure.Products["premium_bomb"]);
		BribeScreen(spawner, gold.gameObject).Bribe();
		Assert.True(gold.gameObject.activeSelf);
		Assert.Equal(5L, Balance("premium"));
		Assert.Empty(Player.GetKeysForGate(Configure.LevelNumberToGateInfo[3]));

		Player.SetScore(0, 3);
		Player.SetScore(1, 3);
		Assert.Equal("enough_stars 7/6", Roadblock(spawner));
		new GameObject("bribe_with_stars").AddComponent<BribePoliceWithStarsScreen>().Bribe();
		Assert.Equal(new[] { "STAR", "STAR", "STAR" }, Player.GetKeysForGate(Configure.LevelNumberToGateInfo[3]));
	}

	[Fact]
	public void GateOpensWithFriendsKeysToppedUpWithABoughtOne()
	{
		// Bob (101), a friend of the player (100) in the shipped social graph, plays too.
		Directory.CreateDirectory(Path.Combine(DataPath, "server"));
		File.WriteAllText(Path.Combine(DataPath, "server", Backend.Server.UsersFileName), @"{""users"": {""8"": {}}, ""identities"": {""FACEBOOK:101"": ""8""}}");
		Boot();
		Assert.True(FrameLoop.RunUntil(() => FB.IsInitialized, 3000));
		PelvivioFacebook.LoginToFacebook();
		Assert.True(RunUntilServed(() => PelvivioFacebook.Friends != null));
		MapMarkerSpawner spawner = GateScreen();
		for (int level = 0; level <= 2; level++)
		{
			Player.SetScore(level, 1);
		}
		GateInfo gate = Configure.LevelNumberToGateInfo[3];
		// Keys from Bob, a friend, and from someone who is not one (the same key twice counts once).
		foreach (string key in new[] { "101", "999", "101" })
		{
			Player.ApplyUserUpdateAction(new UserModelActions.ProvideGateKey(gate.GateNumber, key));
		}
		Player.CurrentLevel = Configure.Levels[3];

		GameObject friends = new GameObject("bribe_with_friends");
		friends.SetActive(false);
		BribePoliceWithFriendsScreen friends_screen = friends.AddComponent<BribePoliceWithFriendsScreen>();
		RawImage[] pictures = new RawImage[3];
		for (int slot = 0; slot < 3; slot++)
		{
			Go("slot" + slot + "/sprite_default", friends);
			pictures[slot] = Go("slot" + slot + "/sprite_friend", friends, typeof(RawImage)).GetComponent<RawImage>();
		}
		friends_screen.m_FriendImage1 = pictures[0];
		friends_screen.m_FriendImage2 = pictures[1];
		friends_screen.m_FriendImage3 = pictures[2];
		friends.SetActive(true);
		Assert.Equal(new[] { true, false, false }, Array.ConvertAll(pictures, picture => picture.gameObject.activeSelf));
		Assert.False(friends.transform.Find("slot0/sprite_default").gameObject.activeSelf);
		Assert.True(friends.transform.Find("slot1/sprite_default").gameObject.activeSelf);

		// The bought key fills the last slot: the gate opens.
		Assert.Equal("not_enough_stars 3/6", Roadblock(spawner));
		BribePoliceScreen bribe = BribeScreen(spawner, null);
		bribe.Bribe();
		Assert.Equal(0L, Balance("premium"));
		Assert.Equal(new[] { "101", "999", "PAID" }, Player.GetKeysForGate(gate));
		Assert.True(bribe.m_UnlockAnimator.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("gate_unlock"));
		Assert.False(bribe.gameObject.activeSelf || spawner.m_panel_gate_screen.transform.Find("backdrop_black").gameObject.activeSelf);
		Assert.Equal(new[] { "setScore", "setScore", "setScore", "provideGateKey", "provideGateKey", "provideGateKey", "buyProduct", "provideGateKey" }, Logged());

		// With three keys the roadblock offers the unlock, which plays the gate's animation.
		Assert.Equal("enough_friends", Roadblock(spawner));
		GameObject unlock = spawner.m_panel_gate_screen.transform.Find("enough_friends").gameObject;
		unlock.AddComponent<UnlockWithFriendsScreen>().m_UnlockAnimator = Go("gate_animator", null, typeof(Animator));
		unlock.GetComponent<UnlockWithFriendsScreen>().Unlock();
		Assert.False(unlock.activeSelf);
		Assert.True(unlock.GetComponent<UnlockWithFriendsScreen>().m_UnlockAnimator.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("gate_unlock"));
	}

	[Fact]
	public void EveryEconomyActionReplaysFromTheSaveFilesToTheSameModel()
	{
		Boot();
		DateTime now = PelvivioMetrics.GetUtcTimeTruncated();
		foreach (UserModelAction action in new UserModelAction[] {
			new UserModelActions.SetScore(0, 3, now.AddHours(-3)), new UserModelActions.BuyProduct("health_small_premium_alt"),
			new UserModelActions.CollectGrind(0, now), new UserModelActions.TakeDamage("knuckles", 7),
			new UserModelActions.UseItem("health_small", 1, "knuckles"), new UserModelActions.UseItem("health_small"),
			new UserModelActions.UpdateHealth(now), new UserModelActions.ProvideGateKey(1, "101"),
			new UserModelActions.ProvideGateKey(1, UserModelActions.ProvideGateKey.PAID), new UserModelActions.SetEntitlement("vip_pass") })
		{
			Player.ApplyUserUpdateAction(action);
		}
		string model = Json.Serialize(Player.UserData);
		Assert.Contains("\"grind\":270", model);

		// The next start without a connection: user.dat, then actions.dat on top.
		Player.initUserNoConnection(null);
		Assert.Equal(model, Json.Serialize(Player.UserData));
	}
}
