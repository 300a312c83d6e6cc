/// <summary>
/// Declares four levels whose underlying values run from None at 0 to UltraHigh at 3.
/// </summary>
public enum Priority
{
    None,
    Low,
    High,
    UltraHigh
}
