using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fires the assigned button's click once on the first touch, then disables itself so later touches
/// do nothing until re-enabled.
/// </summary>
public class ClickButtonOnAnyClick : MonoBehaviour {
	
	public Button m_button;

	// Use this for initialization
	void Start () {
		enabled = true;
	}
	
	// Update is called once per frame
	void Update () {
		if (BrawlTouch.IsTouching() == true) {
			OnClick();
		}
	}

	private void OnClick() {
		if (m_button == null) {
			Debug.LogWarning("ClickButtonOnAnyClick has no button registred.");
			return;
		}

		m_button.onClick.Invoke();
		// Disabling stops Update, so one touch triggers the button at most once per enable.
		enabled = false;
	}
}
