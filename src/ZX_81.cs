/*
 * Raises the box by 2 on each open speech step of the current patient's mouth.
 */
using UnityEngine;
using UnityEngine.UI;

public class ZX_81 : MonoBehaviour
{
	public Transform box;

	void LateUpdate()
	{
		box.SetLocalYPossition(Patient.Get().face.mouth.speechRequiresOpenMouth ? 2 : 0);
	}
}
