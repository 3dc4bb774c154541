/*
 * Drives one board unit: Awake builds its health bar and tile marker, hooks animator events and a
 * Weapon, and subscribes to menu messages that OnDestroy unsubscribes. Attack asks RuleSystem for
 * an action, starts the weapon coroutine and animator trigger, and the weapon later calls back
 * OnHit. OnHit computes damage for every unit in the action, plays effects, handles exploding
 * units and knock-back, then records the damage through the player model or directly. Health
 * changes come back through two static observers bound in SetUnitType; they set the bar and
 * re-enable Update, which eases the delayed bar, counts down the regen timer and disables itself
 * when idle.
 */
using System;
using System.Collections.Generic;

using Pelvivio;
using Pelvivio.Extensions;

using UnityEngine;
using UnityEngine.UI;

public class Unit : NaviUnit
{
	/// <summary>
	/// Move actions restored by Reset and SetUnitType; the value reaches the animator through
	/// _currentMoveActions.
	/// </summary>
	public const int MaxActions = 1;

	/// <summary>
	/// Compared with Brawl.PlayerId values: it picks the bar colour, decides friend or foe in
	/// CanHeal and CanAttack, enables the exploding path in OnHit and chooses where damage is
	/// recorded.
	/// </summary>
	public int playerSide;

	GameObject	m_healthRegenTimer;
	/// <summary>
	/// Health ratio the delayed bar eases toward in Update; starts at 1, a full bar.
	/// </summary>
	float m_TargetHealth = 1;

	/// <summary>
	/// Static, so the prefab is loaded once and shared by every unit.
	/// </summary>
	static GameObject	m_HealthGUIPrefab;
	GameObject	m_HealthGUI;
	GameObject	m_HealthBar;
	Image	m_HealthSlider;
	Image	m_HealthSliderDelayed;
	/// <summary>
	/// Seconds before the delayed bar starts catching up; set to 0.5 on each health change.
	/// </summary>
	float	m_HeathSliderDelayedTimer;
	/// <summary>
	/// Seconds the bar keeps animating; set to 3 on each health change and cleared by
	/// SetHealthbarStaticValue. Update stays enabled while it is positive.
	/// </summary>
	float	m_HeathSliderActiveTimer;

	GameObject	m_TileMarker;
	/// <summary>
	/// Visibility saved by HideHealthBar for RestoreHealthBar; it starts false, so a restore
	/// without an earlier hide leaves the bar hidden.
	/// </summary>
	bool		m_PreviousHealthbarStatus;

	public bool	m_InHitReact;

	public Vector3 targetingOffset = Vector3.zero;

	/// <summary>
	/// Countdown to the next regen refresh; Update refreshes at zero and sets it back to 1, so the
	/// timer text changes about once a second.
	/// </summary>
	float m_regenTimerTime = 0f;

	public bool _totalHealthCounted;
	public CrewMemberInstance	_unitType;

	public bool				_hasAttackMove = true;
	/// <summary>
	/// For EXPLOSIONS-side units, the number of damaging hits before OnHit forces health to 1;
	/// after the first such hit _explosionPrimed is set and OnHit stops recording damage for the
	/// unit.
	/// </summary>
	public int				_explosionPriming = 1;
	public bool				_explosionPrimed = false;
	
	int	_actions;

	GameObject _primeEffect;
	GameObject m_regenHolder;

	PelvivioMecanimAnimator	_animator;
	Weapon				weapon;
	public GameObject[]	_physicalHitEffects;
	public GameObject[]	_bladeHitEffects;
	public GameObject[]	_electricHitEffects;
	public GameObject[]	_electricAoeEffects;
	public GameObject[]	_destroyEffects;
	/// <summary>
	/// Makes the explosion in OnHit run at most once per unit.
	/// </summary>
	bool _isExploding = false;

	public GameObject[] _explosionPrimeEffects;

	public void		ShowHealthBar() {
		if ( m_HealthBar != null ) {
			m_HealthBar.SetActive(true);
		}
	}
	public void		HideHealthBar() {
		if ( m_HealthBar != null ) {
			m_PreviousHealthbarStatus = m_HealthBar.gameObject.activeInHierarchy;
			m_HealthBar.SetActive(false);
		}
	}

	public void		RestoreHealthBar() {
		if ( m_HealthBar != null ) {
			m_HealthBar.SetActive(m_PreviousHealthbarStatus);
		}
	}

	public void ResetAnimationToIdle() {
		_animator._animator.SetBool("over_hole", false);
		_animator._animator.SetTrigger("reset_to_idle");
	}

