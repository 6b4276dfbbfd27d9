/*
 * Converts a LocomotionAnimationData component (a float aim pitch, a float2 direction and a float
 * phase) into a fixed-point Snapshot of four ints and back, and delta-encodes those ints against a
 * baseline for the network stream. GetState builds one shared State and fills its function
 * pointers with the AOT_ entry points, which the ghost systems call in bulk. Each entry point
 * creates a default instance of this struct, which has no instance fields, and forwards to the
 * serialization API; that API casts raw pointers and calls the *Generated statics. A three-bit
 * change mask links the passes: bit 0 is aimPitch, bit 1 covers both direction axes and bit 2 is
 * Phase. Writer and reader must walk the fields in the same order.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using UnityEngine;
using UnityEngine.Scripting;
using Unity.Networking.Transport;

namespace Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid
{
    /// <summary>
    /// Burst-compiled IGhostSerializer with no instance fields, so a default value is a complete
    /// instance; all shared state lives in the two static fields below.
    /// </summary>
    [BurstCompile]
    public struct Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Network form of the component: every float is stored as round(value * 1000) in an int,
        /// giving a resolution of 0.001. Four ints, so SizeInSnapshot and State.SnapshotSize are
        /// both 16 bytes.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Example: aimPitch 0.12345 becomes round(123.45) = 123 and reads back as 0.123. The
            /// scaled value must fit an int, so magnitudes above about 2,147,483 cannot be
            /// represented.
            /// </summary>
            public int aimPitch;
            /// <summary>
            /// The float2 Direction is split into two ints; they share change mask bit 1, so a
            /// change in either axis sends both.
            /// </summary>
            public int Direction_x;
            public int Direction_y;
            public int Phase;
        }
        /// <summary>
        /// One bit per change-mask group: aimPitch (bit 0), Direction (bit 1), Phase (bit 2); four
        /// snapshot fields but only three bits.
        /// </summary>
        private const int ChangeMaskBits = 3;
        #region Utility
        /// <summary>
        /// Set only after SetupFunctionPointers succeeds, so a call from a world without a server,
        /// client or thin client flag leaves it false and the State is rebuilt on the next call.
        /// Because it is static, the first world that succeeds fixes s_State for every later
        /// caller.
        /// </summary>
        static bool s_StateInitialized;
        static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Builds the State lazily on first use. When setup fails, the returned State still carries
        /// sizes, hashes and send settings but no function pointers.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // ComponentSize and SnapshotSize are measured from the actual types, so adding a
                // field to Snapshot updates them; ChangeMaskBits and the bit numbers used in the
                // generated methods must be kept in step by hand.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 13963847852940548186UL,
                    ComponentType = ComponentType.ReadWrite<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData>(),
                    ComponentSize = UnsafeUtility.SizeOf<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 13192561418752312988UL,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A component type with no data is recorded with size 0 instead of the size
                // UnsafeUtility reports.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // Initialization is committed only when function pointers were installed; see
                // s_StateInitialized.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        /// <summary>
        /// Installs the seven AOT_ entry points into the State, but only for a world whose flags
        /// contain GameServer, GameClient or GameThinClient; for any other world it returns false
        /// and leaves the pointers unset.
        /// </summary>
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            var worldFlags = systemState.WorldUnmanaged.Flags;
            // Each test masks the flags and compares for equality, so every bit of that flag value
            // must be set; the nesting means the first match skips the remaining tests.
            if (((int)worldFlags & (int)WorldFlags.GameServer) != (int)WorldFlags.GameServer)
            {
                if (((int)worldFlags & (int)WorldFlags.GameClient) != (int)WorldFlags.GameClient)
                {
                    if (((int)worldFlags & (int)WorldFlags.GameThinClient) != (int)WorldFlags.GameThinClient)
                        return false;
                }
            }
            // The pointers target the Burst-compiled statics below, whose MonoPInvokeCallback
            // attributes name the matching delegate types.
            state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }
        #endregion
        #region Serialization implementation
        /// <summary>
        /// The AOT_ statics are the function-pointer targets; each passes a default instance of
        /// this struct so the generic helper can call back into the instance methods below.
        /// </summary>
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // Batch step over count entities, with snapshot rows snapshotStride bytes apart; this
            // struct's methods supply the per-entity work.
            ComponentSerializationHelper<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer>.PostSerializeComponents(default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        static void AOT_Serialize([NoAlias] System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // Batch serialize of count entities: the helper walks rows at snapshotStride and
            // writes into writer using compressionModel and the change masks found at
            // maskOffsetInBits.
            ComponentSerializationHelper<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer>.SerializeComponents(default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Fills count snapshot rows from count components, stepping componentStride bytes
            // through the component array and snapshotStride through the snapshot buffer.
            ComponentSerializationHelper<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Reverse direction of AOT_CopyToSnapshot: writes count components from snapshot data.
            ComponentSerializationHelper<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer));
        }

        /// <summary>
        /// Single-entity rollback: copies a saved component over the live one.
        /// </summary>
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer ser = default;
            ser.RestoreFromBackup(componentData, backupData);
        }
        /// <summary>
        /// Forwards to PredictDelta, which rewrites the snapshot at snapshotData in place.
        /// </summary>
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer ser = default;
            ser.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        /// <summary>
        /// The delegate supplies snapshot and baseline before the reader, while Deserialize takes
        /// the reader first; the forwarding call reorders the arguments.
        /// </summary>
        [BurstCompile(DisableDirectCall=true), MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_LocomotionAnimationDataGhostComponentSerializer ser = default;
            ser.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        #endregion
        #region Serialization API
        /// <summary>
        /// Reinterprets the raw pointers as Snapshot and LocomotionAnimationData; callers must pass
        /// memory laid out as those types, as no check is made.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr component)
        {
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData>(component));
        }
        /// <summary>
        /// Explicit interface implementations like this one forward to the public overloads, which
        /// carry the NoAlias and ReadOnly hints before casting.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component)
        {
            CopyToSnapshot(serializerState, snapshot, component);
        }

        /// <summary>
        /// Only snapshotBefore is used further down; snapshotAfter and both interpolation factors
        /// are passed along but not read by CopyFromSnapshotGenerated.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] System.IntPtr snapshotBefore, [NoAlias, ReadOnly] System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        /// <summary>
        /// Three change-mask bits for four snapshot fields, because the two Direction axes share
        /// bit 1.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Four ints, 16 bytes per entity in the snapshot buffer.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        /// <summary>
        /// Writes the three-bit mask at startOffset bits into changeMaskData; SerializeGenerated
        /// later reads those bits back, so this must run first on the same snapshot and baseline.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        /// <summary>
        /// Overwrites each field of the snapshot at snapshotData with the predictor's output for
        /// that field and the two baselines, so the original contents are not kept.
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
        /// Predicts a baseline from three snapshots and then delta-encodes against the prediction
        /// instead of a plain baseline.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly] [NoAlias] System.IntPtr snapshot, [ReadOnly] [NoAlias] System.IntPtr baseline0, [ReadOnly] [NoAlias] System.IntPtr baseline1, [ReadOnly] [NoAlias] System.IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly] [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Assigning the ref result to a var makes a local copy, so the prediction below
            // overwrites this copy and the memory at baseline0 stays untouched.
            var baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // For each field the baseline0 value is the first argument to PredictInt, with
            // baseline1 and baseline2 as the other two inputs; the result becomes the delta base.
            PredictDeltaGenerated(ref baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Encodes against the predicted baseline and also records the change mask, so no
            // separate CalculateChangeMask is needed on this path.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// One-pass variant: compares, writes deltas and stores the change mask together.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly] [NoAlias] System.IntPtr snapshot, [ReadOnly] [NoAlias] System.IntPtr baseline, [ReadOnly] [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.SerializeCombined([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.SerializeWithPredictedBaseline([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline0, [ReadOnly][NoAlias] System.IntPtr baseline1, [ReadOnly][NoAlias] System.IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Two-pass variant: expects CalculateChangeMask to have filled changeMaskData for this
        /// snapshot and baseline.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly] [NoAlias] System.IntPtr snapshot, [ReadOnly] [NoAlias] System.IntPtr baseline, [ReadOnly] [NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.Serialize(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Fills the snapshot from the stream, using the change mask already at changeMaskData and
        /// startOffset, and the baseline for unchanged fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias, ReadOnly] System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
        /// <summary>
        /// Restores a component from a backup of the same type; no snapshot conversion takes place,
        /// so full float precision is kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias, ReadOnly] System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData>(component), ref GhostComponentSerializer.TypeCast<global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData>(backup));
        }
        #endregion
        /// <summary>
        /// Quantizes each float to thousandths with math.round; e.g. Direction (0.7071, -0.7071)
        /// becomes (707, -707).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData component)
        {

            snapshot.aimPitch = (int)math.round(component.aimPitch*1000.0f);
            snapshot.Direction_x = (int)math.round(component.Direction.x*1000.0f);
            snapshot.Direction_y = (int)math.round(component.Direction.y*1000.0f);
            snapshot.Phase = (int)math.round(component.Phase*1000.0f);
        }
        /// <summary>
        /// Converts back by multiplying by 0.001, so 707 becomes 0.707, and a value that passed
        /// through the snapshot can differ from its source by about 0.0005. Each field is taken
        /// from snapshotBefore alone, so the component jumps to each new snapshot value with no
        /// blending.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {

            component.aimPitch = snapshotBefore.aimPitch*0.001f;
            component.Direction = new float2(snapshotBefore.Direction_x*0.001f, snapshotBefore.Direction_y*0.001f);
            component.Phase = snapshotBefore.Phase*0.001f;
        }
        /// <summary>
        /// Copies each field, including both Direction axes, one by one from backup to component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void RestoreFromBackupGenerated(ref global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData component, ref global::Samples.HelloNetcode.Hybrid.LocomotionAnimationData backup)
        {
            component.aimPitch = backup.aimPitch;
            component.Direction.x = backup.Direction.x;
            component.Direction.y = backup.Direction.y;
            component.Phase = backup.Phase;
        }
        /// <summary>
        /// PredictInt gets the current value plus the two baseline values for every field; whatever
        /// it returns replaces that field in snapshot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.aimPitch = predictor.PredictInt(snapshot.aimPitch, baseline1.aimPitch, baseline2.aimPitch);
            snapshot.Direction_x = predictor.PredictInt(snapshot.Direction_x, baseline1.Direction_x, baseline2.Direction_x);
            snapshot.Direction_y = predictor.PredictInt(snapshot.Direction_y, baseline1.Direction_y, baseline2.Direction_y);
            snapshot.Phase = predictor.PredictInt(snapshot.Phase, baseline1.Phase, baseline2.Phase);
        }
        /// <summary>
        /// A bit is set when its field differs from the baseline. Both direction comparisons OR
        /// into bit 1, e.g. Direction_x equal but Direction_y 500 vs 400 gives mask 0b010, so both
        /// axes will be sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void CalculateChangeMaskGenerated([NoAlias] ref Snapshot snapshot, [NoAlias] ref Snapshot baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = (snapshot.aimPitch != baseline.aimPitch) ? 1u : 0;
            changeMask |= (snapshot.Direction_x != baseline.Direction_x) ? (1u<<1) : 0;
            changeMask |= (snapshot.Direction_y != baseline.Direction_y) ? (1u<<1) : 0;
            changeMask |= (snapshot.Phase != baseline.Phase) ? (1u<<2) : 0;
            // Stores exactly ChangeMaskBits (3) bits at startOffset; no higher bit of changeMask
            // can be set here.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void SerializeGenerated(ref Snapshot snapshot, [NoAlias] ref Snapshot baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // The field order here, aimPitch, Direction_x, Direction_y, Phase, must match
            // DeserializeGenerated exactly, since the packed deltas carry no field tags.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);

            // A set bit writes the value relative to the baseline with the compression model; a
            // clear bit writes nothing for that field.
            if ((changeMask & (1u << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.aimPitch, baseline.aimPitch, compressionModel);
            // Bit 1 guards both axes, so when it is set two deltas follow even if only one axis
            // changed.
            if ((changeMask & (1u << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Direction_x, baseline.Direction_x, compressionModel);
            if ((changeMask & (1u << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Direction_y, baseline.Direction_y, compressionModel);
            if ((changeMask & (1u << 2)) != 0)
                writer.WritePackedIntDelta(snapshot.Phase, baseline.Phase, compressionModel);
        }

/// <summary>
/// Computes each mask bit just before the write it guards and stores the finished mask afterwards;
/// for the same inputs the stream matches what SerializeGenerated writes after
/// CalculateChangeMaskGenerated.
/// </summary>
[MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void SerializeCombinedGenerated(ref Snapshot snapshot, [NoAlias] ref Snapshot baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // E.g. aimPitch 123 against a baseline of 120 sets bit 0 and writes 123 relative to
            // 120.
            uint changeMask = (snapshot.aimPitch != baseline.aimPitch) ? 1u : 0;
            if ((changeMask & (1u << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.aimPitch, baseline.aimPitch, compressionModel);
            changeMask |= (snapshot.Direction_x != baseline.Direction_x) ? (1u<<1) : 0;
            // Both axis comparisons are folded in before either write, so bit 1 is final when the
            // two writes test it.
            changeMask |= (snapshot.Direction_y != baseline.Direction_y) ? (1u<<1) : 0;
            if ((changeMask & (1u << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Direction_x, baseline.Direction_x, compressionModel);
            if ((changeMask & (1u << 1)) != 0)
                writer.WritePackedIntDelta(snapshot.Direction_y, baseline.Direction_y, compressionModel);
            // Phase is compared last, keeping the write order aimPitch, Direction_x, Direction_y,
            // Phase.
            changeMask |= (snapshot.Phase != baseline.Phase) ? (1u<<2) : 0;
            if ((changeMask & (1u << 2)) != 0)
                writer.WritePackedIntDelta(snapshot.Phase, baseline.Phase, compressionModel);

            // The mask is stored only after all writes, so anything reading changeMaskData
            // afterwards sees the same bits that chose the writes.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        /// <summary>
        /// Mirror of SerializeGenerated: reads values in the same field order for set bits and
        /// copies baseline values for clear bits, so every Snapshot field is written whatever the
        /// mask holds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        unsafe static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, [NoAlias] ref Snapshot snapshot, [NoAlias] ref Snapshot baseline)
        {
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);

            // Decodes the value relative to baseline.aimPitch using the same compression model as
            // the writer; with the bit clear the baseline value is kept.
            if ((changeMask & (1u << 0)) != 0)
                snapshot.aimPitch = reader.ReadPackedIntDelta(baseline.aimPitch, compressionModel);
            else
                snapshot.aimPitch = baseline.aimPitch;
            // Bit 1 controls both axis reads, matching the writer, which sends both axes whenever
            // either changed.
            if ((changeMask & (1u << 1)) != 0)
                snapshot.Direction_x = reader.ReadPackedIntDelta(baseline.Direction_x, compressionModel);
            else
                snapshot.Direction_x = baseline.Direction_x;
            if ((changeMask & (1u << 1)) != 0)
                snapshot.Direction_y = reader.ReadPackedIntDelta(baseline.Direction_y, compressionModel);
            else
                snapshot.Direction_y = baseline.Direction_y;
            // Phase is read last; reading in any other order would assign the remaining deltas to
            // the wrong fields.
            if ((changeMask & (1u << 2)) != 0)
                snapshot.Phase = reader.ReadPackedIntDelta(baseline.Phase, compressionModel);
            else
                snapshot.Phase = baseline.Phase;
        }
    }
}
