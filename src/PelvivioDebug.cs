/*
 * Collects screen-space circle and square requests through static calls and draws them with
 * Vectrosity lines in LateUpdate, then clears the requests, so a shape stays visible only while it
 * is requested every frame. Lines are pooled by index: the i-th request reuses the i-th line, and
 * lines beyond this frame's count are destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using Vectrosity;

public class PelvivioDebug : MonoBehaviour
{
    public static PelvivioDebug PelvivioDebugInstance {get;set;}
    List<DebugDrawData> m_data;
    List<VectorLine> m_lines;

    /// <summary>
    /// Each pooled line is created with this many points.
    /// </summary>
    int m_lineSegments = 30;
    float m_lineWidth = 2.0f;

    struct DebugDrawData
    {
        public DebugShape shape;
        public Vector3 position;
        public Color color;
        public float generalSize;

        public DebugDrawData(DebugShape s, Vector3 pos, Color col, float size) { shape = s; position = pos; color = col; generalSize = size; }
    }
    enum DebugShape
    {
        CIRCLE = 0,
        RECT = 1
    }

    void Start()
    {
        PelvivioDebugInstance = this;
        m_lines = new List<VectorLine>();
        m_data = new List<DebugDrawData>();
    }

    void OnDestroy()
    {
        VectorLine.Destroy(m_lines);
    }

    /// <summary>
    /// Both static calls go through the instance set in Start, so they need that Start to have run
    /// first.
    /// </summary>
    public static void DrawCircle(Vector3 posScreen, float rad, Color col)
    {
        PelvivioDebugInstance.m_data.Add(new DebugDrawData(DebugShape.CIRCLE, posScreen, col, rad));
    }
    public static void DrawRect(Vector3 centerPosScreen, float sideLenght, Color col)
    {
        PelvivioDebugInstance.m_data.Add(new DebugDrawData(DebugShape.RECT, centerPosScreen, col, sideLenght));
    }

    void LateUpdate()
    {
        int i = 0;
        foreach (DebugDrawData d in m_data)
        {
            VectorLine line;
            if (m_lines.Count > i)
            {
                line = m_lines[i];
            }
            else
            {
                line = new VectorLine("line_" + i, new Vector2[m_lineSegments], null, m_lineWidth);
                m_lines.Add(line);
            }

            switch (d.shape)
            {
                case DebugShape.CIRCLE:

                    line.color = d.color;
                    line.active = true;
                    line.MakeCircle(d.position, d.generalSize);
                    line.Draw();

                    break;

                case DebugShape.RECT:

                    line.color = d.color;
                    line.active = true;
                    // Half the side either way from the centre; e.g. size 10 at (100,50) gives
                    // corners (95,45) and (105,55).
                    float hh = d.generalSize / 2.0f;
                    Vector2 pos = new Vector2(d.position.x - hh, d.position.y - hh);
                    Vector2 pos2 = new Vector2(d.position.x + hh, d.position.y + hh);
                    line.MakeRect(pos, pos2);
                    line.Draw();

                    break;
            }


            ++i;
        }

        if (m_lines.Count > m_data.Count)
        {
            VectorLine.Destroy(m_lines.GetRange(m_data.Count, m_lines.Count - m_data.Count));
            m_lines.RemoveRange(m_data.Count, m_lines.Count - m_data.Count);

        }

        m_data.Clear();
    }

}