	readonly int AnimState_Fall_Hole = Animator.StringToHash("Base Layer.fall_hole");
	readonly int AnimState_Knockout = Animator.StringToHash("Base Layer.knockout");
	readonly int AnimState_AttackMelee = Animator.StringToHash("Base Layer.attack_melee");
	readonly int AnimState_AttackRanged = Animator.StringToHash("Base Layer.attack_ranged");
	readonly int AnimState_Hitreact = Animator.StringToHash("Base Layer.hitreact");

	/// <summary>
	/// The setter mirrors each change into the animator's "move_count" integer, so the animator
	/// always sees the current count.
	/// </summary>
	public int		_currentMoveActions {
		get {
			return _actions;
		}
		set {
			_actions = value;
			if ( _animator != null && _animator._animator != null ) {
				_animator._animator.SetInteger("move_count", _actions);
			}
		}
	}

	public void SetCharacterMarkerColor(Color col) {
		if ( null != m_TileMarker ) {
			m_TileMarker.GetComponent<Renderer>().material.color = col;
		}
	}

	public void ShowCharacterMarker() {
		if ( null != m_TileMarker ) {
			m_TileMarker.GetComponent<TileMarker>().Show(transform.position);
		}
	}

	public void StartPulseCharacterMarker() {
		if ( null != m_TileMarker ) {
			m_TileMarker.GetComponent<TileMarker>().StartPulse();
		}
	}

	public void StopPulseCharacterMarker() {
		if ( null != m_TileMarker ) {
			m_TileMarker.GetComponent<TileMarker>().StopPulse();
		}
	}

	public void HideCharacterMarker() {
		if ( null != m_TileMarker ) {
			m_TileMarker.GetComponent<TileMarker>().Hide();
		}
	}

	#region messages

	void _OnShopGuiEnabled(Dictionary<string, Messaging.MessageData> args) {
	}

	void _OnShopGuiDisabled(Dictionary<string, Messaging.MessageData> args) {
	}

	void _OnConfigCharacterPicked(Dictionary<string, Messaging.MessageData> args) {
		AudioMessage("picked");
	}

	void _OnDeployMenuOpen(Dictionary<string, Messaging.MessageData> args) {
		if (m_healthRegenTimer != null) {
			m_healthRegenTimer.SetActive(false);
		}
	}

	void _OnDeployMenuClosed(Dictionary<string, Messaging.MessageData> args) {
		// Crew data is looked up by this GameObject's name, so the name must match the crew
		// member's key.
		CrewMemberInstance cm = Player.GetCrewMember(name);

		if (cm != null && cm.Health.HealthRatio < 1 && m_healthRegenTimer != null) {
			m_healthRegenTimer.SetActive(true);
		}
	}

	void _OnEnterConfigState(Dictionary<string, Messaging.MessageData> args) {
		// Unity's overloaded comparison makes a destroyed unit equal null, so a late message only
		// logs a warning.
		if (this != null) {
			CrewMemberInstance cm = Player.GetCrewMember(name);
			if (cm != null) {
				float currentHealth = cm.Health.HealthRatio;
				if (currentHealth < 1) {
					m_regenTimerTime = 0;
					// Turns Update back on, and resetting m_regenTimerTime makes the next frame
					// refresh at once.
					enabled = true;
				}
			}
		} else {
			Debug.LogWarning("_OnEnterConfigState called with no unit!?");
		}
	}
	#endregion messages

