/*
 * Drives an orthographic camera over a ground plane: the mouse wheel zooms, one touch drags, two
 * touches pinch-zoom around their midpoint, and with no input a requested glide plays or leftover
 * drag velocity coasts. Enabled cameras sit on a shared static stack whose top is the active
 * camera. LookAtPositionOnPlane sets static glide state that Update consumes. After input is
 * handled each frame, the point the view looks at on the ground is clamped into the static
 * Boundary.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PelvivioCamera : MonoBehaviour {
	/// <summary>
	/// Pushed on enable and popped on disable, so the most recently enabled camera is the active
	/// one.
	/// </summary>
	public static Stack<Camera> CameraStack 	           = new Stack<Camera>();
	public static readonly float MinOrthographic           = 0.75f;
	public static readonly float MaxOrthographic           = 7;
    public static readonly float BrawlStartOrthographic    = 3.5f;
	public static Bounds Boundary = new Bounds();
	
	public static Camera ActiveCamera {
		get {
			// Null when no camera is enabled, so the static helpers below need at least one
			// enabled camera.
			return CameraStack.Count > 0 ? CameraStack.Peek() : null;
		}
	}
	
	private bool _drag                              = false;
	private bool _zoom                              = false;
	private Vector3 _initialTouchPosition           = Vector3.zero;
	private Vector3 _initialCameraPosition          = Vector3.zero;
	private Vector3 _lastTouchPosition              = Vector3.zero;
	private Vector3 _deltaLast		                = Vector3.zero;
	private Vector3 _initialTouch0Position			= Vector3.zero;
	private Vector3 _initialTouch1Position			= Vector3.zero;
	private Vector3 _initialMidPointScreen			= Vector3.zero;
	private float _initialOrthographicSize 			= 0;
	private float _scrollDiff                       = 0;
	/// <summary>
	/// Scales the velocity taken from each drag step; with 1 the camera coasts at the full last
	/// step.
	/// </summary>
	private float _momentum                         = 1f;
	/// <summary>
	/// Velocity is multiplied by friction raised to the elapsed seconds, so with 0.01 it falls to a
	/// hundredth per second of coasting.
	/// </summary>
	private float _friction                         = 0.01f;
	private Vector3 _velocity                       = Vector3.zero;
	private GameObject _top;
	private GameObject _bottom;
	private GameObject _left;
	private GameObject _right;
	
	/// <summary>
	/// Static so a glide requested through the static helper is played by Update; the state is
	/// shared by every instance.
	/// </summary>
	private static bool ms_MoveTo = false;
	private static Vector3 ms_MoveToDisplacement = Vector3.zero;
	private static float ms_MoveToTime = 0;
	private static float ms_MoveToTimeLeft = 0;
	private static Vector3 ms_MoveToStartPosition = Vector3.zero;

	private void OnEnable() {
		CameraStack.Push(GetComponent<Camera>());
	}
	
	private void OnDisable() {
		// Pops cameras pushed after this one, stopping at the bottom entry, then pops one more; if
		// this camera is not on the stack the last remaining entry goes instead.
		while(CameraStack.Count > 1 && CameraStack.Peek() != GetComponent<Camera>()) {
			CameraStack.Pop();	
		}
		CameraStack.Pop();
	}

	void Start () {
		// 7 - 0.75 = 6.25, so one second of scrolling crosses the whole size range.
		_scrollDiff = MaxOrthographic - MinOrthographic;
		GetComponent<Camera>().backgroundColor = Color.black;
	}
			
	/// <summary>
	/// Returns the offset, within the horizontal plane at the point's height, from where the active
	/// camera's forward ray meets that plane to the point; zero when the ray misses.
	/// </summary>
	public static Vector3 GetLookAtDifFromPlane(Vector3 position) {
		Plane ground_plane = new Plane(Vector3.up, position);
		Transform transform = ActiveCamera.transform;
		Ray look_at_ray = new Ray(transform.position, transform.forward);
		float look_at_enter;
		if(ground_plane.Raycast(look_at_ray, out look_at_enter)) {
			Vector3 cam_intersect = look_at_ray.GetPoint(look_at_enter);
			return position - cam_intersect;
		} else {
			Debug.LogWarning("GetLookAtDifFromPlane raycast did not hit plane!");
			return Vector3.zero;
		}
	}
		
	public static void LookAtPositionOnPlane(Vector3 position, float blend_time=0.75f, bool keep_blend_time = false) {
		Transform transform = ActiveCamera.transform;
		Vector3 difference = GetLookAtDifFromPlane(position);
		if(difference != Vector3.zero) {
			// Restarts the timer unless asked to keep it; keeping reuses the remaining time, so a
			// retargeted glide ends when the earlier one would have.
			if(!keep_blend_time || !ms_MoveTo) {
				ms_MoveToTime = blend_time;
				ms_MoveToTimeLeft = ms_MoveToTime;
			} else {
				ms_MoveToTime = ms_MoveToTimeLeft;
			}

			ms_MoveToDisplacement = difference;
			// The displacement is added to the position at request time, so the glide ends with
			// the camera centred on the point.
			ms_MoveToStartPosition = transform.position;
			ms_MoveTo = true;
		}
	}

	private Vector3 TouchPositionToGroundPlanePosition(Vector3 touch_position) {
		// The screen point maps onto the camera's near plane; following the view direction from
		// there finds the matching ground point at height zero.
		Vector3 pos = GetComponent<Camera>().ScreenToWorldPoint(touch_position);
		Plane plane = new Plane(Vector3.up, Vector3.zero);
		Ray ray = new Ray(pos, GetComponent<Camera>().transform.forward);
		float rayDistance;
		
		if(plane.Raycast(ray, out rayDistance)) {
			return ray.GetPoint(rayDistance);
		}
		Debug.LogError("Camera is not looking at the ground plane!");
		return Vector3.zero;
	}
	
	void Update () {
		
		Camera cam = GetComponent<Camera>();
		// While time is paused a fixed thirtieth of a second is used, so zoom, glides and coasting
		// still advance.
		float delta_time = Time.timeScale > 0 ? Time.deltaTime : (1f / 30f);
        
		// While a modal is open no input, glide, coasting or boundary clamp runs.
		if(ModalActive.State)
			return;

        // Scrolling back shrinks the orthographic size, which zooms in, by delta time times the
        // full size range per frame.
        if(Input.GetAxis("Mouse ScrollWheel") < 0) {// back
            cam.orthographicSize = Mathf.Max(cam.orthographicSize - (delta_time * _scrollDiff), MinOrthographic);
        } else if(Input.GetAxis("Mouse ScrollWheel") > 0) { // forward
            cam.orthographicSize = Mathf.Min(cam.orthographicSize + (delta_time * _scrollDiff), MaxOrthographic);
        } else if(BrawlTouch.IsTouching()) {
			if(BrawlTouch.GetTouchCount() == 1) {
				_zoom = false;
				Vector3 currentTouchPosition = BrawlTouch.GetTouchPosition();
				if(!_drag) {
					// A drag starts only on the frame the primary button goes down and not over a
					// UI object, and it cancels any pending glide.
					if(!PelvivioUtils.IsInputOverGameObject() && Input.GetMouseButtonDown(0)) {
						_initialTouchPosition = currentTouchPosition;
						_initialCameraPosition = transform.position;
						_lastTouchPosition	= currentTouchPosition;
						_drag = true;
						ms_MoveTo = false;
					}
				} else {
					// Recomputed from the initial touch each frame rather than summed, so steps do
					// not drift; the camera moves opposite to the finger's ground movement,
					// keeping the touched ground point under the finger.
					Vector3 actualInitialTouchPosition = TouchPositionToGroundPlanePosition(_initialTouchPosition);
					Vector3 actualCurrentTouchPosition = TouchPositionToGroundPlanePosition(currentTouchPosition);
					Vector3 deltaPosition = actualCurrentTouchPosition - actualInitialTouchPosition;
					// Ground movement since the last frame, used only by Dragging.
					_deltaLast = TouchPositionToGroundPlanePosition(currentTouchPosition) - TouchPositionToGroundPlanePosition(_lastTouchPosition);
					_lastTouchPosition = currentTouchPosition;

					Vector3 finalPosition = _initialCameraPosition - deltaPosition;
		            // The step taken this frame is kept as velocity for coasting after release.
		            _velocity = (finalPosition - transform.position) * _momentum;
					transform.position = finalPosition;
				}
			} else {
				_drag = false;	
			}

			if(BrawlTouch.GetTouchCount() == 2) {
				_drag = false;
				Touch touch0 = Input.GetTouch(0);
				Touch touch1 = Input.GetTouch(1);
				if(!_zoom) {
					if(!PelvivioUtils.IsInputOverGameObject()) {
						_initialTouch0Position = touch0.position;
						_initialTouch1Position = touch1.position;
						_initialCameraPosition = transform.position;
						_initialOrthographicSize = GetComponent<Camera>().orthographicSize;
						_initialMidPointScreen = (touch0.position + touch1.position) / 2;
						_zoom = true;
					}
				} else {
					// Each pinch frame restarts from the state captured when the pinch began, so
					// the result depends only on the initial and current finger positions.
					transform.position = _initialCameraPosition;
					GetComponent<Camera>().orthographicSize = _initialOrthographicSize;
					
					//caculate scale factor (ratio primary to sec fingers now : ratio primary to sec fingers on start)
					float scaleFactor = BrawlTouch.GetScaleFactor(touch0.position, touch1.position, _initialTouch0Position, _initialTouch1Position);
					
					Vector2 midPointCurrent = (touch0.position + touch1.position) / 2;

					Vector3 midPointScreen = GetComponent<Camera>().ScreenToWorldPoint(_initialMidPointScreen);
					// The size is divided by the factor and clamped to 0.75 to 7; e.g. a start
					// size of 3.5 with a factor of 2 becomes 1.75.
					GetComponent<Camera>().orthographicSize = Mathf.Clamp(_initialOrthographicSize / scaleFactor, MinOrthographic, MaxOrthographic);
					Vector3 midPointScreenAfterCameraSizeChanged = GetComponent<Camera>().ScreenToWorldPoint(_initialMidPointScreen);
					// How far the world point under the initial midpoint slid because of the size
					// change; removing it keeps that point fixed, while vecInitialToCurrent pans
					// with the midpoint's movement.
					Vector2 vecInitialToAfter = midPointScreen - midPointScreenAfterCameraSizeChanged;
					Vector2 vecInitialToCurrent = GetComponent<Camera>().ScreenToWorldPoint(midPointCurrent) - GetComponent<Camera>().ScreenToWorldPoint(_initialMidPointScreen);
					Vector3 position = _initialCameraPosition;
					
					// Only x and y are corrected; z keeps the initial value.
					position.x -= vecInitialToCurrent.x - vecInitialToAfter.x;
					position.y -= vecInitialToCurrent.y - vecInitialToAfter.y;
					transform.position = position;   
				}
			} else {
				_zoom = false;
			}
		} else {

			if(ms_MoveTo) {
				ms_MoveToTimeLeft -= delta_time;
				
				// Fraction of the glide elapsed, e.g. 0.25 s into 0.75 s gives 1/3; at or past the
				// end it is forced to 1.
				float lerp_val = (ms_MoveToTime - ms_MoveToTimeLeft) / ms_MoveToTime;
				if(ms_MoveToTimeLeft <= 0) {
					ms_MoveTo = false;
					ms_MoveToTimeLeft = 0;
					lerp_val = 1;
				}
				
				Vector3 final_position = ms_MoveToStartPosition + (ms_MoveToDisplacement * lerp_val);
				
				// Moves a tenth of the remaining gap each frame, so the camera eases after the
				// interpolated point and trails it.
				_velocity = (final_position - transform.position) * _momentum * 0.1f;
				
				gameObject.transform.position += _velocity;
				// This damping is overwritten next frame while the glide continues, and only
				// carries over once it ends.
				_velocity *= Mathf.Pow(_friction, delta_time);
			} else {

				// With no touches the flags reset and any drag velocity keeps carrying the camera
				// while friction decays it.
				_drag = false;
				_zoom = false;

				transform.position += _velocity;
				_velocity *= Mathf.Pow(_friction, delta_time);

			}
		}
		
		{
			Vector3 forwards = transform.forward;
			Vector3 position = transform.position;

			// For a downward view, the forward ray is followed to height zero and that ground
			// point is clamped to the Boundary's x and z. The camera shifts by the same
			// correction, so the viewed point is what stays inside.
			if(forwards.y < 0) {
				//We are using an orthographic camera and the ground plane so we
				//should never be hitting the ground plane and be through it at the same time
				float position_y = -position.y;
				// Both values are negative above the ground, so the distance is positive; e.g.
				// height 10 with a forward y of -0.5 gives 20.
				float length_down = position_y / forwards.y;
				Vector3 to_plane = position + (length_down * forwards);

				Vector3 clamped = new Vector3();
				clamped.x = Mathf.Clamp(to_plane.x, Boundary.min.x, Boundary.max.x);
				clamped.y = 0;
				clamped.z = Mathf.Clamp(to_plane.z, Boundary.min.z, Boundary.max.z);

				Vector3 clamped_displacement = clamped - to_plane;

				transform.position = position + clamped_displacement;
			} else {
				// Otherwise the camera position itself is clamped in x and y, and z is left
				// unchanged.
				position.x = Mathf.Clamp(position.x, Boundary.min.x, Boundary.max.x);
				position.y = Mathf.Clamp(position.y, Boundary.min.y, Boundary.max.y);

				transform.position = position;
			}
		}
	}
	
	public bool Dragging() {
		// Counts as dragging only once the last frame's ground movement exceeds 0.1 units, so a
		// still finger is not reported.
		return _drag && _deltaLast.magnitude > 0.1;
	}
	
	public bool Zooming() {
		return _zoom;	
	}
}
