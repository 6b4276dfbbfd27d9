namespace DORVILIN.Mechanics.Components
{
    /// <summary>Marks a graph override entry stored in <see cref="ComponentOverridesStorage"/>.</summary>
    public interface IOverride { }
}
