using UnityEngine;

public class Benchmark : MonoBehaviour {
  public float _updateInterval = 0.5F;
	 
	private float _accum= 0; // FPS accumulated over the interval
	private int _frames = 0; // Frames drawn over the interval
	private float _timeleft; // Left time for current interval

  public GameObject[] _chars;
  private int _nofChars;
	 
	// Use this for initialization
	void Start () {
    // All characters count as active at the start; "Less" turns them off from the end of the
    // array.
    _nofChars = _chars.Length;
    _timeleft = _updateInterval;
		Application.targetFrameRate = 60;
	}
	 
	// Update is called once per frame
	void Update  () {
		_timeleft -= Time.deltaTime;
    // Sums instantaneous FPS, scaled by timeScale, once per frame. Dividing by the frame count
    // gives a mean of the per-frame rates.
    _accum += Time.timeScale/Time.deltaTime;
    ++_frames;
  
		// Interval ended - update GUI text and start new interval
		if( _timeleft <= 0 ) {
			// display two fractional digits (f2 format)
      float fps = _accum/_frames;
			string format = string.Format("{0:F2}", fps);
      GetComponent<GUIText>().text = format;

      // Red below 10, yellow below 30, green otherwise.
      if ( fps < 10 ) {
        GetComponent<GUIText>().material.color = Color.red;
      }
      else if ( fps < 30 ) {
        GetComponent<GUIText>().material.color = Color.yellow;
      }
      else {
				GetComponent<GUIText>().material.color = Color.green;
      }

      _timeleft = _updateInterval;
			_accum = 0;
			_frames = 0;
		}
	}

  void OnGUI() {
    if ( GUI.Button(new Rect(0,0,20,20), "More") ) {
      // Characters are turned on in array order and never past the end.
      if ( _nofChars < _chars.Length ) {
        _chars[_nofChars++].SetActive(true);
      }
      Debug.Log(_nofChars);
    }

    if ( GUI.Button(new Rect(0,150,20,20), "Less") ) {
      if ( _nofChars > 0 ) {
        _chars[--_nofChars].SetActive(false);
      }
    }
  }
}
