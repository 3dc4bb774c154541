using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Vectrosity;

// This class encapsulates all of the functionality for the main map camera's movement.
// It drives both the pan and zoom, and it handles the edge limits also.
public class MapCamera : MonoBehaviour 
{   
    // Screen position limits.
    // We consider the camera in local space of the map terrain.
    public ScreenLimit LimX = new ScreenLimit(-8.5f, 8.5f);
    /// <summary>
    /// Z limits are both negative, so the lower edge test in GetAxisEdgeScale compares magnitudes
    /// against this range.
    /// </summary>
    public ScreenLimit LimZ = new ScreenLimit(-15.0f, -7.0f);
    
    // Screen position edge buffers.
    // These are adhered to when the user is hitting the edges.
    public float m_edgeBuffer = 2.5f;

    // Camera field of view limits.
    public float m_fovMin = 15.0f;
    /// <summary>
    /// UpdateFovScale divides by the gap between the two FOV limits, so they must differ.
    /// </summary>
    public float m_fovMax = 40.0f;

    // Visual debugging data.
    public bool m_DebugDraw;
    /// <summary>
    /// Drag, zoom, stop and look are exclusive: each Update path clears the other three flags, and
    /// a false flag makes that path start a new gesture on its next frame.
    /// </summary>
    private bool m_drag,        // If true, camera is being dragged.
                 m_zoom,        // If true, camera is doing pinch zoom.
                 m_stop,        // If true, camera is actively decelerating.
                 m_look;        // If true, we are looking at a location.

    /// <summary>
    /// Drag start threshold in world units: finger jitter below it neither moves the camera nor
    /// counts as a drag for tap detection.
    /// </summary>
    private float m_dragLenMin = 0.1f;                                  // Minimum len required to be considered a drag
    private bool m_dragOverTreshold;
   
    private bool m_enabled = true;                  // This map camera enabled?
    private int m_lineSegments = 30;                // Number of segments per debug circle.
    private VectorLine[] m_lines;                   // Debug draw lines.

    // Input positions and deltas used for drag, zoom, and stop movement.
    private bool[] m_axisStoppedInEdge;             // Tracks if we have stopped on an axis ever in an edge.
    /// <summary>
    /// Indexed 0 for X and 1 for Z, matching m_axisStoppedInEdge.
    /// </summary>
    private float[] m_axisLastBounceTime;           // Track how long it has been since we last bounced on a given axis.
    private Vector3 m_touchPosLast;                 // Last known touch position.
    private Vector3 m_deltaLast;                    // Last delta vector when moving camera.
    private Vector3 m_deltaSmooth;                  // Smooth delta, used for deceleration. 
    private float m_touchRayLen;                    // Length of hit when casting touch to edge.
    private Vector3 m_zoomLastTouch0,               // Info for zoom.
                    m_zoomLastTouch1;
    private Vector3 m_lookAtTargetCamPos;           // Look at a specific world position.
    private bool m_doLookAtWorldPos;                // Do a look at the target world position.

    #region Unity Update & LifeCycle
    
    public void OnEnable()
    {
        // Every enable pushes this camera, so OnDisable must pop exactly once to keep the stack
        // balanced.
        PelvivioCamera.CameraStack.Push(this.GetComponent<Camera>());
        m_enabled = true;
    }

    /// <summary>
    /// Pops cameras pushed above this one, then this one, but always leaves at least one entry on
    /// the stack.
    /// </summary>
    public void OnDisable()
    {
        // remove any other lingering map cameras
        while (PelvivioCamera.CameraStack.Count > 1 && PelvivioCamera.CameraStack.Peek() != this.GetComponent<Camera>())
        {
            PelvivioCamera.CameraStack.Pop();
        }
        PelvivioCamera.CameraStack.Pop();
        m_enabled = false;
    }

    private void Start()
    {
        GetComponent<Camera>().backgroundColor = Color.black;
        m_touchPosLast = Vector3.zero;
        m_axisStoppedInEdge = new bool[2];
        m_axisLastBounceTime = new float[2];
        UpdateFovScale();
        
        if (m_DebugDraw == true)
        {
            m_lines = new VectorLine[2];
            m_lines[0] = new VectorLine("line0", new Vector2[m_lineSegments], null, 5.0f);
            m_lines[1] = new VectorLine("line1", new Vector2[m_lineSegments], null, 5.0f);
        }
    }

    void OnDestroy()
    {
        if (m_DebugDraw == true)
        {
            VectorLine.Destroy(m_lines);
        }
    }

