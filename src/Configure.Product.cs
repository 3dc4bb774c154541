/*
 * Turns one premium product entry of the decoded config into a read-only record, mapping its
 * category text onto CategoryType with Invalid as the catch-all.
 */
using System;
using System.Collections.Generic;


public class CashProductSpecification
{
    public enum CategoryType
    {
        ConsumableItem,
        ConsumableAction,

        Entitlement,
        Invalid
    }

    public readonly string               Id;
    public readonly int                  PremiumAwarded;
    public readonly CategoryType         Category;

    #region Constructors / Destructors / De-Constructors

    public CashProductSpecification(Dictionary<string, object> product)
    {
        Id              = (string)     product["name"];

        string category = (string)     product["category"];

        // Matching is exact and case-sensitive, so "Item" maps to Invalid.
        Category        = category.Equals("item")        ? CategoryType.ConsumableItem   :
                          category.Equals("action")      ? CategoryType.ConsumableAction :
                          category.Equals("entitlement") ? CategoryType.Entitlement      : CategoryType.Invalid;

        // The boxed value must be a long; it is unboxed as such, then narrowed to int.
        PremiumAwarded  = (int)        (long) product["premium"];
    }

    #endregion
}
