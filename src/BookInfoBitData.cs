/*
 * Title-and-description asset with an extra list of Requirement entries.
 */
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;

[CreateAssetMenu]
public class BookInfoBitData : TitleAndDescriptionData
{
    public List<Requirement> requiredToShow;
}
