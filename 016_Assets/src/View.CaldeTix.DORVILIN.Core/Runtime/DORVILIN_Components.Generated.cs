/*
 * Copies the look yaw/pitch pair of FirstPersonPlayerNetworkInput into a two-float Snapshot struct
 * and writes it to the network stream as packed float deltas against a baseline snapshot. A single
 * change-mask bit covers both floats, so a change in either one sends both. The public methods
 * cast raw pointers to typed refs and forward to private static helpers. The AOT_ static methods
 * call those public methods on a default instance and are stored as function pointers in a cached
 * static GhostComponentSerializer.State. GetState builds that state, and the pointers are only
 * filled in when the world's flags match one of the three world-flag constants.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode.LowLevel.Unsafe;
using DORVILIN.Components;
using Unity.NetCode;

namespace RalroLio
{
    /// <summary>
    /// AOT/IL2CPP version of the serializer used for component DORVILIN.Components.FirstPersonPlayerNetworkInput.
    /// </summary>
    [BurstCompile]
    public struct RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer : IGhostSerializer
    {
        //GHOST_FIELD_CHANGE_MASK_MESSAGE_DETAILS:DORVILIN.Components.FirstPersonPlayerNetworkInput
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Each world-flag constant is a single high bit OR'd with bit 0, and SetupFunctionPointers
        /// needs both bits of at least one constant present in the world flags.
        /// </summary>
        private const int GameServerWorldFlags = 1 << 8 | 1;
        private const int GameClientWorldFlags = 1 << 9 | 1;
        private const int GameThinClientWorldFlags = 1 << 10 | 1;
        /// <summary>
        /// This stays false until SetupFunctionPointers succeeds, so GetState keeps rebuilding
        /// s_State on each call until it runs in a matching world.
        /// </summary>
        static bool s_StateInitialized;
        static GhostComponentSerializer.State s_State;

        /// <summary>
        /// One bit per entity is reserved in the change-mask buffer, matching ChangeMaskBits.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;

        /// <summary>
        /// The float2 is flattened into two scalar floats so that each axis can be compared and
        /// delta-packed on its own.
        /// </summary>
        internal struct Snapshot
        {
            public float LastProcessedLookYawPitchDegrees_x;
            public float LastProcessedLookYawPitchDegrees_y;
        }
        /// <summary>
        /// The snapshot holds two floats, so this is the per-entity stride this component adds to a
        /// snapshot.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref FirstPersonPlayerNetworkInput component)
        {
            // The fields are copied as raw floats with no quantization, so the snapshot stores
            // exact values.
            snapshot.LastProcessedLookYawPitchDegrees_x = component.LastProcessedLookYawPitchDegrees.x;
            snapshot.LastProcessedLookYawPitchDegrees_y = component.LastProcessedLookYawPitchDegrees.y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref FirstPersonPlayerNetworkInput component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read, and both interpolation factors and snapshotAfter are
            // ignored, so the component takes the earlier snapshot's values without blending.
            component.LastProcessedLookYawPitchDegrees = new float2(snapshotBefore.LastProcessedLookYawPitchDegrees_x, snapshotBefore.LastProcessedLookYawPitchDegrees_y);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        RestoreFromBackupGenerated(ref FirstPersonPlayerNetworkInput component, ref FirstPersonPlayerNetworkInput backup)
        {
            // Only the two look-angle axes are written back from the backup copy.
            component.LastProcessedLookYawPitchDegrees.x = backup.LastProcessedLookYawPitchDegrees.x;
            component.LastProcessedLookYawPitchDegrees.y = backup.LastProcessedLookYawPitchDegrees.y;
        }


        /// <summary>
        /// The body is empty, so callers that predict baselines leave the snapshot and the
        /// predictor unchanged for this component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        { }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            // Both comparisons set the same bit 0. For example, if x equals the baseline but y
            // differs, changeMask becomes 1. The comparison is exact float inequality, so a NaN
            // value always counts as changed.
            uint changeMask = (snapshot.LastProcessedLookYawPitchDegrees_x != baseline.LastProcessedLookYawPitchDegrees_x) ? (1u<<0) : 0;      changeMask |= (snapshot.LastProcessedLookYawPitchDegrees_y != baseline.LastProcessedLookYawPitchDegrees_y) ? (1u<<0) : 0;
            // Writes the single computed bit into the shared mask buffer at startOffset. Serialize
            // reads it back from the same offset, so CalculateChangeMask must run before
            // Serialize.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            // Reads the bit that CalculateChangeMask stored earlier rather than recomparing, so
            // the mask and the snapshot must come from the same pass.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // Because both axes test the same bit, an unchanged x is still written when y changed.
            // Its delta against the baseline is then zero.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.LastProcessedLookYawPitchDegrees_x, baseline.LastProcessedLookYawPitchDegrees_x, compressionModel);
            // When the bit is clear, neither axis is written, and the reader must take both values
            // from its own baseline.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.LastProcessedLookYawPitchDegrees_y, baseline.LastProcessedLookYawPitchDegrees_y, compressionModel);
        }

        /// <summary>
        /// Comparing, writing and storing the mask happen in one call here, unlike the separate
        /// CalculateChangeMask and Serialize steps.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
        {
            // Same rule as CalculateChangeMaskGenerated: a difference in either axis sets bit 0.
            uint changeMask = (snapshot.LastProcessedLookYawPitchDegrees_x != baseline.LastProcessedLookYawPitchDegrees_x) ? (1u<<0) : 0;      changeMask |= (snapshot.LastProcessedLookYawPitchDegrees_y != baseline.LastProcessedLookYawPitchDegrees_y) ? (1u<<0) : 0;
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.LastProcessedLookYawPitchDegrees_x, baseline.LastProcessedLookYawPitchDegrees_x, compressionModel);
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedFloatDelta(snapshot.LastProcessedLookYawPitchDegrees_y, baseline.LastProcessedLookYawPitchDegrees_y, compressionModel);

            // The mask is stored after the writes so that later readers of the mask buffer see the
            // same bit the writes were based on.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// This mirrors SerializeGenerated. It must read the fields in the same order, x then y,
        /// and gate both on the same bit, or the stream falls out of step.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void
        DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset,  ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The bit is read from the mask buffer at startOffset, which must already hold the
            // bits received for this entity.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // When the bit is set, the value is decoded as a delta against the receiver's
            // baseline, so both sides must use identical baselines.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.LastProcessedLookYawPitchDegrees_x = reader.ReadPackedFloatDelta(baseline.LastProcessedLookYawPitchDegrees_x, compressionModel);
            else snapshot.LastProcessedLookYawPitchDegrees_x = baseline.LastProcessedLookYawPitchDegrees_x;
            if ((changeMask & (1 << 0)) != 0)
                snapshot.LastProcessedLookYawPitchDegrees_y = reader.ReadPackedFloatDelta(baseline.LastProcessedLookYawPitchDegrees_y, compressionModel);
            else snapshot.LastProcessedLookYawPitchDegrees_y = baseline.LastProcessedLookYawPitchDegrees_y;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
        {
            // The pointers are reinterpreted without checks, so the caller must pass buffers that
            // really hold a Snapshot and a FirstPersonPlayerNetworkInput.
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedComponent = ref GhostComponentSerializer.TypeCast<FirstPersonPlayerNetworkInput>(component);
            CopyToSnapshotGenerated(in serializerState, ref typedSnapshot, ref typedComponent);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
        {
            ref var typedComponent = ref GhostComponentSerializer.TypeCast<FirstPersonPlayerNetworkInput>(component);
            ref var typedSnapshotBefore = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore);
            ref var typedSnapshotAfter = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter);
            // Both snapshot pointers are cast even though the helper reads only the before
            // snapshot.
            CopyFromSnapshotGenerated(in serializerState, ref typedComponent, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref typedSnapshotBefore, ref typedSnapshotAfter);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedBaseline = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            CalculateChangeMaskGenerated(ref typedSnapshot, ref typedBaseline, changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Calls the empty prediction step on baseline0 and then serializes against it. The result
        /// is therefore the same as SerializeCombined with baseline0, and baseline1 and baseline2
        /// have no effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline0, [NoAlias][ReadOnly]IntPtr baseline1, [NoAlias][ReadOnly]IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var snapshotData = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            // Declared without ref, so it is a local copy, and any change made by the prediction
            // step would not reach the caller's baseline0 buffer.
            var baseline0Data = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            ref var baseline1Data = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            ref var baseline2Data = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
            PredictDeltaGenerated(ref baseline0Data, ref baseline1Data, ref baseline2Data, ref predictor);
            SerializeCombinedGenerated(ref snapshotData, ref baseline0Data, changeMaskData, startOffset, ref writer, in compressionModel);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var snapshotData = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineData = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            SerializeCombinedGenerated(ref snapshotData, ref baselineData, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Relies on a mask already written at startOffset, unlike SerializeCombined, which
        /// computes its own.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var snapshotData = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineData = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            SerializeGenerated(ref snapshotData, ref baselineData, changeMaskData, startOffset,  ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline)
        {
            ref var snapshotData = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var baselineData = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref snapshotData, ref baselineData);
        }

        /// <summary>
        /// Works on live component memory, not snapshot memory, so both pointers must point to
        /// FirstPersonPlayerNetworkInput values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias][ReadOnly]IntPtr backup)
        {
            ref var typedComponent = ref GhostComponentSerializer.TypeCast<FirstPersonPlayerNetworkInput>(component);
            ref var typedBackup = ref GhostComponentSerializer.TypeCast<FirstPersonPlayerNetworkInput>(backup);
            RestoreFromBackupGenerated(ref typedComponent, ref typedBackup);
        }

        /// <summary>
        /// This static entry point wraps an instance method so that it can be stored in the State
        /// as a PortableFunctionPointer. The struct has no instance fields, so a default instance
        /// behaves the same as any other.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer).RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer).PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        /// <summary>
        /// The parameter order differs from Deserialize, with snapshot and baseline first, and it
        /// is reordered here to fit the DeserializeDelegate shape.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer).Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Batch serialization of count entities is handed to ComponentSerializationHelper,
            // along with the snapshot offset, stride and mask offset that locate this component
            // inside each entity's snapshot.
            ComponentSerializationHelper<FirstPersonPlayerNetworkInput,Snapshot,RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer>.PostSerializeComponents(default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // This is the same batch pattern, but it also passes componentData, so the helper
            // works from the live components as well as the snapshots.
            ComponentSerializationHelper<FirstPersonPlayerNetworkInput,Snapshot,RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer>.SerializeComponents(default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, in compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Copies count components into their snapshot slots. componentStride and
            // snapshotStride let the helper step through arrays where the two sides have different
            // spacing.
            ComponentSerializationHelper<FirstPersonPlayerNetworkInput,Snapshot,RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // This is the reverse batch copy, which ends in CopyFromSnapshot and so takes the
            // before-snapshot value for each entity.
            ComponentSerializationHelper<FirstPersonPlayerNetworkInput,Snapshot,RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(RalroLio_FirstPersonPlayerNetworkInputGhostComponentSerializer));
        }

        /// <summary>
        /// Returns a copy of the cached state. If the world does not match, the returned state has
        /// no function pointers, and a later call in a matching world fills them in.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // The two hashes are fixed values tied to this component's field layout and
                // variant. The send settings limit sending to predicted clients and allow sending
                // to the owner.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 12191065282861156174,
                    ComponentType = ComponentType.ReadWrite<FirstPersonPlayerNetworkInput>(),
                    ComponentSize = UnsafeUtility.SizeOf<FirstPersonPlayerNetworkInput>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.OnlyPredictedClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 75692918669023548,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // For a zero-sized component type, the size is forced to 0 instead of the value
                // from SizeOf.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;

                // The flag takes the setup result, so a failed world check does not mark the state
                // as initialized.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Flags are compared as plain ints against the constants, and each constant needs all
            // of its bits present.
            var worldFlags = (int)systemState.WorldUnmanaged.Flags;
            if ((worldFlags & GameServerWorldFlags) != GameServerWorldFlags
                && (worldFlags & GameClientWorldFlags) != GameClientWorldFlags
                && (worldFlags & GameThinClientWorldFlags) != GameThinClientWorldFlags)
            {
                // Returning false before any assignment leaves every function-pointer field of the
                // state unset for worlds that match none of the combinations.
                return false;
            }
            // Each delegate slot is bound to the matching AOT_ method. CopyFromSnapshot and
            // CopyToSnapshot share one delegate type and differ only in the method bound to them.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }

        /// <summary>
        /// The explicit interface members forward unchanged to the public methods, so calls through
        /// IGhostSerializer and direct calls run the same code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component) =>
            CopyToSnapshot(in serializerState, snapshot, component);

        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter) =>
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);

        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) =>
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);

        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) =>
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) =>
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);

        /// <summary>
        /// Argument order is kept as it is in the interface, and only the in modifier on
        /// compressionModel is left to the callee.
        /// </summary>
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline) =>
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
    }

}
