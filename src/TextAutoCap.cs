/*
 * Once on Awake, converts the Text's current content to upper or lower case using the current
 * culture; later changes stay as they are.
 */
using UnityEngine;

public class TextAutoCap : MonoBehaviour {
	public enum Type {
		None, ToUpper, ToLower
	}

	public Type type = Type.None;

	void Awake () 
	{
		var text = this.GetComponent<UnityEngine.UI.Text> ();
		if (this.type == Type.ToUpper) 
		{
			text.text = text.text.ToUpper ();
		} 
		else if (this.type == Type.ToLower) 
		{
			text.text = text.text.ToLower ();
		}
	}
}