	void Awake()
	{
		Pelvivio.Messaging.RegisterMessage("ConfigCrewSpawned", _OnEnterConfigState);
		Pelvivio.Messaging.RegisterMessage("ShopGuiEnabled", _OnShopGuiEnabled);
		Pelvivio.Messaging.RegisterMessage("ShopGuiDisabled", _OnShopGuiDisabled);
		// The namespaced name is built from this gameObject, so only messages aimed at this unit
		// arrive; OnDestroy rebuilds the same name to deregister.
		Pelvivio.Messaging.RegisterMessage(Pelvivio.Messaging.CreateNamespacedMessage(gameObject, "local::config_character_picked"), _OnConfigCharacterPicked);

		Pelvivio.Messaging.RegisterMessage("DeployMenuOpen", _OnDeployMenuOpen);
		Pelvivio.Messaging.RegisterMessage("DeployMenuClosed", _OnDeployMenuClosed);

		m_healthRegenTimer = null;

		// Without a "mesh" child there is no animator, bar or marker; the bar and marker helpers
		// null-check these fields.
		if (transform.FindChild("mesh")) {
			_animator = transform.FindChild("mesh").GetComponent<PelvivioMecanimAnimator>();

			if(_animator != null)
			{
				_animator.EventHandler.OnAnimationEvent += _OnAnimationEvent;
				_animator.EventHandler.OnAnimationCompletedEvent += _OnAnimationCompletedEvent;
			}
	
			if ( m_HealthGUIPrefab == null ) {
				m_HealthGUIPrefab = Resources.Load<GameObject>("healthbar_holder");
			}
			// Only PLAYER1 and ENEMY units get a health bar, and playerSide is read here, so a
			// side set after Awake does not create one.
			m_HealthGUI = ( playerSide == (int) Brawl.PlayerId.PLAYER1 || playerSide == (int) Brawl.PlayerId.ENEMY ) ? GameObject.Instantiate(m_HealthGUIPrefab) : null;
			if ( m_HealthGUI != null ) {
				m_HealthGUI.name = "healthbar_holder";
				m_HealthGUI.transform.SetParent(transform);
				m_HealthBar = m_HealthGUI.transform.FindChild("healthbar").gameObject;
				// PLAYER1 shows the blue bar and every other side the red one; the unused colour
				// is turned off below.
				string	barName = ( playerSide == (int) Brawl.PlayerId.PLAYER1 )? "bar_blue" : "bar_red";
				string  offBar = (playerSide == (int)Brawl.PlayerId.PLAYER1) ? "bar_red" : "bar_blue";
				m_HealthSlider = m_HealthBar.transform.FindChild(barName).GetComponent<Image>();
				m_HealthSlider.gameObject.SetActive(true);
				m_HealthBar.transform.FindChild(offBar).gameObject.SetActive(false);
				m_HealthSliderDelayed = m_HealthBar.transform.FindChild("bar_delayed").GetComponent<Image>();
				m_HealthBar.SetActive(true);
			}

			// The marker stays hidden until ShowCharacterMarker places it at the unit's position.
			m_TileMarker = Instantiate(Resources.Load("singleTileMarker")) as GameObject;
			m_TileMarker.transform.SetParent(transform);
			m_TileMarker.GetComponent<TileMarker>().Hide();
		}

		weapon = gameObject.GetComponent<Weapon>();
		// OnHit is handed to the weapon as its hit callback, which is how damage reaches OnHit
		// after Attack starts the weapon coroutine.
		if ( weapon != null ) weapon.Init(new Weapon.WeaponEventDelegate(OnHit), _animator);
		if ( weapon != null ) weapon.Show();
	}

	void _OnAnimationEvent(PelvivioAnimatorEventHandler event_handler, string anim_event, PelvivioAnimatorEventHandler.Event args)
	{
		switch(anim_event)
		{
		case "weapon_hide"		:	 weapon.Hide(); break;
		case "weapon_show"		:	 weapon.Show(); break;
		// Forwards the animation's hit-react moment to whoever supplied the unit event callback.
		case "hitreact"			:	 onUnitEvent(this, Brawl.EventCode.HITREACT); break;
		default					:	 Debug.Log("Unhandled event: " + anim_event); break;
		}
	}

	void _OnAnimationCompletedEvent(PelvivioAnimatorEventHandler event_handler, string anim_event, PelvivioAnimatorEventHandler.Event args)
	{
		switch(anim_event)
		{
		// The end of the hitreact clip closes the UnitHitreactStart/UnitHitreactStop pair.
		case "hitreact"				: Pelvivio.Messaging.SendMessage("UnitHitreactStop"); break;
		}
	}

	public void SetUnitType(CrewMemberInstance instance)
	{
		_unitType = instance;
		// Context is set so the static observers can cast it back to this unit; both observers run
		// on every CurrentHealth change.
		_unitType.Health.CurrentHealth.AddObserver(DisplayHealthChangeIndicator);
		_unitType.Health.CurrentHealth.AddObserver(HealthAnimParamCallback);
		_unitType.Health.CurrentHealth.Context = this;
		_unitType.Health.Heal(0);
		_currentMoveActions = MaxActions;
	}

	public void DestroyExplosionPrimeEffect() {
		if ( _primeEffect != null ) {
			Destroy(_primeEffect);
			_primeEffect = null;
		}
	}

