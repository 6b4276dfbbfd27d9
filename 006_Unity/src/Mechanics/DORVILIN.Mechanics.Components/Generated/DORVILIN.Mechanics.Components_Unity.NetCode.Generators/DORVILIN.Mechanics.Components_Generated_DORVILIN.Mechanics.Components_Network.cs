/*
 * Replicates the MaterialSwitcherCounter component's single unsigned count field through Unity
 * NetCode ghost snapshots. GetState builds a static GhostComponentSerializer.State and attaches
 * Burst function pointers to the AOT_ entry points only when the world is a server, client or thin
 * client. Those entry points pass batches to ComponentSerializationHelper with a default instance
 * of this struct. The instance methods reinterpret raw pointers as Snapshot or
 * MaterialSwitcherCounter and forward to the static bodies that do the work. On the wire, one
 * change-mask bit decides whether count is written as a packed delta against a baseline or left
 * out and taken from that baseline on read.
 */
using System;
using AOT;
using DORVILIN.Mechanics.Components.Network;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Mathematics;

namespace DortaVio
{
    [BurstCompile]
    public unsafe struct DortaVio_MaterialSwitcherCounterGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// One mask bit per replicated field. count is the only field, so bit 0 tracks it. The code
        /// that writes the mask and the code that reads it both pass this width, so they stay
        /// aligned only while it is unchanged.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Per-entity snapshot layout: one UInt32, which gives 4 bytes. SizeInSnapshot and the
        /// state's SnapshotSize both report this size, and every pointer cast below assumes the
        /// layout begins at offset 0.
        /// </summary>
        internal struct Snapshot
        {
            public UInt32 count;
        }
        public int ChangeMaskSizeInBits { get { return ChangeMaskBits; } }
        public bool HasGhostFields { get { return true;} }
        /// <summary>
        /// Measured from the struct rather than hard-coded, so adding a field to Snapshot updates
        /// the size reported here.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref MaterialSwitcherCounter component)
        {
                // A plain copy with no quantization or scaling, so the snapshot holds exactly the
                // component's value.
                snapshot.count = component.count;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref MaterialSwitcherCounter component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
                // Only snapshotBefore is read. The interpolation factors and snapshotAfter are
                // ignored, so count steps from one value to the next instead of blending. For
                // example, with before=3, after=4 and factor 0.5 the component still receives 3.
                component.count = snapshotBefore.count;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void RestoreFromBackupGenerated(ref MaterialSwitcherCounter component, ref MaterialSwitcherCounter backup)
        {
            // Copies the saved count from the backup buffer back into the live component,
            // overwriting whatever it held.
            component.count = backup.count;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // PredictInt works on int, so count is cast to int and back. Both casts run unchecked,
            // so large values survive the round trip: 4000000000u becomes -294967296 and returns
            // as 4000000000u. The result overwrites the snapshot argument, which came in holding
            // baseline0.
            snapshot.count = (uint)predictor.PredictInt((int)snapshot.count, (int)baseline1.count, (int)baseline2.count);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Set to 1 only when count differs from the baseline. Baseline 7 and snapshot 7 give
            // 0; baseline 7 and snapshot 8 give 1.
            UInt32 changeMask = 0;
            changeMask = (snapshot.count != baseline.count) ? 1u : 0;
            // Stores the bit at startOffset in the shared mask buffer, where SerializeGenerated
            // and DeserializeGenerated later read it at the same offset.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads the mask stored by CalculateChangeMask. That method must already have run for
            // this snapshot, baseline and offset, or the wrong bit decides what is written.
            UInt32 changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // When the bit is clear nothing is written for count, and the reader, seeing the same
            // clear bit, copies the baseline instead. With a set bit, baseline 7 and snapshot 8,
            // only the packed difference is emitted.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.count, baseline.count, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Computes the mask and writes the value in one pass, without a prior
            // CalculateChangeMask call. The mask is stored only after writing, so the buffer still
            // records which fields were sent.
            UInt32 changeMask = 0;
            changeMask = (snapshot.count != baseline.count) ? 1u : 0;
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedUIntDelta(snapshot.count, baseline.count, compressionModel);
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Mirror of SerializeGenerated. The reader must use the same mask bits and the same
            // baseline as the writer, otherwise the packed values are decoded against the wrong
            // base and the rest of the stream is misread.
            UInt32 changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A set bit means a packed delta follows and is applied to baseline.count. A clear bit
            // means no bits were sent, so the baseline value is reused unchanged.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.count = reader.ReadPackedUIntDelta(baseline.count, compressionModel);
            else
                snapshot.count = baseline.count;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            // TypeCast at offset 0 reinterprets each raw pointer as a reference, so the copy
            // writes straight into the caller's snapshot buffer.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<MaterialSwitcherCounter>(component, 0));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            // snapshotAfter and both factors are forwarded but unused by the body, which reads
            // only snapshotBefore.
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<MaterialSwitcherCounter>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // dst is both the baseline0 input and the output. After the call, the buffer behind
            // snapshotData holds the predicted value instead of its original contents.
            ref var dst = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var bl1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var bl2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref dst, ref bl1, ref bl2, ref predictor);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly] [NoAlias] IntPtr snapshot, [ReadOnly] [NoAlias] IntPtr baseline0, [ReadOnly] [NoAlias] IntPtr baseline1, [ReadOnly] [NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Assigning the ref result to var copies the baseline into a local. The prediction
            // then overwrites the copy, leaving the caller's baseline0 buffer untouched.
            var snapshotBaseline0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref snapshotBaseline0, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // The snapshot is delta-encoded against the predicted value, not the raw baseline. If
            // the prediction matches the snapshot's count exactly, the mask bit is 0 and no bits
            // are written for count.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref snapshotBaseline0, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly] [NoAlias] IntPtr snapshot, [ReadOnly] [NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Uses the baseline as given, with no prediction step, and produces the same mask bit
            // and stream bits as the method above would against an unpredicted baseline.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly] [NoAlias] IntPtr snapshot, [ReadOnly] [NoAlias] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Relies on a change mask already present at startOffset. SerializeCombined is the
            // variant that computes the mask itself.
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            // The mask pointer arrives as changeMask and is passed on as changeMaskData.
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            // Both pointers are read as whole components, so the backup buffer must hold a
            // MaterialSwitcherCounter layout.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<MaterialSwitcherCounter>(component, 0), ref GhostComponentSerializer.TypeCast<MaterialSwitcherCounter>(backup, 0));
        }

