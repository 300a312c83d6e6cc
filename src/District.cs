/*
 * Unity component that pairs a district's data asset with the UI image displaying it.
 */
using UnityEngine;
using UnityEngine.UI;

public class District : MonoBehaviour
{
    public DistrictData data;
    public Image display;
}
