/*
 * Bobs the object along one chosen local axis from its start position, leaving the other two axes
 * to whatever else sets them.
 */
using UnityEngine;

public class SinusMovement : MonoBehaviour
{
    public enum Axis
    {
        x,
        y,
        z
    }

    public float m_SinusFrequence = 0.5f;
    public float m_SinusAmplitude = 1;

    public Axis m_axis;

    private Vector3 m_StartPos;

    private void Start()
    {
        m_StartPos = transform.localPosition;
    }

    private void Update()
    {
        // (sin + 1) / 2 stays within 0..1, so the offset runs from 0 to the amplitude on the
        // positive side only. At frequency 0.5 one cycle takes 2 s, peaking at t = 0.5 s.
        float movement = (Mathf.Sin(2.0f * Mathf.PI * m_SinusFrequence * Time.time) + 1.0f) / 2.0f * m_SinusAmplitude;
        
        if (m_axis == Axis.x)
        {
            transform.localPosition = new Vector3(m_StartPos.x + movement, transform.localPosition.y, transform.localPosition.z);
        }
        else if (m_axis == Axis.y)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, m_StartPos.y + movement, transform.localPosition.z);
        }
        else if (m_axis == Axis.z)
        {
            transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, m_StartPos.z + movement);
        }
    }

}
