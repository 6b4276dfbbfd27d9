// Stand-in for Unity NetCode's serialization API used by generated code (GhostComponentSerializer, IGhostSerializer, helpers, RPC and command serializer interfaces).
using System;
using System.Runtime.CompilerServices;
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode.LowLevel.Unsafe;

namespace Unity.NetCode
{
    public struct PortableFunctionPointer<T> where T : Delegate
    {
        internal readonly T Ptr;
        /// <summary>
        /// Keeps the managed delegate as it is, unlike Unity NetCode, which compiles it into a
        /// Burst function pointer here.
        /// </summary>
        public PortableFunctionPointer(T executeDelegate) { Ptr = executeDelegate; }
        internal bool IsCreated => Ptr != null;
    }

    public struct GhostSerializerState { public ComponentLookup<GhostInstance> GhostFromEntity; }
    public struct GhostDeserializerState { public NativeParallelHashMap<SpawnedGhost, Entity> GhostMap; }
    public struct RpcSerializerState { public ComponentLookup<GhostInstance> GhostFromEntity; }
    public struct RpcDeserializerState { public NativeParallelHashMap<SpawnedGhost, Entity> ghostMap; }

    public struct GhostDeltaPredictor
    {
        uint m_Tick, m_Base1, m_Base2;
        public GhostDeltaPredictor(NetworkTick tick, NetworkTick baseline1, NetworkTick baseline2)
        { m_Tick = tick.SerializedData; m_Base1 = baseline1.SerializedData; m_Base2 = baseline2.SerializedData; }
        public int PredictInt(int baseline0, int baseline1, int baseline2)
        {
            if (m_Base1 == m_Base2 || m_Base2 == 0 || m_Base1 == 0) return baseline0;
            long d = m_Base1 - m_Base2, t = (long)m_Tick - m_Base1;
            if (d <= 0 || t < 0 || t > 64) return baseline0;
            long p = baseline0 + (long)(baseline0 - baseline1) * t / d;
            return p > int.MaxValue || p < int.MinValue ? baseline0 : (int)p;
        }
    }

