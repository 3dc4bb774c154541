/*
 * Gives this object a Unit built from the "powerbomb" enemy template, and on each "powerbomb"
 * message runs a coroutine that hits every player and enemy unit in turn, then shows the brawl UI
 * unless the player won.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pelvivio;

public class Powerbomb : MonoBehaviour {
	private Unit _powerbomb;
	public GameObject _effect;

	private void Awake(){
		gameObject.AddComponent<Unit>();
		_powerbomb = GetComponent<Unit>();
		CrewMemberInstance instance = new CrewMemberInstance(Configure.EnemyTemplates["powerbomb"], PelvivioMetrics.GetUtcTimeTruncated());
		_powerbomb.SetUnitType(instance);
		Messaging.RegisterMessage("powerbomb", _OnPowerBomb);
	}
	private void OnDestroy(){
		Messaging.DeRegisterMessage("powerbomb", _OnPowerBomb);
		// Clears the flag in case the object is destroyed while the attack coroutine is still
		// running.
		Brawl.PowerBombActive = false;
	}
	IEnumerator DoAttack(){
		Brawl.PowerBombActive = true;
		List<Unit> apply_to_units = new List<Unit>();
		apply_to_units.AddRange(Brawl.GetUnits((int)Brawl.PlayerId.PLAYER1));
		apply_to_units.AddRange(Brawl.GetUnits((int)Brawl.PlayerId.ENEMY));
		foreach(Unit u in apply_to_units){
			// Null units or units without a node get no hit, effect or delay.
			if(u != null && u.node != null){
				RuleSystem.Action action = RuleSystem.ApplyRules(_powerbomb, u, true);
				u.OnHit(action);
				GameObject effect = Instantiate(_effect);
				effect.transform.position = u.transform.position;
				// A random 0.1 to 0.3 second gap per hit, so ten units take about 1 to 3 seconds.
				yield return new WaitForSeconds(Random.Range(0.1f, 0.3f));
			}
		}
		Brawl.PowerBombActive = false;
		yield return new WaitForSeconds(1.0f);
		if(!Brawl.PlayerWon){
			Messaging.SendMessage("BrawlShowUI", null);
		}
		yield return new WaitForSeconds(1.0f);
	}
	private void _OnPowerBomb(Dictionary<string, Messaging.MessageData> args){
		StartCoroutine(DoAttack());
	}
}
