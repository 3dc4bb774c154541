/*
 * Bundles the brawl objects into one value so they can be passed together; copying the struct
 * copies only the references.
 */
using UnityEngine;

public struct BrawlContext {
	public Brawl brawl;
	public BrawlScene brawlScene;
	public BrawlGameplay brawlGameplay;
	public BrawlMarkers brawlMarkers;
	
	public BrawlContext(Brawl b, BrawlScene s, BrawlGameplay gp, BrawlMarkers m) {
		brawl = b;
		brawlScene = s;
		brawlGameplay = gp;
		brawlMarkers = m;
	}
}
