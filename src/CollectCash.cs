/*
 * Collects the grind of an assigned generator template's level, so SetCurrencyCollectorTemplate
 * must run before LevelNumber or Collect. Collect reads the available amount and applies the
 * collect action with one shared timestamp, and tracks the balance from before collection.
 */
using System;
using UnityEngine;

public class CollectCash : MonoBehaviour
{
    CurrencyGeneratorTemplate m_CurrencyGeneratorTemplate;

    public int LevelNumber
    {
        get { return m_CurrencyGeneratorTemplate.LevelNumber; }
    }

    public void SetCurrencyCollectorTemplate(CurrencyGeneratorTemplate template)
    {
        m_CurrencyGeneratorTemplate = template;
    }

    public int Collect()
    {
        DateTime current_time = PelvivioMetrics.GetUtcTimeTruncated();
        int grind_available = UserModelActions.CollectGrind.CalculateGrindAvailable(current_time, LevelNumber);
        int grind_before = (int)(long)Player.UserData["grind"];
        PelvivioMetrics.TrackCollectGrind(LevelNumber, grind_before, grind_available);
        Player.ApplyUserUpdateAction(new UserModelActions.CollectGrind(LevelNumber, current_time));
        return grind_available;
    }
}
