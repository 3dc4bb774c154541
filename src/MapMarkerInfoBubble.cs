/*
 * Controls the bubble above one map marker: its friend, pizza, envelope and unlockable panels
 * start hidden, and the parent MapMarker shows or hides the envelope each frame. Clicking the
 * closed envelope opens the cash info panel for the parent marker's id; clicking the opened one
 * collects through the CollectCash component on this object and plays a money effect.
 * PlayingMoneyCollectEffect reports that effect as running during its clip and a cooldown, which
 * holds the envelope back in MapMarker.
 */
using Pelvivio;
using System;
using UnityEngine;
using UnityEngine.UI;


public class MapMarkerInfoBubble : MonoBehaviour {

	public int CollectEffectCooldownSeconds = 10;

	CashCollectInfoPanel _cashCollectInfoPanel;

	public void SetCashCollectInfoPanel(CashCollectInfoPanel infoPanel) {
		_cashCollectInfoPanel = infoPanel;
	}


    public GameObject FriendPanel;

    public GameObject PizzaPanel;

    public GameObject EnvelopePanel;

    public GameObject EnvelopeOpenedPanel;

    public GameObject EnvelopeClosedPanel;

    public GameObject UnlockablePanel;

	public GameObject MoneyCollectEffect;

	public string MoneyCollectEffectName;

	void Awake() {
		FriendPanel.SetActive(false);
		PizzaPanel.SetActive(false);
		EnvelopePanel.SetActive(false);
		UnlockablePanel.SetActive(false);
		// Stored before any offset so the opened envelope can return to the authored position.
		EnvelopeLocalPos = EnvelopePanel.transform.localPosition;
	}

	public void ShowFriendPanel() {
		FriendPanel.SetActive(true);
	}

	public void HideFriendPanel() {
		FriendPanel.SetActive(false);
	}

	Vector3 EnvelopeLocalPos;

	public void ShowEnvelopePanel(bool envelopeOpened) {
		EnvelopePanel.SetActive(true);

		EnvelopeOpenedPanel.SetActive(envelopeOpened);
		EnvelopeClosedPanel.SetActive(!envelopeOpened);


		// The closed envelope is drawn at 0.6 scale and 90 units below the stored position.
		if (!envelopeOpened) {
			EnvelopePanel.transform.localScale = new Vector3(0.6f,0.6f,0.6f);
			EnvelopePanel.transform.localPosition = new Vector3(EnvelopeLocalPos.x, EnvelopeLocalPos.y - 90, EnvelopeLocalPos.z);
		} else {
			EnvelopePanel.transform.localScale = new Vector3(1,1,1);
			EnvelopePanel.transform.localPosition = EnvelopeLocalPos;
		}
	}

	public void HideEnvelopePanel() {
		EnvelopePanel.SetActive(false);
	}

	public bool IsShowingClosedEnvelope() {
		// Uses activeSelf, so the result ignores whether a parent object is active.
		return EnvelopePanel.activeSelf && EnvelopeClosedPanel.activeSelf;
	}	

    public RawImage FriendImage {
        get {
            return FriendPanel.transform.FindChild("sprite_friend").GetComponent<RawImage>();
        }
    }

    public Button FriendButton {
        get {
            return FriendPanel.GetComponent<Button>();
        }
    }

    public Button RequestPizzaButton{
        get {
            return PizzaPanel.transform.FindChild("plate_send/button_ask_pizza").GetComponent<Button>();
        }
    }

    public Button SendPizzaButton {
        get {
            return PizzaPanel.transform.FindChild("plate_ask/button_send_pizza").GetComponent<Button>();
        }
    }

	/// <summary>
	/// Does nothing until a panel has been passed in through MapMarker.
	/// </summary>
	public void OnClosedEnvelopClick() {
		if (_cashCollectInfoPanel != null) {
			_cashCollectInfoPanel.Show(base.gameObject.transform.parent.GetComponent<MapMarker>().id);
			AudioController.PlaySound("1percent_map_menu_select");
		}
	}

	public void OnOpenEnvelopeClick() {
		ShowEnvelopePanel(false);

		CollectCash collectCash = base.gameObject.GetComponent<CollectCash>();
		if (collectCash != null) {
			var amount = collectCash.Collect();
			if (MoneyCollectEffect != null) {
				MoneyCollectEffect.transform.FindChild("collect_amount_text").GetComponent<PelvivioGUIText>().text = amount.ToString();
				var animator = MoneyCollectEffect.GetComponent<Animator>();
				if (animator != null) {
					animator.Play(MoneyCollectEffectName);
					_moneyCollectEffectStartTime = DateTime.Now;

					HideEnvelopePanel();
					// Holds because the start time was just set, so the cooldown check alone makes
					// the property true.
					Pelvivio.Debug.Assert(PlayingMoneyCollectEffect);
				}
			}
		}


		var mapMarker = base.gameObject.transform.parent.GetComponent<MapMarker>();
		// Waking the parent lets its Update run again, and ShouldBeEnabled keeps it running until
		// the effect and cooldown end.
		mapMarker.enabled = true;
	}

	DateTime _moneyCollectEffectStartTime = new DateTime(2000, 1, 1);

	/// <summary>
	/// False when there is no effect object; otherwise true during the clip or for
	/// CollectEffectCooldownSeconds after the last start, e.g. with 10 s, a collect at time T stays
	/// true until T+10.
	/// </summary>
	public bool PlayingMoneyCollectEffect { 
		get {
			if (MoneyCollectEffect != null) {
				var animator = MoneyCollectEffect.GetComponent<Animator>();
				if (animator.GetCurrentAnimatorStateInfo(0).IsName(MoneyCollectEffectName)) {
					return true;
				} else if (DateTime.Now < _moneyCollectEffectStartTime.AddSeconds(CollectEffectCooldownSeconds)) {
					return true;
				}
			}
			return false;
		}
	}


	public void SetEnvelopeTimerText(string text) {
		var timerText = this.EnvelopeClosedPanel.transform.FindChild("timer/plate/timer_text").GetComponent<PelvivioGUIText>();
		timerText.text = text; 
	}

}