    public interface IGhostSerializer
    {
        int ChangeMaskSizeInBits { get; }
        bool HasGhostFields { get; }
        int SizeInSnapshot { get; }
        void CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component);
        void CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter);
        void RestoreFromBackup(IntPtr component, IntPtr backup);
        void PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor);
        void CalculateChangeMask(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset);
        void SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel);
        void SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel);
        void Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel);
        void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline);
    }

    public static unsafe class ComponentSerializationHelper<TComponent, TSnapshot, TSerializer>
        where TComponent : unmanaged where TSnapshot : unmanaged where TSerializer : unmanaged, IGhostSerializer
    {
        public static void CopyComponentsToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count, TSerializer serializer)
        {
            ref var state = ref Unsafe.AsRef<GhostSerializerState>((void*)stateData);
            for (int i = 0; i < count; i++)
                serializer.CopyToSnapshot(state, (IntPtr)((byte*)snapshotData + snapshotOffset + i * snapshotStride), (IntPtr)((byte*)componentData + i * componentStride));
        }
        public static void CopyComponentsFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count, TSerializer serializer)
        {
            ref var state = ref Unsafe.AsRef<GhostDeserializerState>((void*)stateData);
            for (int i = 0; i < count; i++)
            {
                var snap = (IntPtr)((byte*)snapshotData + snapshotOffset + i * snapshotStride);
                // The same snapshot is passed as both before and after, with factors of 0, so
                // nothing is interpolated; Unity NetCode passes the two snapshots around the
                // interpolation tick and the factor between them.
                serializer.CopyFromSnapshot(state, (IntPtr)((byte*)componentData + i * componentStride), 0f, 0f, snap, snap);
            }
        }
        public static void SerializeComponents(TSerializer serializer, IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, in StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, sizeof(TComponent), count, serializer);
            var m = compressionModel;
            PostSerializeComponents(serializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref m, entityStartBit);
        }
        public static void PostSerializeComponents(TSerializer serializer, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            fixed (byte* zero = GhostComponentSerializer.Zero)
                for (int i = 0; i < count; i++)
                {
                    var snap = (IntPtr)((byte*)snapshotData + snapshotOffset + i * snapshotStride);
                    var b = GhostComponentSerializer.Baseline(baselines, i);
                    var baseline = b == IntPtr.Zero ? (IntPtr)zero : b + snapshotOffset;
                    serializer.CalculateChangeMask(snap, baseline, entityStartBit, maskOffsetInBits);
                    GhostComponentSerializer.WriteMask(ref writer, entityStartBit, serializer.ChangeMaskSizeInBits);
                    serializer.Serialize(snap, baseline, entityStartBit, maskOffsetInBits, ref writer, compressionModel);
                }
        }
    }

    public static unsafe class BufferSerializationHelper<TComponent, TSnapshot, TSerializer>
        where TComponent : unmanaged where TSnapshot : unmanaged where TSerializer : unmanaged, IGhostSerializer
    {
        public static void CopyBuffersToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count, TSerializer serializer)
            => ComponentSerializationHelper<TComponent, TSnapshot, TSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        public static void CopyBuffersFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count, TSerializer serializer)
            => ComponentSerializationHelper<TComponent, TSnapshot, TSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        /// <summary>
        /// Each element is encoded against the zero baseline only, and the baselines,
        /// changeMaskBits and dynamic snapshot arguments are ignored, with
        /// dynamicSnapshotDataOffset never advanced. Unity NetCode copies buffer contents into the
        /// dynamic snapshot area and delta-compresses them against the baseline buffers.
        /// </summary>
        public static void SerializeBuffers(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, IntPtr componentData, IntPtr componentDataLen, int count, IntPtr baselines, ref DataStreamWriter writer, in StreamCompressionModel compressionModel, IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, ref int dynamicSnapshotDataOffset, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset, TSerializer serializer)
        {
            var snap = stackalloc byte[Math.Max(sizeof(TSnapshot), 4)];
            var mask = stackalloc uint[(serializer.ChangeMaskSizeInBits + 31) / 32 + 1];
            fixed (byte* zero = GhostComponentSerializer.Zero)
                for (int e = 0; e < count; e++)
                {
                    int len = ((int*)componentDataLen)[e]; var data = ((byte**)componentData)[e];
                    writer.WritePackedUInt((uint)len, compressionModel);
                    for (int i = 0; i < len; i++)
                    {
                        serializer.CopyToSnapshot(Unsafe.AsRef<GhostSerializerState>((void*)stateData), (IntPtr)snap, (IntPtr)(data + i * sizeof(TComponent)));
                        serializer.CalculateChangeMask((IntPtr)snap, (IntPtr)zero, (IntPtr)mask, 0);
                        GhostComponentSerializer.WriteMask(ref writer, (IntPtr)mask, serializer.ChangeMaskSizeInBits);
                        serializer.Serialize((IntPtr)snap, (IntPtr)zero, (IntPtr)mask, 0, ref writer, compressionModel);
                    }
                }
        }
        /// <summary>
        /// Empty in this stub, whereas in Unity NetCode this writes buffer data that was already
        /// copied into the snapshot.
        /// </summary>
        public static void PostSerializeBuffers(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, int count, IntPtr baselines, ref DataStreamWriter writer, in StreamCompressionModel compressionModel, IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset, TSerializer serializer) { }
    }

    public interface IRpcCommand : IComponentData { }
    public interface IRpcCommandSerializer<T> where T : struct, IComponentData
    {
        void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data);
        void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data);
        PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute();
    }

    public static class RpcExecutor
    {
        public delegate void ExecuteDelegate(ref Parameters parameters);
        public struct Parameters
        {
            public DataStreamReader Reader;
            public Entity Connection;
            public RpcDeserializerState DeserializerState;
            internal EntityManager EntityManager;
        }
        public static void ExecuteCreateRequestComponent<TActionSerializer, TActionRequest>(ref Parameters parameters)
            where TActionRequest : unmanaged, IComponentData where TActionSerializer : struct, IRpcCommandSerializer<TActionRequest>
        {
            var rpcData = default(TActionRequest);
            default(TActionSerializer).Deserialize(ref parameters.Reader, parameters.DeserializerState, ref rpcData);
            var em = parameters.EntityManager;
            // Creates the entity at once through EntityManager, unlike Unity NetCode, which
            // records the entity and its components in an entity command buffer so they appear
            // only on playback.
            var entity = em.CreateEntity();
            em.AddComponentData(entity, rpcData);
            em.AddComponentData(entity, new ReceiveRpcCommandRequest { SourceConnection = parameters.Connection });
        }
    }

    public interface ICommandData : IBufferElementData { NetworkTick Tick { get; set; } }
    public interface ICommandDataSerializer<T> where T : unmanaged, IBufferElementData
    {
        void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data);
        void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data);
        void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in T data, in T baseline, StreamCompressionModel compressionModel);
        void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref T data, in T baseline, StreamCompressionModel compressionModel);
        uint CalculateChangeMask(in T snapshot, in T baseline);
    }
    public interface IInputComponentData : IComponentData { }
    public interface IInputEventHelper<T> where T : unmanaged, IInputComponentData
    {
        void DecrementEvents(ref T input, in T prevInput);
        void IncrementEvents(ref T input, in T lastInput);
    }
    public struct InputEvent
    {
        public uint Count;
        public bool IsSet => Count > 0;
        public void Set() => Count++;
        public static InputEvent Instance => new InputEvent { Count = 1 };
    }
    [InternalBufferCapacity(0)]
    public struct InputBufferData<T> : ICommandData where T : unmanaged, IInputComponentData
    {
        public NetworkTick Tick { get; set; }
        public T InternalInput;
    }
}

