/// <summary>
/// Lets an implementer expose its ID string through a getter and a setter.
/// </summary>
public interface UniquelyIdentifiable
{
    string GetID();
    void SetID(string value);
}
