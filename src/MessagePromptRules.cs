/*
 * Plain data component holding one prompt's id and trigger conditions, read by
 * MessagePromptController.
 */
using UnityEngine;

public class MessagePromptRules: MonoBehaviour
{
	public string id;
	public int intervalToActivate;
	public bool onlyIfCashCollectorAvailable;
	public bool onlyInMap;
	public bool onlyInBrawl;
	public int onlyWhenAtLeastXCrewAreHurt;
}
