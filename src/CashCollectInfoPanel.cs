/*
 * Each frame while active, shows the maximum grind for the level number stored by Show and the
 * time left until that grind is full, measured from the truncated current UTC time.
 */
using System;
using UnityEngine;
using Pelvivio;
using UnityEngine.UI;
using Pelvivio.Environment;
using Pelvivio.Extensions;


public class CashCollectInfoPanel : MonoBehaviour
{
    public PelvivioGUIText AmountText;
    public PelvivioGUIText TimerText;
    
    int _levelNumber;

    public void Show(int levelNumber)
    {
        _levelNumber = levelNumber;
        gameObject.SetActive(true);
    }

    void Update()
    {
        AmountText.text = UserModelActions.CollectGrind.GetMaximumGrind(_levelNumber).ToString();
        TimerText.text = UserModelActions.CollectGrind.GetTimeTillFullGrind(PelvivioMetrics.GetUtcTimeTruncated(), _levelNumber).ToPelvivioString();
    }
}
