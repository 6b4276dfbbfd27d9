/*
 * Marker interfaces sorting motion components into transform-driven and physics-driven kinds.
 */
namespace DORVILIN.Mechanics.Components
{
    public interface ITransformMotionComponent { }
    public interface IPhysicsMotionComponent { }
}
