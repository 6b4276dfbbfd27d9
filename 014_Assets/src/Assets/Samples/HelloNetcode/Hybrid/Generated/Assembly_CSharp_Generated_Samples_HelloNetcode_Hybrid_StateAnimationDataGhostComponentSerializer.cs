/*
 * Replicates the single integer Value of a StateAnimationData component for networked ghosts,
 * moving it between the live component, a one-int Snapshot buffer and a delta-compressed bit
 * stream. GetState builds a static description of the component once and registers Burst-compiled
 * static entry points as function pointers. Those entry points either pass a default instance of
 * this struct to ComponentSerializationHelper or call the matching instance method directly. Each
 * instance method casts raw pointers to Snapshot or component references and hands them to a
 * private static worker that does the field work. On the sending side a one-bit change mask
 * decides whether the value is written at all, and the receiving side reads that same bit to
 * choose between a stream read and a copy of the baseline.
 */
namespace Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid
{
    /// <summary>
    /// The struct has no instance fields, so a default value, a fresh new() and any other instance
    /// all behave the same. Its only shared state is the pair of static fields below.
    /// </summary>
    [global::Unity.Burst.BurstCompile]
    public struct Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer : global::Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// Wire-side copy of the component: one int that mirrors StateAnimationData.Value. Adding a
        /// field here means updating the copy, predict, change-mask, serialize and deserialize
        /// workers together, and raising ChangeMaskBits, because each of them touches Value alone.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// The only replicated field, so bit 0 of this component's change mask always refers to
            /// it.
            /// </summary>
            public int Value;
        }

        /// <summary>
        /// One bit, because one field is tracked; callers use this to reserve space in the shared
        /// change-mask buffer.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Byte size of Snapshot, which is 4 for its single int. It matches SnapshotSize in
        /// GetState because both come from the same SizeOf call, and the two must agree or buffers
        /// would be laid out with different strides.
        /// </summary>
        public int SizeInSnapshot => global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>();
        /// <summary>
        /// The explicit interface members below only forward to the public methods of the same name
        /// further down, so behaviour lives in one place whether the caller goes through
        /// IGhostSerializer or the struct directly.
        /// </summary>
        void global::Unity.NetCode.IGhostSerializer.CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr component)
        {
            // This resolves to the public CopyToSnapshot, not to itself, because an explicit
            // interface implementation cannot be called by its simple name; removing the public
            // method would make this line fail to compile rather than recurse.
            CopyToSnapshot(in serializerState, snapshot, component);
        }

        void global::Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotBefore, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }

        void global::Unity.NetCode.IGhostSerializer.SerializeCombined(global::System.IntPtr snapshot, global::System.IntPtr baseline, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Forwards unchanged; the prediction of baseline0 from baseline1 and baseline2 happens in
        /// the public method.
        /// </summary>
        void global::Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(global::System.IntPtr snapshot, global::System.IntPtr baseline0, global::System.IntPtr baseline1, global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        void global::Unity.NetCode.IGhostSerializer.Serialize(global::System.IntPtr snapshot, global::System.IntPtr baseline, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // The this. qualifier changes nothing here; it still binds to the public Serialize
            // below.
            this.Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        void global::Unity.NetCode.IGhostSerializer.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }

        /// <summary>
        /// Used in every CopyToChangeMask and CopyFromChangeMask call and in the State, so the bit
        /// count stays consistent between writing and reading the mask.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// Stays false until SetupFunctionPointers succeeds, which makes GetState rebuild the
        /// description on each call until a world with matching flags asks for it.
        /// </summary>
        private static bool s_StateInitialized = false;
        /// <summary>
        /// Static, so one copy is shared by every caller in the process, including different
        /// worlds, once it has been built.
        /// </summary>
        private static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;
        /// <summary>
        /// Builds the component description on the first successful call and returns the cached
        /// value afterwards. The state argument is used only for the world-flag check in
        /// SetupFunctionPointers.
        /// </summary>
        internal static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref global::Unity.Entities.SystemState state)
        {
            if (!s_StateInitialized)
            {
                // ComponentType and ComponentSize describe the live component, while SnapshotSize
                // describes the one-int buffer; the two are measured separately because the
                // component and the snapshot are different types.
                s_State = new global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                    GhostFieldsHash = 12835643302332788992,
                    ComponentType = global::Unity.Entities.ComponentType.ReadWrite<Samples.HelloNetcode.Hybrid.StateAnimationData>(),
                    ComponentSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Samples.HelloNetcode.Hybrid.StateAnimationData>(),
                    SnapshotSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendMask = global::Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = global::Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 10898666199895194204,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // This test uses the ECS type information rather than the SizeOf result above, so
                // the forced zero wins over whatever SizeOf reported.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0; // never copy zero sized types
                // If the world flags fail the check, the flag stays false and the function-pointer
                // members are left unassigned. s_State is still returned below, and the next call
                // builds it again from scratch.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }

            // Returned whether or not setup succeeded; callers get the pointers only once a
            // matching world has gone through here.
            return s_State;
        }

        /// <summary>
        /// Static entry point for the post-serialize step. MonoPInvokeCallback and
        /// DisableDirectCall keep it callable through a function pointer, which is how
        /// SetupFunctionPointers exposes it.
        /// </summary>
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_PostSerialize(global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, [global::Unity.Burst.NoAlias] global::System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr entityStartBit)
        {
            // Hands a default instance to the shared helper, which walks count snapshots at
            // snapshotStride from snapshotOffset; a default instance is enough because the struct
            // carries no data.
            global::Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StateAnimationData, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer>.PostSerializeComponents(default, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        /// <summary>
        /// Batch serialize entry point registered as state.Serialize; the work happens inside
        /// ComponentSerializationHelper, which calls back into this struct's instance methods.
        /// </summary>
        [global::AOT.MonoPInvokeCallbackAttribute(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_Serialize([global::Unity.Burst.NoAlias] global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, [global::Unity.Burst.NoAlias] global::System.IntPtr componentData, int count, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr baselines, ref global::Unity.Collections.DataStreamWriter writer, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr entityStartBit)
        {
            // Unlike the post-serialize call, compressionModel is passed here without ref.
            global::Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StateAnimationData, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer>.SerializeComponents(default, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        /// <summary>
        /// Copies count components into snapshot slots. componentStride and snapshotStride let one
        /// call step through packed arrays of different element sizes, for example components of
        /// ComponentSize bytes into 4-byte snapshot slots.
        /// </summary>
        [global::AOT.MonoPInvokeCallbackAttribute(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_CopyToSnapshot(global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, global::System.IntPtr componentData, int componentStride, int count)
        {
            // The trailing default is this serializer's instance, so the helper can reach
            // CopyToSnapshot for each element.
            global::Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StateAnimationData, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default);
        }

        /// <summary>
        /// Reverse of AOT_CopyToSnapshot, with the same stride rules; it is registered under the
        /// same delegate type.
        /// </summary>
        [global::AOT.MonoPInvokeCallbackAttribute(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_CopyFromSnapshot(global::System.IntPtr stateData, global::System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, global::System.IntPtr componentData, int componentStride, int count)
        {
            global::Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StateAnimationData, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default);
        }

        /// <summary>
        /// Per-entity restore entry point. It works on one component at a time, with no count or
        /// stride parameters.
        /// </summary>
        [global::AOT.MonoPInvokeCallbackAttribute(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_RestoreFromBackup(global::System.IntPtr componentData, global::System.IntPtr backupData)
        {
            // A fresh instance is as good as any other because the struct holds no fields.
            var serializer = new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }

        /// <summary>
        /// Per-entity entry point that rewrites snapshotData in place with the predictor's
        /// estimate.
        /// </summary>
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_PredictDelta(global::System.IntPtr snapshotData, global::System.IntPtr baseline1Data, global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            var serializer = new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer();
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        /// <summary>
        /// Per-entity deserialize entry point registered as state.Deserialize.
        /// </summary>
        [global::AOT.MonoPInvokeCallbackAttribute(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        private static void AOT_Deserialize(global::System.IntPtr snapshotData, global::System.IntPtr baselineData, ref global::Unity.Collections.DataStreamReader reader, ref global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset)
        {
            var serializer = new Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer();
            // The delegate passes snapshot and baseline first, but Deserialize takes them last.
            // Keeping this order matters: swapping the two pointers would write the decoded value
            // into the baseline instead of the snapshot.
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }

        /// <summary>
        /// Returns false without touching state unless the world flags pass the check, and
        /// otherwise fills all seven function-pointer slots and returns true; GetState stores that
        /// result as its initialized flag.
        /// </summary>
        private static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref global::Unity.Entities.SystemState systemState)
        {
            // Each of the three masks combines bit 0 with one higher bit (1+256, 1+512, 1+1024).
            // The check passes only when the world's flags contain both bits of at least one mask;
            // a world with bit 0 set but none of those higher bits returns false.
            if ((systemState.WorldUnmanaged.Flags & (global::Unity.Entities.WorldFlags)257) != (global::Unity.Entities.WorldFlags)257 &&
                 (systemState.WorldUnmanaged.Flags & (global::Unity.Entities.WorldFlags)513) != (global::Unity.Entities.WorldFlags)513 &&
                 (systemState.WorldUnmanaged.Flags & (global::Unity.Entities.WorldFlags)1025) != (global::Unity.Entities.WorldFlags)1025)
                return false;

            // Each PortableFunctionPointer wraps one of the static AOT_ methods above, so the
            // State carries callable pointers rather than a reference to this struct.
            state.PostSerialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            // CopyFromSnapshot and CopyToSnapshot share the CopyToFromSnapshotDelegate signature,
            // so assigning them the wrong way round would still compile; the order here must match
            // the method names.
            state.CopyFromSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            // Reached only after all seven slots are set.
            return true;
        }

        /// <summary>
        /// Sender-side copy from the live component into the snapshot; serializerState is not read.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in global::Unity.NetCode.GhostSerializerState serializerState, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshot, ref Samples.HelloNetcode.Hybrid.StateAnimationData component)
        {
            snapshot.Value = component.Value;

        }

        /// <summary>
        /// Receiver-side copy from snapshot to component.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in global::Unity.NetCode.GhostDeserializerState deserializerState, ref Samples.HelloNetcode.Hybrid.StateAnimationData component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshotBefore, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read. With before = 2 and after = 3 the component gets 2 for
            // any interpolation factor, so the integer state is copied rather than blended.
            component.Value = snapshotBefore.Value;
        }

        /// <summary>
        /// Copies a saved component value back over the live one. Both references point at full
        /// StateAnimationData values, not at Snapshot buffers.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref Samples.HelloNetcode.Hybrid.StateAnimationData component, ref Samples.HelloNetcode.Hybrid.StateAnimationData backup)
        {
            component.Value = backup.Value;
        }

        /// <summary>
        /// Overwrites snapshot.Value with the predictor's integer estimate built from the
        /// snapshot's current value and the two older baselines. Whatever snapshot refers to is
        /// changed in place.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshot, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot baseline1, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            snapshot.Value = predictor.PredictInt(snapshot.Value, baseline1.Value, baseline2.Value);
        }

        /// <summary>
        /// Compares the snapshot with its baseline and stores the result as this component's bit at
        /// startOffset in the shared mask buffer.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshot, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            // For example, snapshot 7 against baseline 5 gives 1, and 5 against 5 gives 0, which
            // later means nothing is written for this field.
            uint changeMask = (snapshot.Value != baseline.Value) ? 1 : 0u;
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Writes the value only when the bit already stored in changeMaskData is set. The mask
        /// must therefore have been filled at startOffset, for example by CalculateChangeMask,
        /// before this runs.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshot, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            var changeMask = (global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits));
            // With snapshot 7 and baseline 5, the int is encoded relative to 5 using the
            // compression model. With equal values nothing is written, and the reader must then
            // take the baseline.
            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.Value, baseline.Value, compressionModel);
        }

        /// <summary>
        /// Does in one pass what CalculateChangeMask and SerializeGenerated do in two: it computes
        /// the bit, writes the value if needed, and then stores the bit.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshot, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Computed locally instead of read from changeMaskData, so this path does not depend
            // on any earlier mask pass.
            uint changeMask = (snapshot.Value != baseline.Value) ? 1 : 0u;

            if ((changeMask & (1 << 0)) != 0)
                writer.WritePackedIntDelta(snapshot.Value, baseline.Value, compressionModel);
            // The bit is stored after the value is written, so the mask buffer ends up matching
            // exactly what went into the stream.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Mirror of the serialize workers: the same bit decides whether a packed delta is read
        /// from the stream or the baseline is reused.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot snapshot, ref Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot baseline)
        {
            // Expects changeMaskData to already hold this component's bit at startOffset, in the
            // same position the sender wrote it.
            var changeMask = (global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits));
            // Bit set: read an int encoded against baseline.Value, the same baseline the sender
            // used, for example 5, decoding to 7. Bit clear: nothing is read, and the stream
            // position stays put for the next field.
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Value = reader.ReadPackedIntDelta(baseline.Value, compressionModel);
            else
                snapshot.Value = baseline.Value;
        }

        /// <summary>
        /// Casts the raw snapshot and component pointers at offset 0 to typed references and copies
        /// Value across.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr component)
        {
            CopyToSnapshotGenerated(in serializerState,
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshot, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StateAnimationData>(component, 0));
        }

        /// <summary>
        /// Same casting pattern as CopyToSnapshot. The interpolation factors and snapshotAfter are
        /// passed through to the worker, which reads snapshotBefore alone.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState, [global::Unity.Burst.NoAlias] global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotBefore, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState,
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StateAnimationData>(component, 0),
                snapshotInterpolationFactor, snapshotInterpolationFactorRaw,
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshotBefore, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshotAfter, 0));
        }

        /// <summary>
        /// First half of the two-step send path; Serialize reads the bit this method writes at the
        /// same startOffset.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshot, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline, 0),
                changeMaskData, startOffset);
        }

        /// <summary>
        /// The three references point straight into the callers' buffers, so the prediction
        /// overwrites the data behind snapshotData.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([global::Unity.Burst.NoAlias] global::System.IntPtr snapshotData, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline1Data, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshotData, 0);
            ref var baseline1 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// Serializes snapshot against a predicted baseline instead of baseline0 itself, and stores
        /// the change bit along the way.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline0, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline1, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Declared with var rather than ref var, so this is a local copy of baseline0. The
            // prediction below changes the copy and leaves the caller's baseline0 buffer
            // untouched.
            var predictedBaseline = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline0, 0);
            // Replaces the copy's Value with the predictor's estimate from baseline1 and
            // baseline2.
            PredictDeltaGenerated(ref predictedBaseline,
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline1, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline2, 0),
                ref predictor);
            // The delta and the change bit are computed against the prediction. If the prediction
            // equals the snapshot value, the bit is 0 and nothing is written, even when baseline0
            // differs.
            SerializeCombinedGenerated(
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshot, 0),
                ref predictedBaseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Entry point for the one-pass send path that computes and stores the mask bit itself.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshot, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline, 0),
                changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// Entry point for the two-pass send path; CalculateChangeMask must already have run for
        /// the same snapshot, baseline and startOffset.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeGenerated(
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshot, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline, 0),
                changeMaskData, startOffset, ref writer, in compressionModel);
        }

        /// <summary>
        /// The parameter named changeMask is the mask buffer pointer, read at startOffset, not a
        /// mask value.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr baseline)
        {
            // The snapshot is written and the baseline is only read; both are cast at offset 0.
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset,
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(snapshot, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StateAnimationDataGhostComponentSerializer.Snapshot>(baseline, 0));
        }

        /// <summary>
        /// Both pointers are cast as StateAnimationData, so the backup buffer must hold a full
        /// component, not a Snapshot.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([global::Unity.Burst.NoAlias] global::System.IntPtr component, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr backup)
        {
            // Copies the backed-up Value over the live component.
            RestoreFromBackupGenerated(
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StateAnimationData>(component, 0),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StateAnimationData>(backup, 0));
        }
    }
}
