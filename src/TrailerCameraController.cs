/*
 * Only holds a RawImage reference assigned in the Inspector; it defines no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrailerCameraController : MonoBehaviour {
	public RawImage display;
}