    void Update()
    {
        // While a modal is open the camera keeps its last state; no deceleration or bounce runs.
        if (m_enabled == false || ModalActive.State == true)
        {
            return;
        }

        // Get current stuff from input / touch manager.
        if (m_doLookAtWorldPos == true)
        {
            // Priority order: look-at, then wheel, then one touch, then two or more, else
            // coasting. A touch during look-at is handled inside UpdateLookAtWorldPos.
            UpdateLookAtWorldPos();
        }
        else if (Mathf.Abs(Input.GetAxis("Mouse ScrollWheel")) > 0)
        {
            UpdateScrollWheelZoom();
        }
        else if (BrawlTouch.GetTouchCount() == 1)
        {
            UpdateDrag();
        }
        else if (BrawlTouch.GetTouchCount() >= 2)
        {
            UpdateZoom();
        }
        else
        {
            UpdateStop();
        }
    }

    public void SetLookAtWorldPosition(Vector3 targetPos)
    {
        // get a camera position that would isn't skewed, if it was aligned with targetPos
        float dist = transform.position.y - targetPos.y;
        Vector3 camDir = GetComponent<Camera>().transform.forward;
        // Slides along the view direction until height matches the target, so the target lands in
        // the screen centre. Divides by camDir.y, so the camera must not look level.
        Vector3 unitsAway = (dist/camDir.y) * camDir;
        m_lookAtTargetCamPos = targetPos + unitsAway;
        // Snaps at once; UpdateLookAtWorldPos only moves back here if the user drags away.
        transform.position = m_lookAtTargetCamPos;
    }

    #endregion

    #region Draw
    private void DrawReset()
    {
        if (m_DebugDraw == true)
        {
            m_lines[0].active = false;
            m_lines[1].active = false;
        }
    }

