/*
 * Enumerations for shop product visual kinds and shop tab categories.
 */
using UnityEngine;

public enum VisualProductType {ITEM, CASH, ENTITLEMENT};
public enum ShopTab {HEALTH, GEAR, POWERUP, GOLD};
