/*
 * Pulses the object's scale by adding the same oscillating amount to each axis of its starting
 * scale.
 */
using UnityEngine;

public class SinusScale : MonoBehaviour
{

    public float m_SinusFrequence = 0.5f;
    public float m_ScaleAddAmplitude = 0.5f;

    private Vector3 m_StartScale;

    private void Start()
    {
        m_StartScale = transform.localScale;
    }

    private void Update()
    {
        // Ranges 0..m_ScaleAddAmplitude, so with the defaults the scale grows by up to 0.5 and
        // back every 2 seconds.
        float scale_plus = (Mathf.Sin(2.0f * Mathf.PI * m_SinusFrequence * Time.time) + 1.0f) / 2.0f * m_ScaleAddAmplitude;        
        transform.localScale = m_StartScale + new Vector3(scale_plus, scale_plus, scale_plus);        
    }

}