namespace Unity.NetCode.LowLevel.Unsafe
{
    using System;
    using System.Runtime.CompilerServices;
    using Unity.Collections;
    using Unity.Entities;

    public static unsafe class GhostComponentSerializer
    {
        public delegate void PostSerializeDelegate(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit);
        public delegate void PostSerializeBufferDelegate(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset);
        public delegate void SerializeDelegate(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit);
        public delegate void SerializeBufferDelegate(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int changeMaskBits, IntPtr componentData, IntPtr componentDataLen, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit, IntPtr snapshotDynamicDataPtr, ref int dynamicSnapshotDataOffset, IntPtr dynamicSizePerEntity, int dynamicSnapshotMaxOffset);
        public delegate void CopyToFromSnapshotDelegate(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count);
        public delegate void RestoreFromBackupDelegate(IntPtr componentData, IntPtr backupData);
        public delegate void PredictDeltaDelegate(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor);
        public delegate void DeserializeDelegate(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset);

        public struct State
        {
            public ulong GhostFieldsHash;
            public ComponentType ComponentType;
            public int ComponentSize;
            public int SnapshotSize;
            public int ChangeMaskBits;
            public GhostPrefabType PrefabType;
            public GhostSendType SendMask;
            public SendToOwnerType SendToOwner;
            public ulong VariantHash;
            public int SerializationStrategyIndex;
            public byte SerializesEnabledBit;
            public PortableFunctionPointer<PostSerializeDelegate> PostSerialize;
            public PortableFunctionPointer<PostSerializeBufferDelegate> PostSerializeBuffer;
            public PortableFunctionPointer<SerializeDelegate> Serialize;
            public PortableFunctionPointer<SerializeBufferDelegate> SerializeBuffer;
            public PortableFunctionPointer<CopyToFromSnapshotDelegate> CopyToSnapshot;
            public PortableFunctionPointer<CopyToFromSnapshotDelegate> CopyFromSnapshot;
            public PortableFunctionPointer<RestoreFromBackupDelegate> RestoreFromBackup;
            public PortableFunctionPointer<PredictDeltaDelegate> PredictDelta;
            public PortableFunctionPointer<DeserializeDelegate> Deserialize;
        }

        public static ref T TypeCast<T>(IntPtr value, int offset = 0) where T : struct => ref Unsafe.AsRef<T>((byte*)value + offset);

        public static void CopyToChangeMask(IntPtr bitData, uint src, int offset, int bits)
        {
            var p = (uint*)bitData;
            for (int i = 0; i < bits; i++)
            {
                int b = offset + i;
                if (((src >> i) & 1) != 0) p[b >> 5] |= 1u << (b & 31); else p[b >> 5] &= ~(1u << (b & 31));
            }
        }
        public static uint CopyFromChangeMask(IntPtr bitData, int offset, int bits)
        {
            var p = (uint*)bitData; uint r = 0;
            for (int i = 0; i < bits; i++) { int b = offset + i; if ((p[b >> 5] & (1u << (b & 31))) != 0) r |= 1u << i; }
            return r;
        }
        public static void ResetEntityStartBits(int count, ref DataStreamWriter writer, IntPtr entityStartBit) { }

        internal static readonly byte[] Zero = new byte[4096];
        internal static IntPtr Baseline(IntPtr baselines, int i) { var b = baselines == IntPtr.Zero ? IntPtr.Zero : ((IntPtr*)baselines)[i]; return b; }
        internal static void WriteMask(ref DataStreamWriter w, IntPtr mask, int bits)
        { for (int o = 0; o < bits; o += 32) w.WriteRawBits(CopyFromChangeMask(mask, o, Math.Min(32, bits - o)), Math.Min(32, bits - o)); }
        internal static void ReadMask(ref DataStreamReader r, IntPtr mask, int bits)
        { for (int o = 0; o < bits; o += 32) { int n = Math.Min(32, bits - o); CopyToChangeMask(mask, r.ReadRawBits(n), o, n); } }
    }

}