	void OnDestroy()
	{
		// Marker and GUI are removed explicitly together with the prime effect, and the
		// deregistrations below match Awake one for one.
		Destroy(m_TileMarker);
		Destroy(m_HealthGUI);
		DestroyExplosionPrimeEffect();

		Pelvivio.Messaging.DeRegisterMessage("ConfigCrewSpawned", _OnEnterConfigState);
		Pelvivio.Messaging.DeRegisterMessage("ShopGuiEnabled", _OnShopGuiEnabled);
		Pelvivio.Messaging.DeRegisterMessage("ShopGuiDisabled", _OnShopGuiDisabled);
		Pelvivio.Messaging.DeRegisterMessage(Pelvivio.Messaging.CreateNamespacedMessage(gameObject, "local::config_character_picked"), _OnConfigCharacterPicked);

		Pelvivio.Messaging.DeRegisterMessage("DeployMenuOpen", _OnDeployMenuOpen);
		Pelvivio.Messaging.DeRegisterMessage("DeployMenuClosed", _OnDeployMenuClosed);
	}

	public override void	Init( UnitEventDelegate callback )
	{
		base.Init(callback);
		// Reset runs after the base init, so the move count and attack flag start fresh.
		Reset();
		
	}

	public void Reset()
	{
		_currentMoveActions	= MaxActions; 
		
		_hasAttackMove		= true; 

		m_InHitReact		= false;
	}

	public bool CanHeal(Unit target)
	{
		// Healing needs the same side, a different node and range under the current layout; unlike
		// CanAttack, no attack layout is swapped in.
		if (target.playerSide != playerSide) { return false; }
		if (node.units.Contains(target))     { return false; }
		if (!node.IsInRange(target.node, _unitType.AttackRange)) { return false; }

		return true;
	}

	public void SwitchMapLayout(MapNav.TilesLayout layout) {
		if ( node != null && node.mapnav.tilesLayout != layout ) {
			node.mapnav.tilesLayout = layout;
		}
	}

	public bool IsInHole() {
		// Bit test: true only if the node's mask has the Hole flag.
		return ( node.tileTypeMask & TileNode.TileType.Hole ) == TileNode.TileType.Hole;
	}

	public bool CanAttack(Unit target, bool explosion = false)
	{
		if (!_hasAttackMove) { return false; }
		// An explosion skips the side, range and target-state checks but still needs
		// _hasAttackMove.
		if ( explosion ) { return true; }

		// The attack layout is swapped in for the range check and the previous layout put back
		// afterwards, whether the target is on the same side, on the same node, out of range or not.
		MapNav.TilesLayout currentLayout = node.mapnav.tilesLayout;
		SwitchMapLayout(_unitType.AttackLayout);

		bool in_reach = target.playerSide != playerSide && !node.units.Contains(target) && node.IsInRange(target.node, _unitType.AttackRange);

		SwitchMapLayout(currentLayout);
		if (!in_reach) { return false; }

		// Even in reach, a target in a hole, mid fall or knockout, or with no health cannot be
		// attacked.
		return !target.IsInHole() && !target.IsWaitingForDeath() && target._unitType.Health.IsAlive;
	}

	public bool IsWaitingForDeath() {
		bool hitreact = false;
		PelvivioMecanimAnimator	animator = _animator;
		if ( animator != null )
		{
			AnimatorStateInfo state = animator._animator.GetCurrentAnimatorStateInfo(0);
			// normalizedTime is at most 1 during the first play of the clip, so the unit counts as
			// dying only until that play ends.
			if ( state.fullPathHash == AnimState_Fall_Hole || state.fullPathHash == AnimState_Knockout ) {
				hitreact = state.normalizedTime <= 1.0f;
			}
		}
		return hitreact;
	}

	public bool IsInHitreact() {
		bool hitreact = false;
		PelvivioMecanimAnimator	animator = _animator;
		if ( animator != null )
		{
			AnimatorStateInfo state = animator._animator.GetCurrentAnimatorStateInfo(0);
			// Same first-play test, used for the hitreact state only.
			if ( state.fullPathHash == AnimState_Hitreact && state.normalizedTime <= 1.0f ) {
				hitreact = true;
			}
		}
		return hitreact;
	}

	public bool IsFighting() {
		bool fighting = false;
		PelvivioMecanimAnimator	animator = _animator;
		if ( animator != null )
		{
			AnimatorStateInfo state = animator._animator.GetCurrentAnimatorStateInfo(0);
			fighting = state.fullPathHash == AnimState_AttackMelee || state.fullPathHash == AnimState_AttackRanged;
		}
		return fighting;
	}

	void _OnCompleteDisplacement(TileNode target) {
		// Landing on a hole sets over_hole, which ResetAnimationToIdle clears.
		if ( ( target.tileTypeMask & TileNode.TileType.Hole ) == TileNode.TileType.Hole ) {
			_animator._animator.SetBool("over_hole", true);
			AudioMessage("fall_hole");
		}
		Messaging.SendMessage("UnitHitreactStop");
	}

