// Marks a service that ServiceLocator holds; ServiceContainer registers the IServiceEntry components of its children.
public interface IServiceEntry
{
}
