/*
 * Pins the object to its Awake world position, reapplied every LateUpdate after Update-driven
 * moves.
 */
using UnityEngine;

public class StayAtThisPosition : MonoBehaviour {
	Vector3 startPos;
	
	void Awake () 
	{
		startPos = transform.position;
	}

	void LateUpdate()
	{
		transform.position = startPos;
	}
}
