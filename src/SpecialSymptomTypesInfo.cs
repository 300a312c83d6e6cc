/// <summary>
/// Per-patient flags for the special symptom types it carries.
/// </summary>
[System.Serializable]
public class SpecialSymptomTypesInfo
{
    public bool hasBoms;
    public bool hasIcecubes;
    public bool hasElectriggers;
    public bool hasAutoStress;
}
