using System;

/// <summary>
/// Marks a property as interesting when collecting strings for localization
/// </summary>
public class LocalizeAttribute : Attribute
{
    /// <summary>
    /// A marker with no data. Fields that carry it are gathered for translation.
    /// </summary>
    public LocalizeAttribute()
    {
    }
}
