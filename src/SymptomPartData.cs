/*
 * Asset describing a symptom part: identifiers, icons at three sizes and a frame.
 */
using UnityEngine;

[CreateAssetMenu()]
public class SymptomPartData : ScriptableObject
{
    public string ID;
    public string stringKey;
    public Sprite icon9x9;
    public Sprite icon72x72;
    public Sprite icon36x36;
    public Sprite frame;
}
