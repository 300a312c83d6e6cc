/*
 * Asset wrapping a list of symptom parts. It converts implicitly to that list or to its count, and
 * supports indexing and non-generic enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu()]
public class SymptomPartListData : ScriptableObject, IEnumerable
{

    public List<SymptomPartData> list;

    public static implicit operator List<SymptomPartData>(SymptomPartListData data) => data.list;

    /// <summary>
    /// Converting to int yields the list count.
    /// </summary>
    public static implicit operator int(SymptomPartListData data) => data.list.Count;

    public int Count => list.Count;

    public SymptomPartData this[int index] => list[index];

    public System.Collections.IEnumerator GetEnumerator()
    {
        return list.GetEnumerator();
    }
}
