/*
 * On Awake, sets its own GameObject active or inactive according to value.
 */
using UnityEngine;

public class SetActive : MonoBehaviour {
	public bool value = true;
	void Awake () {
		gameObject.SetActive (value);
	}
}
