/*
 * Asset type, creatable from the editor menu, adding an integer index to a district's title and
 * description.
 */
using UnityEngine;

[CreateAssetMenu()]
public class DistrictData : TitleAndDescriptionData
{
    public int index;
}
