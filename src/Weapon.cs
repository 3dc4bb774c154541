/*
 * Plays one unit's weapon attack and reports the hit through the callback given to Init. Attack is
 * an iterator, so its body runs only when enumerated, for example as a coroutine. A ranged attack
 * waits for the "ranged_release" animation event, then either stretches a chain line from the bone
 * or throws a spinning projectile that reports the hit when its iTween path ends. Melee attacks
 * wait for the "hit" event, or hit at once without an animator. _OnHit destroys any projectile,
 * calls the callback and stops the looping sound.
 */
using UnityEngine;
using System.Collections;

public class Weapon : MonoBehaviour
{
	public struct TweenParams {
		public TweenParams(RuleSystem.Action action, GameObject projectile, Unit target) {
			_action = action;
			_projectile = projectile;
			_target = target;
		}
		
		public RuleSystem.Action _action;
		public GameObject _projectile;
		public Unit _target;
	}
	
	public delegate void WeaponEventDelegate(RuleSystem.Action action);
	WeaponEventDelegate onHit;
	
	public float _projectileSpeed = 3f;
	public float _projectileHeightGain = 0.3f;
	
	public string _projectileBone = "weapon";
	public GameObject _fx_ranged_release;
	public float _startOffset;
	
	TweenParams _localParams;
	bool _rangedRelease;

	public GameObject _projectile;
	public GameObject _weapon;
	public bool _rangedChain;
	
	AudioClip _loopingSound;
	
	public void Init (WeaponEventDelegate callback, PelvivioMecanimAnimator animator) {
		onHit = callback;
		
		// Chain weapons skip the held copy; their projectile is created for each attack instead.
		if (_projectile != null && animator != null && !_rangedChain) {
			_weapon = Object.Instantiate(_projectile);
			animator.Attach(_projectileBone, _weapon);
		}
	}
	
	public void Hide() {
		if (_weapon != null) {
			_weapon.SetActive(false);
		}
	}
	
	public void Show() {
		if (_weapon != null) {
			_weapon.SetActive(true);
		}
	}
	
	public IEnumerator Attack(RuleSystem.Action action, Unit target, PelvivioMecanimAnimator animator, bool ranged) {
		gameObject.SetActive(true);
		
		_localParams = new TweenParams(action, null, target);
		
		if (ranged) {
			animator.EventHandler.OnAnimationEvent += _OnRangedRelease;
			
			// The flag is polled each frame and cleared right after, so the next attack waits
			// again.
			while (!_rangedRelease) {
				yield return null;
			}
			_rangedRelease = false;
			
			if (_projectile != null) {
				Vector3[] path = null;
				Vector3 targetPos = target.transform.GetComponent<Collider>().bounds.center;
				
				GameObject projectile = Object.Instantiate(_projectile);
				
				if (_rangedChain) {
					animator.Attach(_projectileBone, projectile);
					projectile.transform.localPosition = Vector3.zero;
					projectile.transform.localRotation = new Quaternion(0f,0f, 0f, 1f);
					projectile.transform.localScale = Vector3.one;
					
					Vector3 bonePos = animator.GetBonePosition(_projectileBone);
					bonePos.y = 0.05f;
					// In bone space the chain runs along negative x. Its length is the distance
					// from the bone, lowered to y 0.05, to the target's collider centre.
					targetPos.x = -(targetPos - bonePos).magnitude;
					
					targetPos.y = 0;
					targetPos.z = 0;
				
				}
					
				path = new Vector3[2];
				path[0] = _rangedChain ? Vector3.zero : animator.GetBonePosition(_projectileBone);
				path[1] = targetPos;
					
				if (_rangedChain) {
					LineRenderer lr = projectile.GetComponent<LineRenderer>();
					Pelvivio.Debug.Assert(lr != null);
					
					lr.SetPosition(0, path[0]);
					lr.SetPosition(1, path[1]);
					// Only chain projectiles are stored here, so _OnHit from the "hit" event
					// destroys them. Thrown ones reach _OnHit through the tween's
					// oncompleteparams.
					_localParams._projectile = projectile;
					
					_loopingSound = AudioController.PlaySound("chains_attack_ranged_looped", SoundLoopType.Once, 1f);
				} else {
					_loopingSound = AudioController.PlaySound("bottles_throw_loop", SoundLoopType.Once, 1f);
					projectile.transform.position = path[0];
					
					Hashtable moveArgs = iTween.Hash("speed", _projectileSpeed, "orienttopath", false, "path", path, "easetype", "linear", "oncomplete", "_OnHit", "oncompletetarget", gameObject, "oncompleteparams", new TweenParams(action, projectile, target));
					
					iTween.MoveTo(projectile, moveArgs);
				
					Hashtable rotateArgs = iTween.Hash("speed", 360f, "z", 360f * 100, "looptype", "loop");
					iTween.RotateAdd(projectile, rotateArgs);
				}
				
			}
			
			if (_fx_ranged_release != null) {
				GameObject fx = Object.Instantiate(_fx_ranged_release);
				fx.transform.position = transform.GetComponent<Collider>().bounds.center;
				// The look point is the target mirrored through the weapon centre, so the effect
				// faces away from the target: centre (0,0,0) and target (1,0,0) give (-1,0,0).
				fx.transform.LookAt(2 * transform.GetComponent<Collider>().bounds.center - target.transform.GetComponent<Collider>().bounds.center);
			}
		}
		else if (animator != null) {
			animator.EventHandler.OnAnimationEvent += _OnAnimatedHit;
		}
		else {
			_OnHit(_localParams);
		}
	}
	
	void _OnRangedRelease(PelvivioAnimatorEventHandler event_handler, string anim_event, PelvivioAnimatorEventHandler.Event args) {
		if (anim_event == "ranged_release") {
			// Handlers unsubscribe on their first matching event so a later attack does not fire
			// them twice. Chain weapons then wait for "hit".
			event_handler.OnAnimationEvent -= _OnRangedRelease;
			if (_rangedChain) {
				event_handler.OnAnimationEvent += _OnAnimatedHit;
			}
			_rangedRelease = true;
		}
	}
	
	void _OnAnimatedHit(PelvivioAnimatorEventHandler event_handler, string anim_event, PelvivioAnimatorEventHandler.Event args) {
		if (anim_event == "hit") {
			event_handler.OnAnimationEvent -= _OnAnimatedHit;
			_OnHit(_localParams);
		}
	}
	
	void _OnHit(TweenParams parms) {
		if (parms._projectile != null) {
			GameObject.Destroy(parms._projectile, 0.1f);
		}
		
		if (onHit != null) {
			onHit(parms._action);
		}
		
		if (_loopingSound != null) {
			AudioController.StopSound(_loopingSound);
		}
	}
}