        /// <summary>
        /// Static, so one cached state is shared by every world in the process. The flag turns true
        /// only once function pointers have been attached successfully.
        /// </summary>
        static bool s_StateInitialized;
        static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Builds the state on first use. Later calls return the cached copy by value, so callers
        /// that change their copy leave the cache unchanged.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // If the first caller's world is not a network world, SetupFunctionPointers returns
            // false and the flag stays false. The state is then rebuilt on the next call, and the
            // copy returned this time has no function pointers.
            if (!s_StateInitialized)
            {
                // The two hash values are fixed constants carried with the state. Component and
                // snapshot sizes are measured from the types, and ChangeMaskBits reuses the same
                // constant the serialize and deserialize code use.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 11314720511877136130ul,
                    ComponentType = ComponentType.ReadWrite<MaterialSwitcherCounter>(),
                    ComponentSize = UnsafeUtility.SizeOf<MaterialSwitcherCounter>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 7922683668368624010ul,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A zero-sized component type is reported as taking no component data, whatever
                // SizeOf returned.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each flag is compared as a full mask, so the world must carry at least one of the
            // three roles completely. Any other world, such as a plain local simulation, leaves
            // the state without pointers.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // Each pointer wraps one of the static AOT_ methods below, which are the entry points
            // the state exposes for calls from Burst-compiled code.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);

            // Reaching here is the only way GetState marks the cache initialized.
            return true;
        }

        /// <summary>
        /// DisableDirectCall means these methods are entered through the function pointers set
        /// above rather than called directly from C#.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // A default instance is enough because the struct has no instance fields; all of its
            // state lives in statics and constants.
            ComponentSerializationHelper<MaterialSwitcherCounter,Snapshot,DortaVio_MaterialSwitcherCounterGhostComponentSerializer>.PostSerializeComponents(default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer),
            snapshotData,
            snapshotOffset,
            snapshotStride,
            maskOffsetInBits,
            count,
            baselines,
            ref writer,
            ref compressionModel,
            entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // compressionModel arrives by ref but is passed on as a plain argument, while
            // stateData carries the serializer state through to the helper.
            ComponentSerializationHelper<MaterialSwitcherCounter,Snapshot,DortaVio_MaterialSwitcherCounterGhostComponentSerializer>.SerializeComponents(default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer),
            stateData,
            snapshotData,
            snapshotOffset,
            snapshotStride,
            maskOffsetInBits,
            componentData,
            count,
            baselines,
            ref writer,
            compressionModel,
            entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Unlike the two methods above, the helper takes the serializer instance as its last
            // argument here.
            ComponentSerializationHelper<MaterialSwitcherCounter,Snapshot,DortaVio_MaterialSwitcherCounterGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Uses the same delegate type as CopyToSnapshot, so the data flows from snapshot to
            // component only because of which helper method is called.
            ComponentSerializationHelper<MaterialSwitcherCounter,Snapshot,DortaVio_MaterialSwitcherCounterGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // Per-entity callback. It works on one component and one backup rather than on a
            // strided batch.
            var serializer = default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer);
            serializer.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // snapshotData is overwritten with the prediction, as described for PredictDelta.
            var serializer = default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer);
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // The argument order changes here: the delegate supplies the snapshot and baseline
            // first, while Deserialize expects them last.
            var serializer = default(DortaVio_MaterialSwitcherCounterGhostComponentSerializer);
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Explicit interface implementations forward to the public methods, so calls through
        /// IGhostSerializer run the same code as direct calls.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        /// <summary>
        /// Forwards by value and turns compressionModel into an in argument, matching the public
        /// method's signature.
        /// </summary>
        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        /// <summary>
        /// Like the other forwards, this adds no checks; the pointers must already refer to
        /// correctly sized snapshot buffers.
        /// </summary>
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}
