/*
 * Every period seconds, picks a random integer from 0 to 99. It writes that value to the
 * Animator's random parameter when the controller has one.
 */
using UnityEngine;

public class random_idle : MonoBehaviour {
	private Animator anim;
	public int random;
	public float time;
	private float nextActionTime=0.0f;
	public float period=0.1f;
	
	// Use this for initialization
	void Start () {
		anim=GetComponent<Animator>();
		random=0;
	}
	private bool hasParameter(string name)
 	{
     	foreach(AnimatorControllerParameter param in anim.parameters)
      	{
          	if(param.name.Equals(name))
          	{
              	return true;
          	}
      	}
     	return false;
  	}

	// Update is called once per frame
	void Update () {
			if (Time.time > nextActionTime ) {
				// Advancing by period rather than resetting to Time.time keeps a fixed schedule;
				// after a long frame it catches up one step per frame.
				nextActionTime += period;
				random=Random.Range(0,100);
				if (hasParameter("random")) {
					anim.SetInteger("random", random);
				}
			}
	}
}
