/*
 * Converts the two fields of DORVILIN.Components.FirstPersonCharacterControl (OnGround and
 * JumpStart) to and from a compact snapshot for Unity NetCode ghost replication, and sends them as
 * delta-compressed values against a baseline snapshot. Component data goes into a Snapshot in
 * CopyToSnapshot. A two-bit change mask records which fields differ from the baseline, and the
 * writer emits only the flagged fields. The reader rebuilds each snapshot from the stream plus the
 * baseline, and CopyFromSnapshot writes it back into the component. GetState builds one shared
 * static registration record and fills in Burst-compiled function pointers, which are how the
 * netcode runtime reaches all of this code.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using Unity.Entities;
using Unity.Entities.Serialization;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Collections;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Burst;
using Unity.Mathematics;

namespace RalroLio
{
    /// <summary>
    /// Carries no instance state, so every AOT entry point below can create a fresh default
    /// instance and call it; the struct only groups the serializer logic for one component type.
    /// </summary>
    [BurstCompile]
    public struct RalroLio_FirstPersonCharacterControlGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire-side copy of the component: both fields are widened to uint so the packed uint
        /// delta writer and the integer predictor can handle them the same way.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Holds the component's byte value widened to uint, so values stay in 0..255 while the
            /// data comes from the component.
            /// </summary>
            public uint OnGround;
            /// <summary>
            /// Raw serialized form of the component's NetworkTick, taken from SerializedData and
            /// turned back into a NetworkTick on the receiving side.
            /// </summary>
            public uint JumpStart;
        }

        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds; until then GetState rebuilds
        /// s_State on every call.
        /// </summary>
        private static bool s_StateInitialized = false;
        /// <summary>
        /// Shared registration record returned by value from GetState; its function-pointer fields
        /// are set only once the world flags check passes.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        /// <summary>
        /// One bit per snapshot field: bit 0 for OnGround, bit 1 for JumpStart. Every mask routine
        /// in this struct depends on this order and count.
        /// </summary>
        const int ChangeMaskBits = 2;
        public int ChangeMaskSizeInBits
        {
            get {return ChangeMaskBits;}
        }
        /// <summary>
        /// Reports the serialized snapshot size as the byte size of Snapshot, which is two uints.
        /// </summary>
        public bool HasGhostFields => true;
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        /// <summary>
        /// Writes only the fields whose bit is already set in a change mask stored earlier (for
        /// example by CalculateChangeMask), each as a packed delta from the baseline value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads ChangeMaskBits bits starting at startOffset from the shared mask buffer; other
            // components' bits in the same buffer are not touched.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.OnGround, baseline.OnGround, compressionModel);
            if((changeMask & (1 << 1)) != 0)
                writer.WritePackedUIntDelta(snapshot.JumpStart, baseline.JumpStart, compressionModel);
        }

        /// <summary>
        /// Finds the change mask and writes the changed fields in one pass, then stores the mask so
        /// the receiver can tell which fields follow in the stream.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Example: OnGround 0 to 1 and JumpStart unchanged gives mask 1 (binary 01), so only
            // OnGround is written and JumpStart costs no bits.
            uint changeMask = (snapshot.OnGround != baseline.OnGround) ? 1u : 0;
            if((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.OnGround, baseline.OnGround, compressionModel);
            // Bit 1 is ORed in rather than assigned, so bit 0 from the line above is kept when the
            // mask is stored.
            changeMask |= (snapshot.JumpStart != baseline.JumpStart) ? (1u<<1) : 0;
            if((changeMask & (1 << 1)) != 0)
                writer.WritePackedUIntDelta(snapshot.JumpStart, baseline.JumpStart, compressionModel);
            // Stores the mask after the field data has been written; the receiver gets this mask
            // from the shared buffer and needs it before it reads the fields.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Mirror of the writers: it must read fields in the same order, OnGround then JumpStart,
        /// or every later value in the stream would be misread.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Takes the mask for this component from the shared buffer at startOffset; it must
            // hold the same bits the sender used.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A clear bit means the field was not sent, so the value is copied unchanged from the
            // baseline instead of being read.
            if((changeMask & (1 << 0)) != 0)
                snapshot.OnGround = reader.ReadPackedUIntDelta(baseline.OnGround, compressionModel);
            else
                snapshot.OnGround = baseline.OnGround;
            if((changeMask & (1 << 1)) != 0)
                snapshot.JumpStart = reader.ReadPackedUIntDelta(baseline.JumpStart, compressionModel);
            else
                snapshot.JumpStart = baseline.JumpStart;
        }

        /// <summary>
        /// Burst-compiled static entry point that the runtime calls through a function pointer; it
        /// hands a batch of count entities to the netcode helper, with this struct as the field
        /// serializer.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref DataStreamWriter writer,
            ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterControl, Snapshot, RalroLio_FirstPersonCharacterControlGhostComponentSerializer>.PostSerializeComponents(new RalroLio_FirstPersonCharacterControlGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        /// <summary>
        /// Compares each field with the baseline and stores a two-bit mask without writing
        /// anything; SerializeGenerated later uses that mask to decide which fields to send.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (snapshot.OnGround != baseline.OnGround) ? 1u : 0;
            changeMask |= (snapshot.JumpStart != baseline.JumpStart) ? (1u<<1) : 0;
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Entry point for serializing a batch of components; the helper works out strides,
        /// baselines and per-entity mask offsets, then calls back into the instance methods of this
        /// struct.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines,
            ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterControl, Snapshot, RalroLio_FirstPersonCharacterControlGhostComponentSerializer>.SerializeComponents(new RalroLio_FirstPersonCharacterControlGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        /// <summary>
        /// Entry point for copying count components from componentData, spaced by componentStride,
        /// into snapshot slots spaced by snapshotStride.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterControl, Snapshot, RalroLio_FirstPersonCharacterControlGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new RalroLio_FirstPersonCharacterControlGhostComponentSerializer());
        }

        /// <summary>
        /// Reverse of AOT_CopyToSnapshot: fills components from stored snapshots, using the same
        /// stride layout.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterControl, Snapshot, RalroLio_FirstPersonCharacterControlGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new RalroLio_FirstPersonCharacterControlGhostComponentSerializer());
        }

        /// <summary>
        /// OnGround is widened from byte to uint, and JumpStart is stored as the raw serialized
        /// tick.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref DORVILIN.Components.FirstPersonCharacterControl component)
        {
            snapshot.OnGround = component.OnGround;
            snapshot.JumpStart = component.JumpStart.SerializedData;
        }

        /// <summary>
        /// Reads only snapshotBefore; snapshotAfter and both interpolation factors are ignored, so
        /// values jump from one snapshot to the next instead of blending.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref DORVILIN.Components.FirstPersonCharacterControl component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Narrowing cast back to byte; only the low 8 bits are kept, which loses nothing for
            // values that came from the byte field.
            component.OnGround = (byte) snapshotBefore.OnGround;
            // Rebuilds the tick from its raw serialized value, the reverse of
            // CopyToSnapshotGenerated.
            component.JumpStart = new Unity.NetCode.NetworkTick { SerializedData = snapshotBefore.JumpStart };
        }

        /// <summary>
        /// Copies both fields from a saved copy of the component back into the live one, field by
        /// field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref DORVILIN.Components.FirstPersonCharacterControl component, ref DORVILIN.Components.FirstPersonCharacterControl backup)
        {
            component.OnGround = backup.OnGround;
            component.JumpStart = backup.JumpStart;
        }


        /// <summary>
        /// Replaces each field of snapshot with a value predicted from two older baselines, so
        /// deltas can be taken against that prediction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // The uint values pass through int for PredictInt and back to uint; in C#'s default
            // unchecked context these casts keep the bit pattern, so values above int.MaxValue
            // keep their bits.
            snapshot.OnGround = (uint)predictor.PredictInt((int)snapshot.OnGround, (int)baseline1.OnGround, (int)baseline2.OnGround);
            snapshot.JumpStart = (uint)predictor.PredictInt((int)snapshot.JumpStart, (int)baseline1.JumpStart, (int)baseline2.JumpStart);
        }


        /// <summary>
        /// Entry point for delta prediction; it forwards raw pointers to the instance PredictDelta.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            new RalroLio_FirstPersonCharacterControlGhostComponentSerializer().PredictDelta(snapshotData,baseline1Data,baseline2Data, ref predictor);
        }

        /// <summary>
        /// Views the three raw buffers as Snapshot references, so the prediction writes straight
        /// into the memory at snapshotData.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] System.IntPtr snapshotData, [NoAlias] System.IntPtr baseline1Data, [NoAlias] System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Builds a predicted baseline from baseline0..2 and then sends the current snapshot as
        /// deltas against that prediction, using the combined mask-and-write path.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline0, [ReadOnly][NoAlias] System.IntPtr baseline1, [ReadOnly][NoAlias] System.IntPtr baseline2,
            ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var serializedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            // Assigning the returned reference to a var copies the struct, so the prediction below
            // changes only this local copy and baseline0's memory stays as it was.
            var serializedBaseline0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Here the copy of baseline0 is the one being predicted, with baseline1 and baseline2
            // as history; this is the reverse of the AOT_PredictDelta path, which changes the
            // snapshot itself.
            PredictDeltaGenerated(ref serializedBaseline0, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Change bits are found against the predicted baseline, so a field that matches the
            // prediction is not sent.
            SerializeCombinedGenerated(ref serializedSnapshot, ref serializedBaseline0, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Pointer-based wrapper that finds the mask and writes in one pass, for use when no mask
        /// was calculated beforehand.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Casts the raw pointers to the snapshot and component types and copies the fields; the
        /// caller must pass buffers of the sizes given in GetState.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterControl>(component));
        }

        /// <summary>
        /// Pointer-level wrapper; snapshotAfter is cast but not used in CopyFromSnapshotGenerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] System.IntPtr snapshotBefore, [NoAlias][ReadOnly] System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterControl>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        /// <summary>
        /// Pointer-level wrapper that only writes mask bits at startOffset in changeMaskData.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// Pointer-level wrapper that uses a mask written earlier; if CalculateChangeMask has not
        /// run for these bits, whatever bits are present decide what gets written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Pointer-level wrapper for reading; snapshot is written and baseline is only read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Entry point for reading; note that snapshotData is passed as the snapshot to fill and
        /// baselineData as the reference values.
        /// </summary>
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        [BurstCompile(DisableDirectCall = true)]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            new RalroLio_FirstPersonCharacterControlGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// Entry point for restoring a component from its backup copy.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            new RalroLio_FirstPersonCharacterControlGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }


        /// <summary>
        /// Both pointers must point to full FirstPersonCharacterControl values, since fields are
        /// copied across directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias][ReadOnly] System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterControl>(component), ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterControl>(backup));
        }

        /// <summary>
        /// Explicit IGhostSerializer members below only forward to the public methods of the same
        /// name, so both call paths run the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }

        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void IGhostSerializer.SerializeCombined(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.SerializeWithPredictedBaseline(System.IntPtr snapshot, System.IntPtr baseline0, System.IntPtr baseline1, System.IntPtr baseline2,
            ref GhostDeltaPredictor predictor, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Serialize(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }

        /// <summary>
        /// Builds the registration record the first time it is called and caches it in static
        /// fields; later calls return a copy of the cached struct.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // Stays true while the cache is not ready, including after a failed setup, so a call
            // from a qualifying world can finish setup later.
            if (!s_StateInitialized)
            {
                // The two hashes and the remaining settings describe this component to the
                // runtime: it is registered for all prefab types, sent to all clients, and sent to
                // the owner as well.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 10548503668440153853,
                    ComponentType = ComponentType.ReadWrite<DORVILIN.Components.FirstPersonCharacterControl>(),
                    ComponentSize = UnsafeUtility.SizeOf<DORVILIN.Components.FirstPersonCharacterControl>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 16314572080654541338,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // Zero-sized component types report a size of 0 instead of the value from SizeOf.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The cached flag is set from the setup result, so a world that fails the check
                // leaves the record without function pointers and not marked as ready.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }


        /// <summary>
        /// Installs the seven Burst entry points into the record, but only for worlds running as
        /// game client, game server or thin client.
        /// </summary>
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each flag is tested with a mask; if none of the three roles is set, the function
            // returns false before any pointer is set.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // Each delegate type must match the signature of the AOT method wrapped here, because
            // the runtime calls these through the pointer and not through the interface.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            // True tells GetState that the record is complete and can be reused.
            return true;
        }

    }
}