    private void DrawCircle(int index, Vector3 pos)
    {        
        if (m_DebugDraw == true)
        {
            Color col = Color.white;

            if (Dragging() == true)
            {
                col = Color.yellow;
            }

            m_lines[index].color = col;
            m_lines[index].active = true;
            // MakeCircle expects screen coordinates here, and DrawCircle gets touch positions in
            // pixels.
            m_lines[index].MakeCircle(pos, 90.0f);
            m_lines[index].Draw();
        }
    }
    #endregion
    #region Drag
    public void UpdateDrag()
    {
        const float smoothRate = 10.0f;
        Vector3 pos = this.transform.position;

        // Get active input
        Vector3 touchPos = BrawlTouch.GetTouchPosition();

        m_zoom = false;
        m_stop = false;
        m_look = false;
        m_doLookAtWorldPos = false;

        if (m_drag == false)
        {
            if (PelvivioUtils.IsInputOverGameObject() == false)
            {
                // Ray cast to the edge
                Ray ray = this.GetComponent<Camera>().ScreenPointToRay(touchPos);
                RaycastHit hitInfo;
                // The drag starts only when the touch hits a collider within 500 units; that hit
                // distance sets the depth used to turn screen motion into world motion.
                if (Physics.Raycast(ray, out hitInfo, 500.0f) == true)
                {
                    m_touchPosLast = touchPos;
                    m_touchRayLen = hitInfo.distance;
                    m_deltaLast = Vector3.zero;
                    m_deltaSmooth = Vector3.zero;
                    this.DrawReset();
                    m_drag = true;
                    m_dragOverTreshold = false;
                }
            }
        }
        else
        {
            // Draw point of touch
            m_touchPosLast.z = m_touchRayLen;
            // Both points use the first hit depth, so the world delta matches motion on the map
            // plane for the whole drag.
            touchPos.z = m_touchRayLen;
            DrawCircle(0, touchPos);

            // Convert touch to world positions
            Vector3 newPos    = this.GetComponent<Camera>().ScreenToWorldPoint(touchPos);
            Vector3 oldPos    = this.GetComponent<Camera>().ScreenToWorldPoint(m_touchPosLast);
            Vector3 delta     = newPos - oldPos;
            // Swaps Y and Z so vertical screen motion moves the camera along world Z, which
            // UpdateCamPos then uses.
            delta = new Vector3(delta.x, delta.z, delta.y);

            // Update position
            if (m_dragOverTreshold == true || delta.magnitude > m_dragLenMin)
            {
                pos = UpdateCamPos(pos, delta);
                m_touchPosLast = touchPos;
                m_deltaLast = delta;                
                m_dragOverTreshold = true;
            }
            else
            {
                // Small moves keep the old anchor, so they add up until they pass m_dragLenMin.
                m_deltaLast = Vector3.zero;
            }

            // Using delta from touch, create a smoothed delta ~ relative to the last time-step.
            m_deltaSmooth = Vector3.Lerp(m_deltaSmooth, delta, Time.deltaTime * smoothRate);
        }

        // Update transform.
        transform.position = pos;
    }
    #endregion
    #region Zoom
    public void UpdateZoom()
    {        
        m_drag = false;
        m_stop = false;
        m_look = false;
        m_doLookAtWorldPos = false;

        UpdateFovScale();

        // Grab data first, so as to avoid having to do any gets on the BrawlTouch Manager.
        Touch touch0 = Input.GetTouch(0);
        // Index 1 is only valid on a device with at least two touches; the mouse path in
        // BrawlTouch can't reach here.
        Touch touch1 = Input.GetTouch(1);

        if (m_zoom == false)
        {
            DrawReset();

            // Ray cast to the edge
            if (PelvivioUtils.IsInputOverGameObject() == false)
            {
                Ray ray = this.GetComponent<Camera>().ScreenPointToRay(touch0.position);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo, 500.0f) == true)
                {
                    m_zoomLastTouch0 = touch0.position;
                    m_zoomLastTouch1 = touch1.position;
                    m_touchRayLen = hitInfo.distance;
                    m_zoom = true;
                }
            }
        }
        else
        {
            const float fovRate = 1200.0f;

            // Minus one makes zero mean no pinch, positive spread shrinks the field of view,
            // negative widens it.
            float scaleFactor = BrawlTouch.GetScaleFactor(touch0.position, touch1.position, m_zoomLastTouch0, m_zoomLastTouch1) - 1.0f;

            // Get the cursor positions as Vector3s
            Vector3 touch0Pos = touch0.position;
            Vector3 touch1Pos = touch1.position;

            DrawCircle(0, touch0Pos);
            DrawCircle(1, touch1Pos);

            // take the fov field and change it
            GetComponent<Camera>().fieldOfView = Mathf.Clamp(GetComponent<Camera>().fieldOfView - (scaleFactor * fovRate * Time.deltaTime), m_fovMin, m_fovMax);
            UpdateFovScale();

            // Since this is an isometric camera we should pan the camera slightly to zoom in at the touch point rather than the poor man's zoom this is.
            Vector3 avgTouch = (touch0Pos + touch1Pos) / 2.0f;
            // The pinch midpoint drives a pan, so two fingers moving together also move the map.
            avgTouch.z = m_touchRayLen;

            Vector3 avgLast = (m_zoomLastTouch0 + m_zoomLastTouch1) / 2.0f;
            avgLast.z = m_touchRayLen;

            Vector3 avgWorlDelta = GetComponent<Camera>().ScreenToWorldPoint(avgTouch) - GetComponent<Camera>().ScreenToWorldPoint(avgLast);
            avgWorlDelta = new Vector3(avgWorlDelta.x, avgWorlDelta.z, avgWorlDelta.y);
            transform.position = UpdateCamPos(transform.position, avgWorlDelta);

            m_zoomLastTouch0 = touch0Pos;
            m_zoomLastTouch1 = touch1Pos;
        }
    }

    // Update fov scales.
    public void UpdateFovScale()
    {
        // Calculate the fov scaling factor.
        float fovScale = 1.0f - ((GetComponent<Camera>().fieldOfView - m_fovMin) / (m_fovMax - m_fovMin));

        LimX.fovScale = fovScale;
        LimZ.fovScale = fovScale;
    }

    // Update zoom information based on saved off info.
    public void UpdateScrollWheelZoom()
    {
        float scaleFactor = Input.GetAxis("Mouse ScrollWheel");
        const float fovRate = 700.0f;
        
        // take the fov field and change it        
        GetComponent<Camera>().fieldOfView = Mathf.Clamp(GetComponent<Camera>().fieldOfView - (scaleFactor * fovRate * Time.deltaTime), m_fovMin, m_fovMax);
        UpdateFovScale();
    }
    #endregion
    #region Look
    public void UpdateLookAtWorldPos()
    {
        m_drag = false;
        m_stop = false;
        m_zoom = false;

        bool inputActive = false;
        Vector3 touchPos = BrawlTouch.GetTouchPosition();
        // A touch over UI doesn't stop the return to the look-at target.
        if (BrawlTouch.GetTouchCount() > 0 && PelvivioUtils.IsInputOverGameObject() == false)
        {
            inputActive = true;
        }

        if (m_look == false)
        {
            if (inputActive)
            {
                // Ray cast to the edge
                Ray ray = GetComponent<Camera>().ScreenPointToRay(touchPos);
                RaycastHit hitInfo;
                if (Physics.Raycast(ray, out hitInfo, 500.0f) == true)
                {
                    m_touchPosLast = touchPos;
                    m_touchRayLen = hitInfo.distance;
                    m_deltaLast = Vector3.zero;
                    m_deltaSmooth = Vector3.zero;
                }
            }

            DrawReset();
            // Set even when the raycast missed, so later frames use the last m_touchRayLen.
            m_look = true;
        }
        else
        {
            bool returnToWorldPos = true;
            if (inputActive)
            {
                m_touchPosLast.z = m_touchRayLen;
                touchPos.z = m_touchRayLen;

                // Convert touch to world positions
                Vector3 newPos = GetComponent<Camera>().ScreenToWorldPoint(touchPos);
                Vector3 oldPos = GetComponent<Camera>().ScreenToWorldPoint(m_touchPosLast);
                Vector3 delta  = newPos - oldPos;

                // A touch that moves less than m_dragLenMin still lets the camera glide back; a
                // larger move stops the look so UpdateDrag takes over next frame.
                if (delta.magnitude < m_dragLenMin)
                {
                    m_touchPosLast = touchPos;
                }
                else
                {
                    returnToWorldPos = false;
                }
            }

            if (returnToWorldPos == true)
            {
                const float returnRate = 4.0f;
                Vector3 pos = transform.position;

                // Get the distance to the target now
                Vector3 offsetToTarget = m_lookAtTargetCamPos - pos;
                float offsetMag = offsetToTarget.magnitude;

                m_deltaLast = Vector3.zero;
                m_deltaSmooth = Vector3.zero;

                if (offsetMag > 0.1f)
                {
                    // Factor deltaTime*4 closes about 7% of the gap per frame at 60 fps, an
                    // ease-out that ends within 0.1 units.
                    Vector3 interpPos = Vector3.Lerp(pos, m_lookAtTargetCamPos, (Time.deltaTime * returnRate));
                    // Reversed (pos - interp) because UpdateCamPos negates its delta; the camera
                    // then moves toward the target.
                    Vector3 interpDelta = pos - interpPos;
                    pos = UpdateCamPos(pos, interpDelta);
                }
                else
                {
                    returnToWorldPos = false;
                }

                // Update transform.
                this.transform.position = pos;
            }

            // False ends look mode; Update then falls back to drag, zoom or stop.
            m_doLookAtWorldPos = returnToWorldPos;
        }
    }
    #endregion
    #region Stop
    public void UpdateStop()
    {
        Vector3 pos = this.transform.position;

        m_drag = false;
        m_zoom = false;
        m_look = false;
        m_doLookAtWorldPos = false;

        const float deceleration = 5.0f;

        // Get axis stop scale
        float axisScaleX = GetAxisEdgeScale(pos.x, 0.0f, LimX, m_edgeBuffer, true);
        // Pullback mode: inside limits gives 1; outside it gives a value below 1 in size, negative
        // past the minimum, whose sign points back inside.
        float axisScaleZ = GetAxisEdgeScale(pos.z, 0.0f, LimZ, m_edgeBuffer, true);

        // Clear flags on stopped in edge condition.
        if (m_stop == false)
        {
            m_stop = true;
            m_axisLastBounceTime[0] = 0;
            m_axisLastBounceTime[1] = 0;
            // Notes axes already past a limit at release, so their first bounce pushes back inward
            // even with no speed.
            m_axisStoppedInEdge[0] = Mathf.Abs(axisScaleX) < 1.0f ? true : false;
            m_axisStoppedInEdge[1] = Mathf.Abs(axisScaleZ) < 1.0f ? true : false;
            DrawReset();
        }

        m_deltaSmooth.x = ApplyEdgeBounce(axisScaleX, m_deltaSmooth.x, ref m_axisStoppedInEdge[0], ref m_axisLastBounceTime[0]);
        m_deltaSmooth.z = ApplyEdgeBounce(axisScaleZ, m_deltaSmooth.z, ref m_axisStoppedInEdge[1], ref m_axisLastBounceTime[1]);

        // Coasting decays at deltaTime*5; at 60 fps about 8% speed lost per frame.
        m_deltaSmooth = Vector3.Lerp(m_deltaSmooth, Vector3.zero, Time.deltaTime * deceleration);
        
        pos = UpdateCamPos(pos, m_deltaSmooth);

        // Update transform.
        transform.position = pos;
    }

    // When we are at the edges, and we are deccelerating, we need to apply some logic
    // to keep the edges, and give a little bit of a bounce to keep things interesting.
    private float ApplyEdgeBounce(float axisScale, float axisDeltaLast, ref bool refStoppedInsideEdge, ref float refLastBounceTime)
    {
        const float defaultScale = 0.3f;

        const float stoppedScale = 0.3f;
        const float timeDelta    = 0.6f;

        // Allows at most one bounce per axis each 0.6 s; between bounces the delta just decays.
        bool resetTime = (Time.time - refLastBounceTime) > timeDelta;
        // Inside limits pullback scale is exactly 1, so this only fires past an edge.
        if (resetTime == true && Mathf.Abs(axisScale) < 1.0f)
        {
            float tempSign = Mathf.Sign(axisScale);
                
            refLastBounceTime = Time.time;
            if (refStoppedInsideEdge == true)
            {
                refStoppedInsideEdge = false;
                // Example: 80% into the buffer gives scale 0.25*0.75 = 0.15, so 0.85*0.3 = 0.255
                // as the new axis speed.
                return (1.0f - Mathf.Abs(axisScale)) * tempSign * stoppedScale;
            }
            else
            {
                // Keeps the magnitude but takes the sign from the edge, so speed into the wall
                // turns into a rebound at 30%.
                return Mathf.Abs(axisDeltaLast) * tempSign * defaultScale;
            }
        }
        else
        {
            return axisDeltaLast;
        }
    }
    #endregion
    #region Utils
    private Vector3 UpdateCamPos(Vector3 camPos, Vector3 delta)
    {
        // Negated because dragging the map right must move the camera left.
        Vector3 tempDelta = delta * -1.0f;

        Vector3 pos = camPos;
        float tempDeltaX = tempDelta.x;
        float tempDeltaZ = tempDelta.z;
        // Scale is tested at the intended spot, so a step that would cross a limit is already
        // damped.
        pos.x = camPos.x + (tempDeltaX * GetAxisEdgeScale(camPos.x + tempDeltaX, tempDeltaX, LimX, m_edgeBuffer, false));
        pos.z = camPos.z + (tempDeltaZ * GetAxisEdgeScale(camPos.z + tempDeltaZ, tempDeltaZ, LimZ, m_edgeBuffer, false));

        // update the camera pos given the screen position and the max bounds
        return pos;
    }

    /// <summary>
    /// With useForPullback false: 1 inside limits or when moving back inward; outward moves past a
    /// limit get (1 - depth/buffer)*0.75, reaching 0 at a full buffer. With true, the sign is
    /// negative past the minimum.
    /// </summary>
    public float GetAxisEdgeScale(float axis, float delta, ScreenLimit lim, float buffer, bool useForPullback)
    {
        float func = 0.0f;
        float scale = 1.0f;
        const float dimScale = 0.75f;
        if (axis < lim.min || axis > lim.max)
        {
            if (axis > lim.max)
            {
                func = Mathf.Min((axis - lim.max) / buffer, 1.0f);
                scale = ((useForPullback == true) || (delta > 0.0f) ? (1.0f - func) * dimScale : 1.0f);
            }
            else
            {
                // Uses magnitudes, which equals lim.min - axis only while both are negative, as
                // with LimZ; LimX's min is negative too.
                func = Mathf.Min((Mathf.Abs(axis) - Mathf.Abs(lim.min)) / buffer, 1.0f);
                scale = ((useForPullback == true) || (delta < 0.0f) ? (1.0f - func) * dimScale : 1.0f);
                if (useForPullback == true)
                {
                    scale = -1.0f * scale;
                }
            }
        }

        return scale;
    }

    public bool Dragging()
    {
        // A drag with sub-threshold motion doesn't count, so a held still finger can still tap
        // markers.
        return m_drag && m_deltaLast.magnitude > m_dragLenMin;
    }

    public bool Zooming()
    {
        return m_zoom;
    }
    #endregion
    
    // This class is used to create a resolution indepedent limit that can create a buffer.
    // This is convenient since it means we don't have to care about screen resolution.
    public class ScreenLimit
    {
        private float m_min;
        private float m_max;
        public float fovBuf = 2.0f;
        public float fovScale = 1.0f;

        public ScreenLimit(float inMin, float inMax)
        {
            m_min = inMin;
            m_max = inMax;
        }

        public float min
        {
            // Example: LimX at full zoom in (fovScale 1) gives -10.5..10.5; at full zoom out it
            // stays -8.5..8.5.
            get { return m_min - (fovBuf * fovScale); }
            // The setters write the base value; the getters always add the FOV buffer.
            set { m_min = value; }
        }

        public float max
        {
            get { return m_max + (fovBuf * fovScale); }
            set { m_max = value; }
        }
    }
}
