/*
 * Drives one map level marker: scale and glow easing on selection, the delayed level-complete and
 * unlock animations, and the cash envelope in its info bubble. Each frame Update refreshes the
 * envelope, then runs the complete sequence, the unlock sequence or scale easing, in that
 * priority. A finished complete sequence starts the unlock on the marker given to
 * SetNextMarkerToUnlock. The component turns itself off when settled, and each state-changing call
 * turns it back on.
 */
#define PELVIVIO_DEBUG
using Pelvivio;
using Pelvivio.CurrencySystem;
using Pelvivio.Extensions;
using System;
using UnityEngine;

public class MapMarker : MonoBehaviour {

	public int id { get; set; }

	public string title { get; set; }

	public Vector3 pos { get; set; }

	public bool lockedByProgression { get; set; }

	public bool lockedByRoadblock { get; set; }

	public MapMarkerInfoBubble InfoBubble { get; set; }

	/// <summary>
	/// Set-only; the panel is passed on to the bubble, and nothing happens if no bubble is assigned
	/// yet.
	/// </summary>
	public CashCollectInfoPanel CashCollectInfoPanel {
		set {
			if (InfoBubble != null) {
				InfoBubble.SetCashCollectInfoPanel(value);
			}
		}

	}

	/// <summary>
	/// Keeps Update running while idle so a closed envelope's countdown keeps refreshing and the
	/// envelope stays hidden until the collect effect ends.
	/// </summary>
	private bool ShouldBeEnabled {
		get {
			return InfoBubble.IsShowingClosedEnvelope() || InfoBubble.PlayingMoneyCollectEffect;
		}
	}

	private Animator m_anim;

	private float m_currentGlow;

	private float m_startScale = 0.8f;

	private float m_selectedScale = 1.1f;

	private float m_targetScale = 1.0f;

	private float m_currentScale = 1.0f;

	private float m_scaleSpeed = 10.0f;

	bool m_allowPulse;

	bool m_selected;

	GameObject m_nextMarkerToUnlock;

	int m_pauseFramesBeforeAnim;

	bool m_delayedAnimTriggered;

	bool m_updateLevelCompleteAnim;

	bool m_updateLevelUnlockAnim;

	Material m_matNew;

	MapMarkerSpawner m_spawner;

	bool m_star1Played;

	bool m_star2Played;

	bool m_star3Played;

	bool m_starsVisible;

	public bool hasFriend { get; set; }

	/// <summary>
	/// Must run before the first Update, which uses the Animator on the child named base and the
	/// spawner; the marker starts unglowed at the 0.8 resting scale.
	/// </summary>
	public void OnInit(MapMarkerSpawner spawner) {
		UpdateGlow(0.0f);
		UpdateScale(m_startScale);
		m_targetScale = m_startScale;
		m_spawner = spawner;
		m_anim = transform.FindChild("base").GetComponent<Animator>();
		this.enabled = true;
	}

	void UpdateScale(float s) {
		transform.localScale = new Vector3(s, s, s);
		m_currentScale = s;
	}

	void UpdateGlow(float g) {
		m_currentGlow = g;
		SetFloatOnMaterials("_GlowSlider", m_currentGlow);
	}