	void HitTo(TileNode target)
	{
		// iTween moves at speed 1 and calls _OnCompleteDisplacement on this object with the target
		// node when it arrives.
		var hashtable = iTween.Hash ("speed", 1.0f, "easetype", "easeinoutquad",
			"position", target.transform.position, "oncomplete", "_OnCompleteDisplacement", "oncompleteparams", target);
		if(node != null)
		{
			// The node link changes before the tween starts, so board queries see the new tile
			// while the unit is still sliding.
			_previousNode = node;
			LinkWith(target);
		}
		iTween.MoveTo(gameObject, hashtable);
		HideCharacterMarker();
		// Paired with the UnitHitreactStop sent from _OnCompleteDisplacement.
		Messaging.SendMessage("UnitHitreactStart");

		if (name.Contains("crate") || name.Contains("barrel")) {
			AudioController.PlaySound("crate_pull");
		}
	}

	public bool Attack(Unit target, bool explosion = false)
	{
		// A null action means the rules refuse the attack; nothing plays and the method returns
		// false.
		RuleSystem.Action action = RuleSystem.ApplyRules(this, target, explosion);
		if(action != null)
		{
			// Ranged needs AttackRange above 1 and a squared distance above 2. For example, nodes
			// 1 apart on both axes give 1+1=2, a melee hit; nodes 2 apart on one axis give 4, a
			// ranged one.
			bool rangedAttack = ( _unitType.AttackRange > 1 &&  ( node.transform.position - target.node.transform.position ).sqrMagnitude > 2.0f );
			string trigger = rangedAttack ? "attack_ranged" : "attack";

			if (weapon != null)
			{
				// The weapon coroutine later reports the hit through OnHit.
				StartCoroutine(weapon.Attack(action, target, _animator, rangedAttack));

				onUnitEvent(this, Brawl.EventCode.BEGIN_ATTACK);
			}

			if(_animator != null)
			{
				if ( _animator != null ) {
					_animator._animator.SetTrigger(trigger);
				}

				AudioMessage(trigger);
			}
		
			return true;
		}
		return false;
	}

	public static void HealthAnimParamCallback(object context, int previous_value, int new_value)
	{
		Unit unit = context as Unit;
		if ( unit != null && unit._animator != null && unit._animator._animator != null )
		{
			// The animator receives the ratio read from the unit's health, not the two values
			// passed in.
			unit._animator._animator.SetFloat("health_ratio", unit._unitType.Health.HealthRatio);
			if(previous_value == 0 && new_value > 0)
			{
				Debug.Log("I am the resurrection, and I am alive!");
			}
		}
	}

	public bool		TeleportTo( TileNode targetNode ) {
		// The previous node is kept before InitResourceUnit moves the unit onto targetNode.
		_previousNode = node;
		// Stopping the tween ends any knock-back slide; if a hitreact is playing, its stop message
		// is sent here and the knockout trigger cleared.
		iTween.Stop(gameObject);
		if ( IsInHitreact() ) {
			Pelvivio.Messaging.SendMessage("UnitHitreactStop");
			_animator._animator.ResetTrigger("hit_knocked_out");
		}
		InitResourceUnit( gameObject, mapnav, targetNode );
		ResetAnimationToIdle();

		return true;
	}

