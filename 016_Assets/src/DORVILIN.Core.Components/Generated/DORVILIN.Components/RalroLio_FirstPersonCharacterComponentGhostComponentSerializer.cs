/*
 * Converts a first-person character component's two float angle fields into a compact integer
 * snapshot and back, for ghost network replication. Each angle is stored as a rounded integer in
 * thousandths. A two-bit change mask marks which of the two fields differ from a baseline, and
 * only those fields are written as packed deltas. GetState builds a cached descriptor once per
 * process and fills it with Burst-compiled function pointers, but only in game server, client or
 * thin-client worlds. Those pointer entry points create a fresh instance of this field-less struct
 * and forward to the public methods, which reinterpret raw pointers and call the private static
 * implementations.
 */
using System;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using DORVILIN.Components;
using System.Runtime.CompilerServices;

namespace RalroLio
{
    /// <summary>
    /// Stateless serializer with no instance fields, so the AOT entry points can build a default
    /// instance per call and lose nothing.
    /// </summary>
    [global::Unity.Burst.BurstCompile]
    public struct RalroLio_FirstPersonCharacterComponentGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// Wire and buffer layout of one component in a snapshot: two ints holding each angle
        /// multiplied by 1000 and rounded. SizeInSnapshot and the cached SnapshotSize are both
        /// taken from this struct, so adding a field changes both.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Yaw in thousandths of a degree; a component value of 90.5 is stored as 90500.
            /// </summary>
            public int CharacterYDegrees;
            /// <summary>
            /// Pitch, using the same thousandths scale as the yaw field.
            /// </summary>
            public int ViewPitchDegrees;
        }

        /// <summary>
        /// One bit per snapshot field: bit 0 is the yaw field and bit 1 is the pitch field. Every
        /// mask read and write below uses this width.
        /// </summary>
        private const int ChangeMaskBits = 2;
        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds, so a call from a world without
        /// the needed flags leaves it false and the next call builds the state again.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Process-wide cached descriptor returned by GetState and shared by every world that calls
        /// it.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;

        /// <summary>
        /// Two ints, so each component uses 8 bytes of snapshot buffer.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// Quantizes with rounding to nearest. For example, 12.3456 becomes 12345.6, which rounds
        /// to 12346 and later decodes as 12.346, so precision beyond 0.001 degree is lost. The
        /// scaled value must fit in an int, which limits magnitudes to about 2,147,483 degrees.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref DORVILIN.Components.FirstPersonCharacterComponent component)
        {
            snapshot.CharacterYDegrees = (int) math.round(component.CharacterYDegrees * 1e3f);
            snapshot.ViewPitchDegrees = (int) math.round(component.ViewPitchDegrees * 1e3f);
        }

        /// <summary>
        /// Decodes both snapshots back to floats and blends them linearly. With before = 10000,
        /// after = 20000 and a factor of 0.25, the result is lerp(10.0, 20.0, 0.25) = 12.5. A
        /// factor of 0 gives exactly the before value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref DORVILIN.Components.FirstPersonCharacterComponent component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // The smoothed factor argument is replaced by the raw one, so both fields blend with
            // the raw factor and the first float parameter has no effect.
            snapshotInterpolationFactor = snapshotInterpolationFactorRaw;
            {
                var deserializedC = snapshotBefore.CharacterYDegrees * 1e-3f;
                var deserializedD = snapshotAfter.CharacterYDegrees * 1e-3f;
                component.CharacterYDegrees = math.lerp(deserializedC, deserializedD, snapshotInterpolationFactor);
            }
            snapshotInterpolationFactor = snapshotInterpolationFactorRaw;
            {
                var deserializedC = snapshotBefore.ViewPitchDegrees * 1e-3f;
                var deserializedD = snapshotAfter.ViewPitchDegrees * 1e-3f;
                component.ViewPitchDegrees = math.lerp(deserializedC, deserializedD, snapshotInterpolationFactor);
            }
        }

        /// <summary>
        /// Copies both angle fields from the backup component back into the live component, undoing
        /// any changes made since the backup.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref DORVILIN.Components.FirstPersonCharacterComponent component, ref DORVILIN.Components.FirstPersonCharacterComponent backup)
        {
            component.CharacterYDegrees = backup.CharacterYDegrees;
            component.ViewPitchDegrees = backup.ViewPitchDegrees;
        }

        /// <summary>
        /// Overwrites each field of the snapshot in place with the predictor's result for that
        /// field and the matching fields of the two baselines. The snapshot's prior contents are
        /// lost, so callers pass a copy when the original is still needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.CharacterYDegrees = predictor.PredictInt(snapshot.CharacterYDegrees, baseline1.CharacterYDegrees, baseline2.CharacterYDegrees);
            snapshot.ViewPitchDegrees = predictor.PredictInt(snapshot.ViewPitchDegrees, baseline1.ViewPitchDegrees, baseline2.ViewPitchDegrees);
        }

        /// <summary>
        /// Compares the snapshot with the baseline and stores the two-bit result at startOffset in
        /// the shared mask buffer. For example, yaw 5000 against 4000 with pitch unchanged gives
        /// mask 1, and both fields changed gives mask 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (snapshot.CharacterYDegrees != baseline.CharacterYDegrees) ? 1u : 0;
            changeMask |= (snapshot.ViewPitchDegrees != baseline.ViewPitchDegrees) ? (1u << 1) : 0;
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Writes only the fields whose bit is set, each as a packed delta from the baseline. The
        /// mask is read back from the buffer, so CalculateChangeMask must already have run for this
        /// snapshot and offset; otherwise stale bits decide what is written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // Yaw is written before pitch; DeserializeGenerated reads them in the same order, so
            // the two must stay in step.
            if ((changeMask & (1u << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.CharacterYDegrees, baseline.CharacterYDegrees, compressionModel);
            if ((changeMask & (1u << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.ViewPitchDegrees, baseline.ViewPitchDegrees, compressionModel);
        }

        /// <summary>
        /// Computes the mask and writes the changed fields in a single pass, then stores the mask.
        /// No earlier CalculateChangeMask call is needed, and the stored mask still matches what
        /// was written.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = (snapshot.CharacterYDegrees != baseline.CharacterYDegrees) ? 1u : 0;
            if ((changeMask & (1u << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.CharacterYDegrees, baseline.CharacterYDegrees, compressionModel);
            changeMask |= (snapshot.ViewPitchDegrees != baseline.ViewPitchDegrees) ? (1u << 1) : 0;
            if ((changeMask & (1u << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.ViewPitchDegrees, baseline.ViewPitchDegrees, compressionModel);
            // The mask is stored only after both comparisons, so it holds the bits for both
            // fields.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Rebuilds a full snapshot from the stream. Fields whose bit is clear are copied from the
        /// baseline, so the output is complete even when nothing was sent. With a mask of 2, for
        /// example, yaw comes straight from the baseline and only pitch is read as a delta.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask comes from the change-mask buffer, not the stream, so it must already be in
            // place at startOffset before this runs.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1u << 0)) != 0)
                snapshot.CharacterYDegrees = reader.ReadPackedIntDelta(baseline.CharacterYDegrees, compressionModel);
            else
                snapshot.CharacterYDegrees = baseline.CharacterYDegrees;
            if ((changeMask & (1u << 1)) != 0)
                snapshot.ViewPitchDegrees = reader.ReadPackedIntDelta(baseline.ViewPitchDegrees, compressionModel);
            else
                snapshot.ViewPitchDegrees = baseline.ViewPitchDegrees;
        }

        /// <summary>
        /// Reinterprets the raw pointers as a Snapshot and a component. The memory must really have
        /// those layouts, since TypeCast performs no check.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterComponent>(component));
        }

        /// <summary>
        /// Pointer-based entry into the interpolating decode; both snapshot pointers must point at
        /// Snapshot-sized data.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterComponent>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        /// <summary>
        /// Pointer-based entry that fills this component's two bits of the change mask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        /// <summary>
        /// Resolves all three pointers to snapshot references and runs the in-place prediction on
        /// the first one.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Serializes against a predicted baseline instead of baseline0 itself. The prediction is
        /// built from baseline0, baseline1 and baseline2, and the deltas are written relative to
        /// it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline0, [NoAlias, ReadOnly] IntPtr baseline1, [NoAlias, ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var baselineOriginal = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // A struct copy, because PredictDeltaGenerated overwrites its first argument;
            // predicting straight on baselineOriginal would change the caller's stored baseline0.
            var baselinePredicted = baselineOriginal;
            PredictDeltaGenerated(ref baselinePredicted, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Uses the combined path, so the change mask is computed against the predicted
            // baseline, not against baseline0.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baselinePredicted, changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Pointer-based entry that computes the mask and writes the changed fields in one step.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Pointer-based entry that relies on a change mask already stored by CalculateChangeMask.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        /// <summary>
        /// Pointer-based entry that decodes into the snapshot pointer; the baseline is only read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// Pointer-based entry that restores a component from its backup copy; both pointers must
        /// point at component-sized data.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterComponent>(component), ref GhostComponentSerializer.TypeCast<DORVILIN.Components.FirstPersonCharacterComponent>(backup));
        }

        /// <summary>
        /// Returns the cached descriptor, building it on the first successful call. If the world
        /// flags check fails, the descriptor is still returned, but without function pointers, and
        /// it is rebuilt on the next call.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref Unity.Entities.SystemState state)
        {
            if (!s_StateInitialized)
            {
                // Sizes are taken from the component and Snapshot types, and ChangeMaskBits reuses
                // the constant that the mask code uses, so these agree with the methods above.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 11075721261378835979,
                    ComponentType = Unity.Entities.ComponentType.ReadWrite<DORVILIN.Components.FirstPersonCharacterComponent>(),
                    ComponentSize = UnsafeUtility.SizeOf<DORVILIN.Components.FirstPersonCharacterComponent>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = Unity.NetCode.GhostPrefabType.All,
                    SendMask = Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 16129822607096817114,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0
                };
                // A tag component with no data reports a component size of 0 instead of the result
                // of SizeOf.
                if (s_State.ComponentType.IsZeroSized)
                {
                    s_State.ComponentSize = 0;
                }
                // The flag records whether the pointers were installed, not merely whether the
                // descriptor was built.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Installs the seven Burst entry points into the descriptor and reports whether it did so.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref Unity.Entities.SystemState systemState)
        {
            // Requires Game together with one of GameServer, GameClient or GameThinClient. A world
            // flagged only Game, or only GameClient, fails all three checks, gets false, and no
            // pointers are set.
            if ((systemState.WorldUnmanaged.Flags & (WorldFlags.Game | WorldFlags.GameServer)) != (WorldFlags.Game | WorldFlags.GameServer)
                && (systemState.WorldUnmanaged.Flags & (WorldFlags.Game | WorldFlags.GameClient)) != (WorldFlags.Game | WorldFlags.GameClient)
                && (systemState.WorldUnmanaged.Flags & (WorldFlags.Game | WorldFlags.GameThinClient)) != (WorldFlags.Game | WorldFlags.GameThinClient))
                return false;
            // Each pointer targets a static method below, so it stays valid for the life of the
            // process and can be shared through the static cache.
            state.PostSerialize = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new Unity.NetCode.PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }
        /// <summary>
        /// Marked for Burst without direct calls and as a Mono callback, so it can be called
        /// through a portable function pointer in ahead-of-time builds.
        /// </summary>
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Hands a default serializer instance to the generic helper, which drives the
            // per-entity work over count snapshots spaced snapshotStride apart.
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterComponent, Snapshot, RalroLio_FirstPersonCharacterComponentGhostComponentSerializer>.PostSerializeComponents(new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // The compression model is passed by value to the helper here, while the
            // post-serialize path above passes it by reference.
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterComponent, Snapshot, RalroLio_FirstPersonCharacterComponentGhostComponentSerializer>.SerializeComponents(new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Bulk copy of count components into snapshot slots, each step using this type's
            // CopyToSnapshot logic through the helper.
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterComponent, Snapshot, RalroLio_FirstPersonCharacterComponentGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer());
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Bulk decode of count snapshots into components through the helper, which supplies
            // the interpolation inputs to each call.
            ComponentSerializationHelper<DORVILIN.Components.FirstPersonCharacterComponent, Snapshot, RalroLio_FirstPersonCharacterComponentGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer());
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // A default instance is enough, since the struct carries no state between calls.
            var serializer = new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Forwards to the pointer-based PredictDelta, which overwrites the data at
            // snapshotData in place.
            var serializer = new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer();
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // Argument order differs from the delegate: snapshot and baseline move to the end to
            // match the Deserialize signature.
            var serializer = new RalroLio_FirstPersonCharacterComponentGhostComponentSerializer();
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Explicit interface implementations forward to the public methods of the same name, so
        /// calls through the interface and direct calls run the same code.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias] IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }

        void Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias] IntPtr snapshotBefore, [NoAlias] IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void Unity.NetCode.IGhostSerializer.SerializeCombined([NoAlias] IntPtr snapshot, [NoAlias] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline([NoAlias] IntPtr snapshot, [NoAlias] IntPtr baseline0, [NoAlias] IntPtr baseline1, [NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void Unity.NetCode.IGhostSerializer.Serialize([NoAlias] IntPtr snapshot, [NoAlias] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void Unity.NetCode.IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias] IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}
