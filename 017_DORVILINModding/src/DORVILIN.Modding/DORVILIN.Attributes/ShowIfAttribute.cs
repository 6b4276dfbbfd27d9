using UnityEngine;

/// <summary>
/// An attribute that only makes the property visible when the associated field equals the expected value.
/// </summary>
public class ShowIfAttribute : PropertyAttribute
{
    public string ConditionalFieldName { get; private set; }

    /// <summary>
    /// Only make the property visible when the associated field equals this value.
    /// </summary>
    public bool ExpectedValue { get; private set; }

    /// <summary>
    /// expectedValue defaults to true, so giving only a field name shows the property while that
    /// field is true.
    /// </summary>
    public ShowIfAttribute(string conditionalFieldName, bool expectedValue = true)
    {
        this.ConditionalFieldName = conditionalFieldName;
        this.ExpectedValue = expectedValue;
    }
}
