/*
 * Holds inspector-assigned materials, one per tile state, for other code to read; it has no
 * behaviour.
 */
using UnityEngine;

public class TileMaterial : MonoBehaviour {
	public Material _baseTile;
	public Material _moveTile;
	public Material _attackTile;
	public Material _defenseTile;
	public Material _winTile;
	public Material _deploymentTile;
	public Material _holeTile;
	public Material _triggerTile;
}
