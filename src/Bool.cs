/*
 * Component holding a bool that converts implicitly to bool, with null giving false.
 */
using UnityEngine;
using I2.Loc;

public class Bool : MonoBehaviour
{
    public bool value;
    public static implicit operator bool(Bool b)
    {
        if (b == null)
        {
            return false;
        }
        return b.value;
    }
}