	public void SetFloatOnMaterials(string name, float value) {
		Renderer[] renerers = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in renerers) {
			r.material.SetFloat(name, value);
		}
	}

	/// <summary>
	/// The select clip and sound are skipped while the unlock clip plays so they do not cut it off,
	/// but the scale target still changes so UpdateScale eases toward 1.1 or back to 0.8.
	/// </summary>
	public void SetSelected(bool sel) {
		if (sel) {
			if (!IsPlayingAnim("LevelUnlocked")) {
				m_anim.Play("LevelSelected");
				m_anim.speed = 1.0f;
				AudioController.PlaySound("1percent_gui_bar_general_touch");
			}
			m_targetScale = m_selectedScale;
			this.enabled = true;
		} else {
			m_targetScale = m_startScale;
			this.enabled = true;
		}
		m_selected = sel;
	}


	public void SetNextMarkerToUnlock(GameObject m) {
		m_nextMarkerToUnlock = m;
		m_pauseFramesBeforeAnim = 10;
		this.enabled = true;
	}

	/// <summary>
	/// Stars are hidden now and shown again partway through the clip, which itself starts after 10
	/// frames counted in UpdateLevelComplete.
	/// </summary>
	public void PlayLevelCompleteAnim() {
		HideStars();
		m_updateLevelCompleteAnim = true;
		m_delayedAnimTriggered = false;
		m_pauseFramesBeforeAnim = 10;
		this.enabled = true;
	}

	public void PlayUnlockAnim() {
		m_updateLevelUnlockAnim = true;
		m_delayedAnimTriggered = false;
		m_pauseFramesBeforeAnim = 5;
		this.enabled = true;
	}

	/// <summary>
	/// Hides the icon and stores the material that UpdateLevelUnlock puts on the base halfway
	/// through the unlock clip.
	/// </summary>
	public void PrepareForUnlockSequence(Material matNew) {
		transform.FindChild("base/icon_root").gameObject.SetActive(false);
		m_matNew = matNew;
	}

	public bool GetSelected() {
		return m_selected;
	}

	void HideStars() {
		for (int i = 1; i <= 3; i++) {
			GameObject g = transform.FindChild("base/Star" + i).gameObject;
			g.GetComponent<Renderer>().enabled = false;
		}
		m_starsVisible = false;
	}

	void ShowStars() {
		for (int i = 1; i <= 3; i++) {
			GameObject g = transform.FindChild("base/Star" + i).gameObject;
			g.GetComponent<Renderer>().enabled = true;
		}
		m_starsVisible = true;
	}

	bool IsPlayingAnim(string anim) {
		return m_anim.GetCurrentAnimatorStateInfo(0).IsName(anim);
	}

	public int starCount { get; set; }

	/// <summary>
	/// The envelope shows only while this marker is unselected, has a generator template, has an
	/// active collect timer and no collect effect is playing; a full grind shows the opened
	/// envelope, otherwise the closed one with the time left.
	/// </summary>
	public void UpdateMoneyCollector() {
		CurrencyGeneratorTemplate currencyGeneratorTemplate = null;
		if (!GetSelected() &&
			Configure.CurrencyGeneratorTemplates.TryGetValue(this.id, out currencyGeneratorTemplate)
			&& UserModelActions.CollectGrind.HasActiveTimer(this.id) && !InfoBubble.PlayingMoneyCollectEffect) {
			var grind = UserModelActions.CollectGrind.CalculateGrindAvailable(PelvivioMetrics.GetUtcTimeTruncated(), this.id);
			bool grindFull = (grind == currencyGeneratorTemplate.MaximumGrind);
			if (grindFull) {
				var collectCash = this.InfoBubble.gameObject.GetComponent<CollectCash>();
				collectCash.SetCurrencyCollectorTemplate(currencyGeneratorTemplate);
			} else {
				var timeToGrindComplete = UserModelActions.CollectGrind.GetTimeTillFullGrind(PelvivioMetrics.GetUtcTimeTruncated(), this.id);
				InfoBubble.SetEnvelopeTimerText(timeToGrindComplete.ToPelvivioString());
			}
			InfoBubble.ShowEnvelopePanel(grindFull);
		} else {
			InfoBubble.HideEnvelopePanel();
		}
	}

	private void UpdateGrindTimer() {
		var time = DateTime.Now;
		var grind = UserModelActions.CollectGrind.CalculateGrindAvailable(time, this.id);
	}

	void Update() {
		UpdateMoneyCollector();
		if (m_updateLevelCompleteAnim) {
			UpdateLevelComplete();
		} else if (m_updateLevelUnlockAnim) {
			UpdateLevelUnlock();
		} else {
			UpdateScale();
		}
	}

	void UpdateLevelComplete() {
		// While a message prompt is up the whole sequence is held, including the frame countdown.
		if (m_spawner.m_messagePromptController != null && m_spawner.m_messagePromptController.HasActivePrompt())
		{
			return;
		}
		if (m_pauseFramesBeforeAnim > 0) {
			m_pauseFramesBeforeAnim--;
		} else if (!m_delayedAnimTriggered) {
			m_anim.Play("LevelCompleted");
			m_anim.speed = 0.9f;
			AudioController.PlaySound("level_done");
			m_delayedAnimTriggered = true;
		} else {
			AnimatorStateInfo animState = m_anim.GetCurrentAnimatorStateInfo(0);
			// Elapsed seconds in the clip, e.g. normalizedTime 0.5 of a 4.2 s clip gives 2.1.
			float t = animState.normalizedTime * animState.length;
			if (t > 0.5f && !m_starsVisible) {
				ShowStars();
			}
			// The else-if chain plays at most one star sound per frame, so with three stars the
			// sounds land on successive frames, each only after its threshold.
			if (starCount >= 1 && t > 2.06 && !m_star1Played) {
				AudioController.PlaySound("1percent_level_stars_01");
				m_star1Played = true;
			} else if (starCount >= 2 && t > 2.08 && !m_star2Played) {
				AudioController.PlaySound("1percent_level_stars_02");
				m_star2Played = true;
			} else if (starCount >= 3 && t > 2.1 && !m_star3Played) {
				AudioController.PlaySound("1percent_level_stars_03");
				m_star3Played = true;
			}
			// Once the clip ends the level-complete state clears, and a next marker set to unlock
			// starts its unlock.
			if (!IsPlayingAnim("LevelCompleted")) {
				if (m_nextMarkerToUnlock != null) {
					MapMarker marker = m_nextMarkerToUnlock.GetComponent<MapMarker>();
					marker.PlayUnlockAnim();
					m_nextMarkerToUnlock = null;
				}
				m_updateLevelCompleteAnim = false;
			}
		}
	}


	/// <summary>
	/// Same frame-delay pattern as UpdateLevelComplete but with 5 frames and no prompt check;
	/// LevelUnlockStart and LevelUnlockEnd messages bracket the clip.
	/// </summary>
	void UpdateLevelUnlock() {
		if (m_pauseFramesBeforeAnim > 0) {
			m_pauseFramesBeforeAnim--;
		} else if (!m_delayedAnimTriggered) {
			m_anim.Play("LevelUnlocked");
			m_anim.speed = 0.77f;
			AudioController.PlaySound("level_unlock");
			Messaging.SendMessage("LevelUnlockStart");
			m_delayedAnimTriggered = true;
		} else {
			AnimatorStateInfo mainAnimState = m_anim.GetCurrentAnimatorStateInfo(0);
			// Between 50% and 60% of the clip the icon and new material are applied, again on each
			// frame in that window; leaving the state or passing 60% ends the sequence.
			if (mainAnimState.IsName("LevelUnlocked") && mainAnimState.normalizedTime < 0.6f) {
				if (mainAnimState.normalizedTime > 0.5f) {
					transform.FindChild("base/icon_root").gameObject.SetActive(true);
					transform.FindChild("base").GetComponent<Renderer>().material = m_matNew;
				}
			} else {
				m_updateLevelUnlockAnim = false;
				Messaging.SendMessage("LevelUnlockEnd");
				m_spawner.SelectMarker(this.gameObject);
				transform.FindChild("next_effect").gameObject.SetActive(true);
			}
		}
	}

	void UpdateScale() {
		// Lerp closes a fixed fraction of the gap per frame, e.g. deltaTime 0.016 closes 16%,
		// stopping within 0.01; glow follows scale, so 0.95 gives (0.95-0.8)/0.3 = 0.5, clamped at
		// 0.
		if (Mathf.Abs(m_currentScale - m_targetScale) > 0.01f) {
			UpdateScale(Mathf.Lerp(m_currentScale, m_targetScale, Time.deltaTime * m_scaleSpeed));
			UpdateGlow(Mathf.Max((m_currentScale - m_startScale) / (m_selectedScale - m_startScale), 0.0f));
		} else if (!m_selected) {
			UpdateGlow(0.0f);
			this.enabled = ShouldBeEnabled;
		} else if (m_allowPulse) {
			float speed = 0.5f;
			float amount = 0.5f;
			// A sine with a 2 s period scaled to plus or minus 0.25, so the glow swings between
			// 0.75 and 1.25.
			float value = Mathf.Sin(2.0f * Mathf.PI * speed * Time.time) / 2.0f * amount * -1.0f;
			m_currentGlow = 1.0f + value;
			SetFloatOnMaterials("_GlowSlider", m_currentGlow);
		}
	}


}
