using UnityEngine;

public class TileMarker : MonoBehaviour {
	private float m_forcedAlphaTarget;
	// Use this for initialization
	void Awake () {
		// A negative value means no fade is forced, so Update pulses.
		m_forcedAlphaTarget = -1;
		// Update runs only while pulsing or fading out.
		enabled = false;
	}
	
	public void Hide() {
		gameObject.SetActive(false);
	}
	
	public void Show(Vector3 pos) {
		transform.position = pos;
		gameObject.SetActive(true);
	}
	
	public void Show(Vector3 pos, float rotY) {
		transform.rotation = Quaternion.AngleAxis(rotY, Vector3.up);
		transform.GetComponent<Renderer>().material.color = Color.white;
		Show(pos);
	}

	public void SetColor(Color col) {
		GetComponent<Renderer>().material.color = col;
	}

	public void StartPulse() {
			enabled = true;
	}

	public void StopPulse() {
		// Fades back to full alpha before stopping, and only if a pulse is running.
		if (enabled)
			m_forcedAlphaTarget = 1;
	}

	public void Update() {
		Color c = transform.GetComponent<Renderer> ().material.color;
		float alpha = c.a;
		if (m_forcedAlphaTarget >= 0) {
			// Lerp with 0.2 never lands on the target exactly, so the fade ends once it is
			// approximately there; until then the component stays enabled.
			if (!Mathf.Approximately(c.a, m_forcedAlphaTarget)) {
				alpha = Mathf.Lerp(c.a, m_forcedAlphaTarget, 0.2f);
			} else {
				m_forcedAlphaTarget = -1;
				enabled = false;
			}
		} else {
			float speed = 1.5f; // The biggest, the fastest it pulses, makes me think it shouldn't be hardcoded
			// Maps the sine to alpha from 0 to 1. At speed 1.5 one cycle takes about 0.67 seconds.
			alpha = (Mathf.Sin (speed * 2 * Mathf.PI * Time.time) + 1) / 2;
		}
		Color col = new Color(c.r, c.g, c.b, alpha);
		transform.GetComponent<Renderer>().material.color = col;
	}
}
