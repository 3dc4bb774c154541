/*
 * Slides a UI element between its starting position and a point 1500 units away in a chosen
 * direction, hiding it while a modal is active unless IgnoreModalAlwaysShow is set. Start records
 * both positions, registers for ModalActiveUpdated and applies the initial state; calls made
 * before Start only record the wanted state and animation mode in m_startHidden and m_animate.
 * Animated moves run in Update over m_animTimeMax seconds with quadratic easing, and the component
 * disables itself when idle.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Handles UI elements that should be hidden behind Modal UI
/// </summary>
public class UIHideable : MonoBehaviour {
    public bool IgnoreModalAlwaysShow { get; set; }

	private Vector3 m_startPos;
	private Vector3 m_hidePos;
	
	/// <summary>
	/// True while resting at m_hidePos; set by Hide and Show directly, and by an animation only
	/// when it finishes.
	/// </summary>
	bool m_isHidden;

	public bool m_startHidden = false;
	
	public enum dirs {up=0, down, left, right}
	public dirs m_animation_direction = dirs.up;
	public bool m_animate = true;

	//Animate
    private bool m_started = false;
	private float m_animTimeCurrent = 0.0f;
    private float m_animTimeMax = 0.3f;
    private bool m_animateShow = false;
    private bool m_animateHide = false;
		
	protected virtual void Start () {
		m_startPos = transform.position;

		Vector3 animDir = Vector3.up;
		switch (m_animation_direction) {
		case dirs.down:	animDir = Vector3.down; break;
		case dirs.left:	animDir = Vector3.left; break;
		case dirs.right:	animDir = Vector3.right; break;
		}

		// Example: with dirs.left and a start of (200, 300, 0) the hide point is (-1300, 300, 0).
		m_hidePos = m_startPos + (animDir * 1500.0f);

		DebugString(">>>> UIHideable Start, name: "+gameObject.name+" m_startPos: "+m_startPos);

        Pelvivio.Messaging.RegisterMessage("ModalActiveUpdated", new Pelvivio.Messaging.MessageHandler(this._OnModalActiveUpdated));

        m_started = true;
		
		// The element first snaps to the opposite state so the animation has a starting point:
		// AnimateHide needs m_isHidden false, AnimateShow needs it true.
		if(m_startHidden) {
			if(m_animate) {
				Show();
				AnimateHide();
			} else {
				Hide();
			}
		} else {
			if(m_animate) {
				Hide();
				AnimateShow();
			} else {
				Show();
			}
		}
		
		// The modal state then decides: with no modal active, even an m_startHidden element turns
		// its pending hide into a show.
		CheckState();
	}

	void DebugString(string s) {
	}

    protected virtual void OnDestroy()
    {
        Pelvivio.Messaging.DeRegisterMessage("ModalActiveUpdated", new Pelvivio.Messaging.MessageHandler(this._OnModalActiveUpdated));
    }



    void _OnModalActiveUpdated(Dictionary<string, Pelvivio.Messaging.MessageData> args) {
        CheckState();
    }

	/// <summary>
	/// Called from Start and on each ModalActiveUpdated message; an active modal hides the element
	/// unless IgnoreModalAlwaysShow is true.
	/// </summary>
	public void CheckState() {
		DebugString(">>>> UIHideable CheckState, State : " + ModalActive.State);
		
		if(!IgnoreModalAlwaysShow && ModalActive.State) {
			if(m_animate) {
				AnimateHide();
			} else {
				Hide();
			}
		} else {
			if(m_animate) {
				AnimateShow();
			} else {
				Show();
			}
		}
	}

	public void Hide() {
		// Before Start the positions are not recorded, so only the wanted state is stored for
		// Start to apply.
		if (!m_started) {
			DebugString (">>>> UIHideable Hide, name: " + gameObject.name + " not started");
			m_startHidden = true;
			m_animate = false;
			return;
		}

		DebugString(">>>> UIHideable Hide, name: "+gameObject.name+" m_hidePos:"+m_hidePos);

        m_animateShow = false;
        m_animateHide = false;
        m_animTimeCurrent = 0.0f;

		transform.position = m_hidePos;
		
		m_isHidden = true;
	}

	public void Show() {
		if (!m_started) {
			DebugString (">>>> UIHideable Show, name: " + gameObject.name + " not started");
			m_startHidden = false;
			m_animate = false;
			return;
		}

		DebugString(">>>> UIHideable Show, name: "+gameObject.name+" m_startPos:"+m_startPos);

        m_animateShow = false;
        m_animateHide = false;
        m_animTimeCurrent = 0.0f;

		transform.position = m_startPos;
		
		m_isHidden = false;
	}

	public void AnimateShow() {
		if (!m_started) {
			DebugString (">>>> UIHideable AnimateShow, name: " + gameObject.name + " not started");
			m_startHidden = false;
			m_animate = true;
			return;
		}

		DebugString(">>>> UIHideable AnimateShow, name: "+gameObject.name+" m_isHidden:"+m_isHidden+" m_startPos:"+m_startPos+" m_animateHide:"+m_animateHide+" m_animateShow: "+m_animateShow);
		
		// The elapsed time is kept, so the move resumes at the same fraction from the other end:
		// at t = 0.7 the element goes from 70% toward hidden to 70% toward shown.
		if(m_animateHide) {
			m_animateHide = false;
			m_animateShow = true;
		}
		else if(!m_animateShow && m_isHidden) {
			m_animateShow = true;
			m_animTimeCurrent = 0.0f;
			enabled = true;
		}
	}
	
	public void AnimateHide() {
		if (!m_started) {
			DebugString (">>>> UIHideable AnimateHide, name: " + gameObject.name + " not started");
			m_startHidden = true;
			m_animate = true;
			return;
		}

		DebugString(">>>> UIHideable AnimateHide, name: "+gameObject.name+" m_hidePos:"+m_hidePos+" m_isHidden:"+m_isHidden+" m_animateHide:"+m_animateHide+" m_animateShow: "+m_animateShow);

		if(m_animateShow) {
			m_animateShow = false;
			m_animateHide = true;
		}
		else if(!m_animateHide && !m_isHidden) {
			m_animateHide = true;
			m_animTimeCurrent = 0.0f;
			enabled = true;
		}
	}

	void Update() {
		if(m_animateShow || m_animateHide) {
			// Update current animation time
			float t = PelvivioUtils.EaseInOutQuad(m_animTimeCurrent, 0, 1, m_animTimeMax);
			
			// Adds a fixed 1/30 s per frame when timeScale is 0, so a paused game still finishes
			// the 0.3 s move in about 9 frames.
			if(m_animTimeCurrent < m_animTimeMax) {
				UpdateAnimStep(t, m_animateHide);
				m_animTimeCurrent += Time.timeScale > 0 ? Time.deltaTime : 0.033333334f;
			} else {
				UpdateAnimStep(1f, m_animateHide);
				
				// m_animateHide still holds the direction here, so the final state is recorded
				// before the flags are cleared.
				m_isHidden = m_animateHide;
				
				m_animateShow = false;
				m_animateHide = false;
				m_animTimeCurrent = 0.0f;
			}
		} else {
			// Update stays off until AnimateShow or AnimateHide enables it again.
			enabled = false;
		}
	}

	void UpdateAnimStep(float t, bool hiding) {
		DebugString ("UpdateAnimStep, t: " + t + " hiding:" + hiding);
		
		// t runs from 0 to 1; hiding moves from the start toward the hide point, showing the
		// reverse.
		if(hiding)
			gameObject.transform.position = Vector3.Lerp(m_startPos, m_hidePos, t);
		else
			gameObject.transform.position = Vector3.Lerp(m_hidePos, m_startPos, t);
	}
}
