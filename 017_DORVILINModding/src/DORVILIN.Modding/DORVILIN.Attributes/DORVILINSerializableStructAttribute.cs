using System;

/// <summary>
/// An attribute for serialization.
/// </summary>
[AttributeUsage(AttributeTargets.Struct)]
public class DORVILINSerializableStructAttribute : Attribute
{
    public uint ID { get; }

    /// <summary>
    /// Defaults to Server when the attribute does not set World.
    /// </summary>
    public DORVILINComponentWorld World { get; set; } = DORVILINComponentWorld.Server;

    /// <summary>
    /// Only read/write saved state.
    /// </summary>
    public bool StateOnly { get; set; }

    /// <summary>
    /// The saved data formerly used this type.
    /// </summary>
    public string FormerTypeName { get; set; }

    /// <summary>
    /// Leaves ID at 0, the value the other constructor refuses.
    /// </summary>
    public DORVILINSerializableStructAttribute() { }

    public DORVILINSerializableStructAttribute(uint id)
    {
        if (id == 0)
        {
            throw new ArgumentException("[DORVILINSerializableStruct] ID must be higher then 0");
        }

        this.ID = id;
    }
}
