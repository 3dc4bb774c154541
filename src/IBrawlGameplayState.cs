/*
 * Contract for brawl gameplay states: enter, exit and per-update hooks.
 */
using Pelvivio;
using UnityEngine;

public interface IBrawlGameplayState {
	void OnEnter ();
	void OnExit ();
	void OnUpdate ();
}
