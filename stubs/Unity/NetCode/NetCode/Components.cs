// Stand-in for Unity NetCode's components, enums and attributes (connections, ghosts, ticks, RPC requests, commands).
using System;
using Unity.Entities;

namespace Unity.NetCode
{
    [Flags] public enum GhostPrefabType { InterpolatedClient = 1, PredictedClient = 2, Client = 3, Server = 4, AllPredicted = 6, All = 7 }
    [Flags] public enum GhostSendType { OnlyInterpolatedClients = 1, OnlyPredictedClients = 2, AllClients = 3 }
    [Flags] public enum SendToOwnerType { SendToOwner = 1, SendToNonOwner = 2, All = 3 }
    public enum GhostMode { Interpolated, Predicted, OwnerPredicted }
    [Flags] public enum GhostModeMask { Interpolated = 1, Predicted = 2, All = 3 }
    public enum GhostOptimizationMode { Dynamic }
    /// <summary>
    /// Only InterpolateAndExtrapolate is named here. In Unity, 0 is Clamp, which is the default for
    /// GhostField.Smoothing, and 1 is Interpolate; this stub leaves both values unnamed.
    /// </summary>
    public enum SmoothingAction { InterpolateAndExtrapolate = 3 }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class GhostFieldAttribute : Attribute
    {
        public int Quantization { get; set; } = -1;
        public SmoothingAction Smoothing { get; set; }
    }
    [AttributeUsage(AttributeTargets.Struct | AttributeTargets.Class)]
    public sealed class GhostComponentAttribute : Attribute
    {
        public GhostPrefabType PrefabType { get; set; } = GhostPrefabType.All;
        public GhostSendType SendTypeOptimization { get; set; } = GhostSendType.AllClients;
    }
    [AttributeUsage(AttributeTargets.Struct)] public sealed class GhostEnabledBitAttribute : Attribute { }
    /// <summary>
    /// The component type is dropped in this stub. Unity's attribute stores it in its ComponentType
    /// field, so reflection on this stub cannot tell which component a variant targets.
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)] public sealed class GhostComponentVariationAttribute : Attribute { public GhostComponentVariationAttribute(Type componentType) { } }

    public struct NetworkTick : IEquatable<NetworkTick>
    {
        public uint SerializedData;
        public NetworkTick(uint tickIndex) { SerializedData = (tickIndex << 1) | 1; }
        public static NetworkTick Invalid => default;
        public bool IsValid => (SerializedData & 1) != 0;
        public uint TickIndexForValidTick => SerializedData >> 1;
        public bool IsNewerThan(NetworkTick old) => TicksSince(old) > 0;
        public int TicksSince(NetworkTick older) => (int)((SerializedData >> 1) - (older.SerializedData >> 1)) << 1 >> 1;
        public void Increment() => SerializedData += 2;
        public void Decrement() => SerializedData -= 2;
        public void Subtract(uint n) => SerializedData -= n << 1;
        public bool Equals(NetworkTick o) => SerializedData == o.SerializedData;
        public override bool Equals(object o) => o is NetworkTick t && Equals(t);
        public override int GetHashCode() => (int)SerializedData;
        public static bool operator ==(NetworkTick a, NetworkTick b) => a.SerializedData == b.SerializedData;
        public static bool operator !=(NetworkTick a, NetworkTick b) => a.SerializedData != b.SerializedData;
        public override string ToString() => IsValid ? TickIndexForValidTick.ToString() : "Invalid";
    }

    public struct NetworkTime : IComponentData
    {
        public NetworkTick ServerTick;
        public bool IsFirstTimeFullyPredictingTick;
    }

    public struct NetworkId : IComponentData { public int Value; }
    public struct NetworkStreamInGame : IComponentData { }
    public struct NetworkSnapshotAck : IComponentData { public float EstimatedRTT; }
    public struct CommandTarget : IComponentData { public Entity targetEntity; }
    public struct CommandDataInterpolationDelay : IComponentData { public uint Delay; }

    public struct ConnectionState
    {
        public enum State { Unknown, Disconnected, Connecting, Connected }
    }
    public struct NetworkStreamConnection : IComponentData
    {
        internal int LinkId;
        public ConnectionState.State CurrentState;
    }
    public struct NetCodeConnectionEvent { public ConnectionState.State State; }

    public struct GhostInstance : IComponentData { public int ghostId; public NetworkTick spawnTick; }
    public struct GhostOwner : IComponentData { public int NetworkId; }
    public struct GhostOwnerIsLocal : IComponentData, IEnableableComponent { }
    public struct PredictedGhost : IComponentData { }
    public struct SpawnedGhost : IEquatable<SpawnedGhost>
    {
        public int ghostId;
        public NetworkTick spawnTick;
        public bool Equals(SpawnedGhost o) => ghostId == o.ghostId && spawnTick == o.spawnTick;
        public override bool Equals(object o) => o is SpawnedGhost s && Equals(s);
        public override int GetHashCode() => ghostId * 397 ^ (int)spawnTick.SerializedData;
    }

    public struct SendRpcCommandRequest : IComponentData { public Entity TargetConnection; }
    public struct ReceiveRpcCommandRequest : IComponentData { public Entity SourceConnection; }
    [InternalBufferCapacity(0)] public struct OutgoingRpcDataStreamBuffer : IBufferElementData { public byte Value; }
}
