/*
 * Replicates the float Phase of InAirAnimationData as a one-int snapshot for ghost networking,
 * scaling it by 1000 and rounding, so 0.001 is the smallest step that survives. Each component
 * gets a single change-mask bit, set when the snapshot's Phase differs from the baseline's.
 * Changed values are written as packed int deltas; the reader uses the same bit to either read a
 * delta or copy the baseline value. GetState builds one static State per process, and the static
 * AOT_ entry points in it are registered as portable function pointers. Those entry points forward
 * to ComponentSerializationHelper or to the instance methods, which cast raw pointers to typed
 * refs before doing the work.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using AOT;

namespace Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid
{
    /// <summary>
    /// A stateless serializer with no instance fields, so every fresh instance created by the AOT_
    /// entry points behaves the same; all shared data lives in the two static fields.
    /// </summary>
    [BurstCompile]
    public struct Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// One mask bit covers the whole component because Phase is its only replicated field; this
        /// value feeds both ChangeMaskSizeInBits and State.ChangeMaskBits, and the mask offsets in
        /// every method below advance by exactly this count.
        /// </summary>
        private const int ChangeMaskBits = 1;

        /// <summary>
        /// Static, so it is shared by every world in the process; it stays false until
        /// SetupFunctionPointers succeeds, which makes GetState retry construction on its next
        /// call.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// The cached descriptor that GetState hands out, including the function pointers assigned
        /// in SetupFunctionPointers.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
        
        public int ChangeMaskSizeInBits => ChangeMaskBits;

        public bool HasGhostFields => true;

        /// <summary>
        /// Matches State.SnapshotSize below; Snapshot holds a single int, so each entity's slot for
        /// this component is 4 bytes.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref Samples.HelloNetcode.Hybrid.InAirAnimationData component)
        {
            // Quantizes by scaling and rounding to nearest: Phase 0.12345 becomes 123.45, which
            // rounds to 123. A Phase of -0.0006 becomes -0.6, which rounds to -1.
            snapshot.Phase = (int) (math.round(component.Phase*1000f));
        }

        
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref Samples.HelloNetcode.Hybrid.InAirAnimationData component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Inverse of the quantization: 123 becomes 0.123. Only snapshotBefore is read, so the
            // interpolation factors and snapshotAfter have no effect on the result.
            component.Phase = snapshotBefore.Phase * 0.001f;
        }

        
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref Samples.HelloNetcode.Hybrid.InAirAnimationData component, ref Samples.HelloNetcode.Hybrid.InAirAnimationData backup)
        {
            // Copies the float directly from the component backup without quantizing, so the
            // restored value keeps full precision.
            component.Phase = backup.Phase;
        }
        
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // PredictInt derives a predicted value from the two older baselines and the current
            // value, then writes it back over snapshot.Phase, changing the snapshot in place.
            snapshot.Phase = predictor.PredictInt(snapshot.Phase, baseline1.Phase, baseline2.Phase);
        }
        
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = 0;
            // Integer comparison on the quantized value, so float changes smaller than half of
            // 0.001 do not set the bit. For example, 0.1231 and 0.1234 both store 123.
            changeMask = (!snapshot.Phase.Equals(baseline.Phase)) ? 1u : 0;
            // Writes exactly one bit at startOffset; the reader must locate this same bit in
            // Deserialize.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
        }

        
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Relies on the bit that CalculateChangeMask already stored at startOffset. If that
            // call was skipped, the stale bit decides whether anything is written, and the stream
            // falls out of step with the reader.
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1) & 1) != 0)
                writer.WritePackedIntDelta(snapshot.Phase, baseline.Phase, compressionModel);
        }

        /// <summary>
        /// Computes the change bit and writes the delta in one pass. This is the path to use when
        /// CalculateChangeMask has not run first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            uint changeMask = (!snapshot.Phase.Equals(baseline.Phase)) ? 1u : 0u;
            // Unchanged values write nothing, so an unchanged component costs only its mask bit.
            if ((changeMask & 1) != 0)
                writer.WritePackedIntDelta(snapshot.Phase, baseline.Phase, compressionModel);

            // The mask is stored after the payload so the mask data matches what was written, and
            // Deserialize on the other side can read it.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
        }

        
       [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The reader must hold the same mask bit and the same baseline value the writer used;
            // otherwise the packed delta decodes to a wrong Phase or the bit stream goes out of
            // alignment.
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1) & 1) != 0)
            {
                snapshot.Phase = reader.ReadPackedIntDelta(baseline.Phase, compressionModel);
            }
            else
            {
                // A cleared bit means no data was written for this component, so the baseline
                // value carries over unchanged.
                snapshot.Phase = baseline.Phase;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias, ReadOnly]IntPtr component)
        {
            // TypeCast reinterprets the raw pointers as refs to Snapshot and to the component;
            // callers must pass memory laid out as those types.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.InAirAnimationData>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly]IntPtr snapshotBefore, [NoAlias, ReadOnly]IntPtr snapshotAfter)
        {
            // Both snapshot pointers are cast and passed on, though the inner method only reads
            // snapshotBefore.
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.InAirAnimationData>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly]IntPtr snapshot, [NoAlias, ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // The three refs alias caller memory, so the prediction below overwrites the Phase
            // stored at snapshotData.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly, NoAlias]IntPtr snapshot, [ReadOnly, NoAlias]IntPtr baseline0, [ReadOnly, NoAlias]IntPtr baseline1, [ReadOnly, NoAlias]IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias, ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // A var assignment from a ref return copies the struct, so the prediction below
            // changes this local copy and leaves the memory at baseline0 untouched.
            var baselineData = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // Replaces the copy's Phase with the value predicted from baseline1 and baseline2. The
            // delta is then taken against that prediction, so the reader must run the same
            // prediction to recover the value.
            PredictDeltaGenerated(ref baselineData, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Uses the combined path, so the change bit compares the snapshot with the predicted
            // baseline rather than with baseline0, and it is stored in the mask here.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baselineData, changeMaskData, startOffset, ref writer, in compressionModel);
        }

                [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly, NoAlias]IntPtr snapshot, [ReadOnly, NoAlias]IntPtr baseline, [NoAlias, ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// The two-step counterpart of SerializeCombined; CalculateChangeMask must have filled the
        /// mask bit for this startOffset first.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly, NoAlias]IntPtr snapshot, [ReadOnly, NoAlias]IntPtr baseline, [NoAlias, ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias, ReadOnly]IntPtr baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias, ReadOnly]IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.InAirAnimationData>(component), ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.InAirAnimationData>(backup));
        }

        /// <summary>
        /// Builds the State on first use and caches it in static fields. When the world is not a
        /// server, client or thin client, the State is still returned, but without the function
        /// pointers that SetupFunctionPointers would assign, and it is rebuilt on the next call.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // The hash values and the strategy index are passed through as given; the
                // component type, sizes and mask width are all derived from the types in this
                // struct.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 4261725227410246923,
                    ComponentType = ComponentType.ReadWrite<Samples.HelloNetcode.Hybrid.InAirAnimationData>(),
                    ComponentSize = UnsafeUtility.SizeOf<Samples.HelloNetcode.Hybrid.InAirAnimationData>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.AllPredicted,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 15415481291524074068,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // Zero-sized component types report a size of 0, replacing whatever SizeOf gave
                // for the empty struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The initialized flag takes the setup result, so construction repeats until a
                // world with one of the accepted flags calls in.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Each flag test masks the world flags and requires every bit of that flag to be present.
        /// A world that passes none of the three tests leaves the State's pointers unassigned and
        /// returns false.
        /// </summary>
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Only client and server world knows about the generated serializers. If this system is part of a different world, the function pointers cannot be set
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer && (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient && (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
            {
                return false;
            }
        // Wraps static methods marked for Burst and for native callbacks, so the pointers can be
        // invoked from native or Burst code without a managed delegate instance.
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
        /// Forwards the batch arguments (snapshot stride, offset, count, baselines and mask offset)
        /// unchanged to the generic helper, which is closed over the component, snapshot and
        /// serializer types of this file.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.InAirAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer>.PostSerializeComponents(new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        /// <summary>
        /// The same forwarding pattern as AOT_PostSerialize, with the component data and serializer
        /// state pointer added.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.InAirAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer>.SerializeComponents(new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        /// <summary>
        /// Moves component values into snapshots for count entities, using the given component and
        /// snapshot strides through the helper.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.InAirAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer());
        }
        /// <summary>
        /// The reverse of AOT_CopyToSnapshot; the per-entity result comes from
        /// CopyFromSnapshotGenerated above, so only snapshotBefore's value reaches the component.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.InAirAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // A default instance is sufficient because the struct holds no instance state.
            var serializer = new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Goes through the public PredictDelta, which overwrites Phase at snapshotData with
            // the predicted value.
            var serializer = new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer();
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // The ref compression model is passed to an in parameter, and the argument order is
            // rearranged to match Deserialize's signature.
            var serializer = new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_InAirAnimationDataGhostComponentSerializer();
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Explicit interface members forward to the public methods, so calls through
        /// IGhostSerializer and direct calls behave the same.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.SerializeWithPredictedBaseline(IntPtr snapshot, IntPtr baseline0, IntPtr baseline1, IntPtr baseline2, ref GhostDeltaPredictor predictor, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }

        /// <summary>
        /// Wire-level layout of the component. Its single int holds Phase multiplied by 1000 and
        /// rounded, and it is the type every snapshot and baseline pointer in this struct is cast
        /// to.
        /// </summary>
        internal struct Snapshot
        {
            public int Phase;
        }
    }
}
