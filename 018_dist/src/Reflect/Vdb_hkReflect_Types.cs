/*
 * Plain data and event-argument types of the visual debugger API. A Vector of four floats is the
 * building block: an axis-aligned box holds min and max corners, a rotation holds three columns,
 * and a transform holds a translation plus a rotation. The stats arguments expose internal fields
 * that code in this assembly fills in. Several argument types carry no members and serve only as
 * types.
 */
using System;
using System.Collections.Generic;

namespace Havok.Vdb
{
    public struct Vector
    {
        public float X;
        public float Y;
        public float Z;
        public float W;
    }

    public struct Aabb
    {
        public Vector Min;
        public Vector Max;
    }

    // Summary:
    //     A rotation matrix, as its three column vectors.
    public struct Rotation
    {
        public Vector Column0;
        public Vector Column1;
        public Vector Column2;
    }

    public struct Transform
    {
        public Vector Translation;
        public Rotation Rotation;
    }

    public sealed class CameraProperties
    {
    }

    public sealed class CameraEventArgs
    {
    }

    public sealed class SelectionChangedEventArgs
    {
    }

    public sealed class FrameStatsUpdatedEventArgs
    {
    }

    public sealed class PerfStatsUpdatedEventArgs
    {
        public PerfStatsType Type { get { return _Type; } }
        /// <summary>
        /// Set only from inside the assembly; the public property gives read access.
        /// </summary>
        internal PerfStatsType _Type;

        // Summary:
        //     The timer node whose state changed, or null when all timer node state was cleared.
        public ITimerNode Node { get { return _Node; } }
        internal ITimerNode _Node;
    }

    public sealed class MemStatsUpdatedEventArgs
    {
        public IList<IMemoryNode> Children { get { return _Children; } }
        /// <summary>
        /// Children returns the stored list itself, not a copy, so callers see the same instance
        /// that was assigned.
        /// </summary>
        internal IList<IMemoryNode> _Children;
    }

    public sealed class ObjectsChangedEventArgs : ObjectsChangedEvent
    {
    }

    public interface ObjectsChangedEvent
    {
    }

    public interface DisplayOptionsSetEventArgs : DisplayOptions
    {
    }

    public interface WorkEstimateUpdatedEventArgs
    {
        uint CompletedWorkItems { get; }
        uint EstimatedWorkItems { get; }
        double EstimatedTimeRemaining { get; }
        string Message { get; }
        bool CanCancel { get; }
    }
}
