/*
 * Holds a Mouth reference and a Speak method with no body.
 */
using UnityEngine;
using UnityEngine.UI;

public class RadioPhone : MonoBehaviour {
    #region Fields
    public Mouth mouth;
    #endregion
    #region RadioPhone dialogue methods
    public void Speak() {}
    #endregion
}