	public static void DisplayHealthChangeIndicator(object context, int previous_value, int new_value)
	{
		Unit unit = context as Unit;
		if ( unit != null )
		{
			// The indicator gets the signed change, for example 50 to 43 sends -7; the timers
			// below reset even when nothing changed.
			if (previous_value != new_value) {
				Pelvivio.Messaging.SendMessage("UnitDamageIndicatorTarget", new DamageIndicatorArguments<int, Transform>(new_value - previous_value, unit.transform));
			}
			unit.m_HeathSliderActiveTimer = 3.0f;
			unit.m_HeathSliderDelayedTimer = 0.5f;
			// Re-enabling the unit lets Update animate the delayed bar.
			unit.enabled = true;
			float	ratio = unit._unitType.Health.HealthRatio;
			unit.m_TargetHealth = ratio;
			if ( null != unit.m_HealthSlider ) {
				unit.m_HealthSlider.fillAmount = ratio;
			 }

			// Reaching exact full health hides the regen display.
			bool fullHealth = unit._unitType.Health.HealthExact == unit._unitType.Health.HealthMax; 
			if( fullHealth && unit.m_regenHolder != null)
			{
				unit.m_regenHolder.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Sets both bars to one value and stops the animation, so the delayed bar jumps instead of
	/// easing.
	/// </summary>
	void	SetHealthbarStaticValue( float new_value )
	{
		if ( m_HealthSlider != null ) {
			m_HealthSliderDelayed.fillAmount = new_value;
			m_HealthSlider.fillAmount = new_value;
			m_HeathSliderActiveTimer = 0.0f;
		}
	}
	public void SetHealthBarPulseEnabled(bool enabled) {
		if ( m_HealthSlider != null ) {
			ImageColorPulse pulse = m_HealthSlider.GetComponent<ImageColorPulse>();
			if (pulse)
				pulse.SetPulseEnabled(enabled);
		}
	}

	void Update()
	{
		// With no bar animation left and no regen timer, the component disables itself until a
		// health change or config message enables it.
		if ( m_HeathSliderActiveTimer > 0 || m_healthRegenTimer != null ) 
		{
			if (m_HeathSliderActiveTimer > 0 ) {
				m_HeathSliderActiveTimer -= Time.deltaTime;
				if ( m_HealthSliderDelayed != null ) {
					if (m_HeathSliderDelayedTimer > 0) {
						m_HeathSliderDelayedTimer -= Time.deltaTime;
					}
					else {
						// Moves a fifth of the remaining gap each frame, so the speed depends on
						// frame rate: from 1.0 toward 0.5 it reads 0.9, then 0.82, and so on.
						m_HealthSliderDelayed.fillAmount = Mathf.Lerp(m_HealthSliderDelayed.fillAmount, m_TargetHealth, 0.2f);
					}
				}
			}

			if (m_healthRegenTimer != null) {
				if (m_regenTimerTime > 0) {
					m_regenTimerTime -= Time.deltaTime;
				}
				else {
					CrewMemberInstance cm = Player.GetCrewMember(name);
					if (cm != null) {
						DateTime now = PelvivioMetrics.GetUtcTimeTruncated();
						TimeSpan tm = now.Subtract(cm.LastUpdateTime);
						// Example with max 100, current 40, regen amount 5 and regen time 60: 60
						// to restore is 12 steps, so 720 seconds; after 100 seconds timeLeft is
						// 620, and health regained is 100*5/60, rounded to 8.
						int totalHealthToRestore = cm.Health.HealthMax - cm.Health.HealthExact;
						float totalTimeToRestore = (float)totalHealthToRestore / Configure.ConfigValues.HealthRegenAmount;
						int timeLeft = Mathf.RoundToInt(totalTimeToRestore * Configure.ConfigValues.HealthRegenTime) - (int)tm.TotalSeconds;
						int health = Mathf.RoundToInt((int)tm.TotalSeconds * Configure.ConfigValues.HealthRegenAmount / Configure.ConfigValues.HealthRegenTime);

						if (timeLeft > 0) {
							// Integer division and modulo split the seconds: 620 gives 10 and 20,
							// shown as "10:20".
							int minutes = Mathf.RoundToInt(timeLeft/60);
							int seconds = Mathf.RoundToInt(timeLeft%60);
							string minutesString = minutes < 10 ? "0" + minutes.ToString() : minutes.ToString();
							string secondsString = seconds < 10 ? "0" + seconds.ToString() : seconds.ToString();
							string currentText = minutesString + ":" + secondsString;
							// Shown ratio is (40+8)/100 = 0.48 in the example, capped at 1.
							float currentHealth = Mathf.Min((float)(cm.Health.HealthExact + health) / cm.Health.HealthMax, 1.0f);
							SetHealthbarStaticValue(currentHealth);
							m_healthRegenTimer.transform.FindChild("container/time").GetComponent<PelvivioGUIText>().text = currentText;
							m_healthRegenTimer.transform.FindChild("container/healthbar/bar").GetComponent<Image>().fillAmount = currentHealth;
							m_regenTimerTime = 1f;
						}
						else {
							// When no time is left, the regen display is hidden.
							m_regenHolder.SetActive(false);
						}
					}
				}
			}
		} 
		else {
			enabled = false;
		}		
	}

	GameObject PlayRandomEffect( GameObject[] effects, GameObject position  ) {
		if ( effects.Length > 0 ) {
			// Picks one prefab at random; an empty array yields null and no effect.
			System.Random rnd = new System.Random();
			GameObject effect = GameObject.Instantiate(effects[rnd.Next(effects.Length)]);
			if ( position != null  ) effect.transform.position = position.transform.position;
			return effect;
		}
		return null;
	}

	public void OnHit(RuleSystem.Action action)
	{
		if (onUnitEvent != null)
		{
			onUnitEvent(this, Brawl.EventCode.ATTACK);
		}

		float multiplier = 1.0f;
		bool firstTarget = true;
		foreach(Unit unit in action.units )
		{
			float variance = 0.5f;

			// Example: physical 10, electrical 0, aggressor at half health: 0.5*0.5*10 + 0.5*10 =
			// 7.5, floored to 7. A healthy aggressor deals the full 10.
			float dmg = action.physicalAction + action.electricalAction;

			float healthFactor = 1.0f;
			if(action.aggressorUnit != null)
			{
				healthFactor = action.aggressorUnit._unitType.Health.HealthRatio; 
			}
			dmg = healthFactor * variance * dmg  + (1.0f - variance) * dmg;

			dmg *= multiplier;
			// In a spread chain each later target takes 0.1 less of the multiplier: 1.0, 0.9, 0.8
			// and so on.
			if(action.spreadChain) { multiplier -= 0.1f; }

			int damage = (int)Mathf.Floor(dmg);
			// newHealth is worked out before the damage is recorded at the end of the loop; it
			// only decides knockout and effects.
			int newHealth = unit._unitType.Health.HealthExact - damage;

			if( damage != 0 )
			{
				// Only the first damaged target gets the direct hit effects; later ones get just
				// the electric area effect.
				if(firstTarget)
				{
					if ( action.physicalAction != 0 ) {
						PlayRandomEffect((action.aggressor != null && action.aggressor == "blades") ? unit._bladeHitEffects : unit._physicalHitEffects, unit.gameObject);
					}

					if ( action.electricalAction != 0 ) {
						PlayRandomEffect( unit._electricHitEffects, unit.gameObject );
					}
					firstTarget = false;
				}
				else
				{
					if ( action.electricalAction != 0 ) {
						PlayRandomEffect( unit._electricAoeEffects, unit.gameObject );
					}
				}

				if(unit.onUnitEvent != null)
				{
					unit.onUnitEvent(unit, Brawl.EventCode.ATTACKED);

					if(unit.playerSide == (int)Brawl.PlayerId.EXPLOSIONS)
					{
						// Each damaging hit lowers the priming count; at zero or below the unit's
						// health is forced to 1.
						--unit._explosionPriming;
						if(unit._explosionPriming <= 0)
						{
							unit._unitType.Health.CurrentHealth.Value = 1;
						}
						unit._explosionPrimed = true;

						if(_primeEffect == null)
						{
							_primeEffect = PlayRandomEffect( unit._explosionPrimeEffects, null );

							if (_primeEffect != null)
							{
								Transform fx = unit.gameObject.transform.FindChild("fx_position");
								if (fx == null) fx = unit.gameObject.transform;

								_primeEffect.transform.parent = fx;
								_primeEffect.transform.position = Vector3.zero;
								_primeEffect.transform.localPosition = Vector3.zero;
							}
						}
					}

					// A knock-back onto a hole counts as a knockout even when health stays above
					// zero.
					bool falling = action.displacementNode != null && ( action.displacementNode.tileTypeMask & TileNode.TileType.Hole ) == TileNode.TileType.Hole;
					if( newHealth <= 0 || falling )
					{
						PlayRandomEffect(unit._destroyEffects, unit.gameObject);

						// An exploding unit that falls does not detonate.
						if (unit.playerSide == (int)Brawl.PlayerId.EXPLOSIONS && falling == false && unit._isExploding == false)
						{
							unit._isExploding = true;

							// kaboom!
							MapNav.TilesLayout currentLayout = unit.node.mapnav.tilesLayout;
							unit.SwitchMapLayout(unit._unitType.AttackLayout);
	
							List<Unit>  unitsToAttack = new List<Unit>();
							// Collects the first unit on each linked node under the attack layout,
							// then attacks each one as an explosion before restoring the layout.
							foreach(TileNode node in unit.node.nodeLinks)
							{
								if(node != null && node.units.Count > 0 && (node.units[0] as Unit)._unitType != null )
								{
									unitsToAttack.Add((node.units[0] as Unit));
								}
							}

							foreach(Unit u in unitsToAttack)
							{
								unit.Attack(u, true /*explosion*/);
							}
							unit.SwitchMapLayout(currentLayout);

							Messaging.SendMessage("BigBadaBoom");
							Messaging.SendMessage("ShakeCamera");
							
							// The exploded unit is deactivated rather than destroyed.
							unit.gameObject.SetActive(false);
						}

						onUnitEvent(unit, Brawl.EventCode.KNOCKED_OUT);
					}

					if(unit._animator)
					{
						AudioMessage("punch_hit");

						// Surviving targets play hit and hitreact; others play the knockout
						// trigger and sound.
						if(newHealth > 0)
						{
							if ( unit._animator != null ) {
								unit._animator._animator.SetTrigger("hit");
							}
							unit.AudioMessage("hitreact");
						}

						else 
						{
							unit.AudioMessage("knockout");
							if ( unit._animator != null ) {
								unit._animator._animator.SetTrigger("hit_knocked_out");
							}
						}
					}
				}
			}

			// Knock-back applies even when the hit did no damage.
			if(action.displacementNode != null)
			{
				unit.HitTo(action.displacementNode);
			}

			// PLAYER1 damage goes through the user model action; other sides lose health directly.
			// Primed explosives skip both.
			if (!unit._explosionPrimed)
			{
				if (unit.playerSide == (int)Brawl.PlayerId.PLAYER1)
				{
					Player.ApplyUserUpdateAction(new UserModelActions.TakeDamage(unit._unitType.Id, damage));
				}
				else
				{
					unit._unitType.Health.InflictDamage(damage);
				}
			}
		}
	}

	protected override void OnMovementDelayed()
	{
	}

	public void OnUnPicked() {
		if ( _animator != null ) _animator._animator.SetBool("is_selected", false);
	}

	public void OnPicked(bool skipAudio = false)
	{
		if ( _animator != null )
		{
			_animator._animator.SetTrigger("picked");
			_animator._animator.SetBool("is_selected", true);
		}
	}

	protected override void OnMovementStopped()
	{
		if(_animator != null)
		{
			_animator._animator.SetBool("walking", false);
		}
		
		string unitNameString = this.gameObject.name;
		// The walk loop is stopped by the same "<name>_walk" key that AudioMessage("walk") builds.
		AudioController.ACInstance.stopWalkLoop(unitNameString + "_walk");
	}

	protected override void OnMovementStarted()
	{
		AudioMessage("picked");
		AudioMessage("walk");
		if(_animator != null)
		{
			_animator._animator.SetBool("walking", true);
		}
	}
	
	public void setFloatOnMaterials(string name, float value)
	{
		Renderer[] rends = GetComponentsInChildren<Renderer>();
		foreach(Renderer rend in rends)
		{
			// Accessing material gives each renderer its own material instance, so the value
			// changes only this unit's look.
			rend.material.SetFloat(name, value);
		}
	}

	public void AudioMessage(string message) {
		string unitNameString = this.gameObject.name;

		// Units whose name contains "bones" play the melee attack sound for ranged attacks too.
		if (unitNameString.Contains("bones") && message.Equals("attack_ranged")) {
			message = "attack";
		}

		// Sounds are keyed "<object name>_<message>", for example "_hitreact" appended to the
		// unit's name.
		string unitSoundString = unitNameString + "_" + message;

		Messaging.SendMessage("CharacterAnimation", new CharacterAnimationArguments<string>(unitSoundString));
	}

	public void SpawnHealthRegenTimer() {
		CrewMemberInstance cm = Player.GetCrewMember(name);
		// A regen timer is created only while the crew member is below full health.
		if (cm.Health.HealthRatio < 1) {
			//need to always have the regen holder transform there as reference
			if (m_regenHolder == null) {
				m_regenHolder = new GameObject("regenHolder");
				m_regenHolder.transform.SetParent(this.transform, false);
			}
			// The holder sits half a unit below the unit's origin and is the point the overlay
			// follows.
			m_regenHolder.transform.localPosition = new Vector3(0,-0.5f,0);

			if (m_regenHolder != null) {
				m_healthRegenTimer = Pelvivio.Extensions.Extensions.InstantiateObject(this, Resources.Load<GameObject>("health_regen_timer"), null, null, m_regenHolder, true);
				m_healthRegenTimer.name = "health regen timer";
				//this is probably too hacky, not too sure why it doesn't work consistently when parented to m_regenHolder... possibly because it's in middle of coroutine execution chain?
				m_healthRegenTimer.transform.FindChild("container").GetComponent<OverlayLockToTarget>().SetTarget(m_regenHolder.transform);
			}
		}
	}

	public void RemoveHealthRegenTimer() {
		// After Destroy, Unity's null comparison treats the field as null, so Update stops
		// refreshing the timer.
		if (m_healthRegenTimer != null) {
			Destroy(m_healthRegenTimer);
		}
	}
}
