/*
 * Pulses an image's colour between its starting colour and m_TargetColor along a sine wave. It
 * stays disabled until SetPulseEnabled(true) is called, and stopping fades the blend linearly to
 * zero before disabling.
 */
using UnityEngine;
using UnityEngine.UI;

public class ImageColorPulse : MonoBehaviour {
	public float m_SinusFrequence = 0.5f;
	public UnityEngine.Color m_TargetColor = UnityEngine.Color.white;
	
	public Image m_TargetImage = null;
	
	private UnityEngine.Color m_StartColor;
	private bool m_Stopping = false;
	private float m_StopTimeLeft = 0f;
	
	// Use this for initialization
	void Start () {
		m_StartColor = m_TargetImage.color;
		enabled = false;
	}
	
	public void SetPulseEnabled(bool enabled)
	{
		if (enabled)
		{
			this.enabled = true;
			m_Stopping = false;
		}
		else
		{
			m_Stopping = true;
			// With a frequency of 0.5 and a current blend of 0.6, m_StopTimeLeft is 0.3 s.
			// Update's blend then starts at 0.3 / 0.5 = 0.6 and reaches 0 after 0.3 s, so the fade
			// begins where the pulse left off.
			m_StopTimeLeft = m_SinusFrequence * Sinus01();
		}
	}
	
	// Update is called once per frame
	void Update () {
		float blend;
		if (m_Stopping)
		{
			blend = m_StopTimeLeft / m_SinusFrequence;
			m_StopTimeLeft -= Time.deltaTime;
		}
		else
		{
			blend = Sinus01();
		}
		m_TargetImage.color = UnityEngine.Color.Lerp(m_StartColor,m_TargetColor,blend);
		if (m_Stopping && blend <= 0f)
		{
			m_Stopping = false;
			enabled = false;
		}
	}
	
	private float Sinus01()
	{
		return (Mathf.Sin(Mathf.PI * 2 * m_SinusFrequence * Time.time) + 1) / 2f;
	}
}
