/*
 * Replicates one boolean component field, aimPitch, between networked worlds. It packs the flag
 * into a one-field snapshot as 0 or 1, compares that against a baseline snapshot, and writes a
 * single bit to the stream only when the value differs. Data moves from the component into a
 * snapshot (CopyToSnapshot), from snapshots into a change mask and the bit stream
 * (CalculateChangeMask then Serialize, or SerializeCombined in one pass), back from the stream
 * into a snapshot (Deserialize), and finally into the component (CopyFromSnapshot). GetState
 * builds a static descriptor, and SetupFunctionPointers attaches Burst-compiled static entry
 * points to it; each entry point creates a default instance and forwards to the instance methods.
 * The struct has no instance fields, so any default value is a working serializer, and the only
 * shared state is the static descriptor and its flag.
 */
namespace Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid
{
    /// <summary>
    /// Marking the type lets Burst compile the static AOT_ entry points that carry their own
    /// BurstCompile attribute.
    /// </summary>
    [Unity.Burst.BurstCompile]
    public struct Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer : Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// Stream-side layout of the component. The bool is widened to a uint holding 0 or 1, so
        /// comparisons and raw bit writes work on an integer. SizeInSnapshot and the descriptor's
        /// SnapshotSize both come from this struct's size, so adding a field here changes both.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Holds 1 when the component's flag is true and 0 otherwise. Only the lowest bit is
            /// written to or read from the stream, so any wider value would lose its upper bits on
            /// the way across.
            /// </summary>
            public uint aimPitch;
        }
        /// <summary>
        /// Set only when SetupFunctionPointers returns true. While it is false, GetState rebuilds
        /// s_State on every call.
        /// </summary>
        private static bool s_StateInitialized;
        /// <summary>
        /// Static descriptor that every GetState call in the process shares. After one successful
        /// setup, all later callers receive these cached values, whatever world they come from.
        /// </summary>
        private static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;

        /// <summary>
        /// One change-mask bit, matching the single replicated field.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Bytes each snapshot occupies, taken from the Snapshot layout, which here is a single
        /// uint.
        /// </summary>
        public int SizeInSnapshot => Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref Samples.HelloNetcode.Hybrid.StandAnimationData component)
        {
            // Widens the bool to 1u or 0u. For example, true becomes 1u, which a serialize path
            // later emits as the single bit 1.
            snapshot.aimPitch = component.aimPitch ? 1u : 0;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in Unity.NetCode.GhostDeserializerState deserializerState, ref Samples.HelloNetcode.Hybrid.StandAnimationData component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read; both interpolation factors and snapshotAfter are
            // ignored. A boolean has no in-between value, so the result follows the before
            // snapshot alone. Any nonzero stored value maps to true.
            component.aimPitch = snapshotBefore.aimPitch != 0;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref Samples.HelloNetcode.Hybrid.StandAnimationData component, ref Samples.HelloNetcode.Hybrid.StandAnimationData backup)
        {
            // Copies the flag straight from the backup component without converting through a
            // snapshot, because both pointers use the component layout.
            component.aimPitch = backup.aimPitch;
        }

        /// <summary>
        /// Empty body: a one-bit boolean has no numeric delta to predict. The predictor is never
        /// consulted, and the snapshot passed in stays exactly as it was.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [Unity.Burst.NoAlias]System.IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = 0;
            // Bit 0 is set when the flag differs from the baseline. For example, snapshot 1 and
            // baseline 0 give mask 1, while snapshot 0 and baseline 0 give mask 0.
            changeMask = (snapshot.aimPitch == baseline.aimPitch) ? 0u : 1u;
            // Stores the mask at bit offset startOffset in the shared mask buffer, using
            // ChangeMaskBits bits. Serialize later reads it back from the same offset, so both
            // calls must receive the same buffer and offset.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [Unity.Burst.NoAlias]System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Reads back the mask that CalculateChangeMask stored at this startOffset. If that
            // call has not run first, the test below sees whatever bits the buffer already held.
            var changeMask = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1<<0)) != 0)
            {
                // Writes exactly one raw bit; compressionModel is not used for this field. When
                // mask bit 0 is clear nothing is written, so an unchanged flag takes no room in
                // the stream.
                writer.WriteRawBits(snapshot.aimPitch, 1);
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [Unity.Burst.NoAlias]System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            uint changeMask = 0;
            // Same comparison as CalculateChangeMask, done inline so the mask and the stream bits
            // come from a single pass.
            changeMask = (snapshot.aimPitch == baseline.aimPitch) ? 0u : 1u;
            if ((changeMask & (1<<0)) != 0)
            {
                // Writes the same single raw bit as SerializeGenerated, so the receiver reads an
                // identical layout whichever serialize path produced it.
                writer.WriteRawBits(snapshot.aimPitch, 1);
            }
            // The mask is stored after the write, leaving the buffer with the same bits a separate
            // CalculateChangeMask call would have produced. Deserialize reads a mask in this
            // layout to decide whether a bit follows.
            Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask must already describe this entity, because it decides whether the next
            // stream bit belongs to this field. When bit 0 is clear, the value is copied from the
            // baseline instead, so both sides need the same baseline for the results to match.
            var changeMask = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1<<0)) != 0)
            {
                // Reads one bit, giving 0u or 1u, which mirrors the single bit the serialize paths
                // write. Reading any other count would shift every later field in the stream.
                snapshot.aimPitch = reader.ReadRawBits(1);
            }
            else
                snapshot.aimPitch = baseline.aimPitch;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, [Unity.Burst.NoAlias]System.IntPtr snapshot, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr component)
        {
            // Treats the raw pointers as references to Snapshot and the component type without any
            // size check. The caller must supply memory of at least SizeInSnapshot and
            // ComponentSize bytes respectively.
            CopyToSnapshotGenerated(in serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StandAnimationData>(component));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, [Unity.Burst.NoAlias]System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr snapshotBefore, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr snapshotAfter)
        {
            // snapshotAfter is cast and passed through, but only snapshotBefore affects the
            // result.
            CopyFromSnapshotGenerated(in serializerState, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StandAnimationData>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr snapshot, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr baseline, [Unity.Burst.NoAlias]System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([Unity.Burst.NoAlias]System.IntPtr snapshotData, [Unity.Burst.NoAlias]System.IntPtr baseline1Data, [Unity.Burst.NoAlias]System.IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            PredictDeltaGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data), ref predictor);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr snapshot, [Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr baseline0, [Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr baseline1, [Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Assigning the struct makes a local copy of baseline0, so prediction can adjust it
            // without touching the caller's baseline memory.
            var predictedBaseline = Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            // PredictDeltaGenerated is empty, so predictedBaseline keeps baseline0's value. The
            // bits written therefore match SerializeCombined against baseline0, and baseline1,
            // baseline2 and the predictor do not change them.
            PredictDeltaGenerated(ref predictedBaseline, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictedBaseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr snapshot, [Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr baseline, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr snapshot, [Unity.Collections.ReadOnly][Unity.Burst.NoAlias]System.IntPtr baseline, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [Unity.Burst.NoAlias]System.IntPtr snapshot, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly]System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([Unity.Burst.NoAlias]System.IntPtr component, [Unity.Burst.NoAlias][Unity.Collections.ReadOnly] System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StandAnimationData>(component), ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.StandAnimationData>(backup));
        }
        /// <summary>
        /// Returns the serializer descriptor, building it on first use. The world's flags decide
        /// whether function pointers are attached and whether the result is cached for later calls.
        /// </summary>
        internal static Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref Unity.Entities.SystemState state)
        {
            // Skipped once a successful setup has cached s_State; until then, each call builds the
            // descriptor again from scratch.
            if (!s_StateInitialized)
            {
                // Describes the component to the ghost system: its type and size, the snapshot
                // size and mask width used above, and which prefab types and clients receive it.
                // The two hash values are fixed constants stored as given.
                // SerializationStrategyIndex starts at -1 and SerializesEnabledBit at 0.
                s_State = new Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                    GhostFieldsHash = 10412858670027888511UL,
                    ComponentType = Unity.Entities.ComponentType.ReadWrite<Samples.HelloNetcode.Hybrid.StandAnimationData>(),
                    ComponentSize = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Samples.HelloNetcode.Hybrid.StandAnimationData>(),
                    SnapshotSize = Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = Unity.NetCode.GhostPrefabType.All,
                    SendMask = Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 5719319791825925614UL,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // In C# an empty struct still has a size of 1. Resetting the size to 0 keeps a
                // zero-sized component type from reporting one byte of data.
                if(s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;

                // The flag takes SetupFunctionPointers' result. In a world that is none of server,
                // client or thin client, the descriptor is returned without function pointers and
                // is not cached.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// Width of this component's change mask per entity. It must match the mask bits tested in
        /// the serialize and deserialize methods, which here is bit 0 only.
        /// </summary>
        private const int ChangeMaskBits = 1;

        /// <summary>
        /// Attaches the static entry points to the descriptor, but only for worlds flagged as game
        /// server, game client or thin client. It returns whether that happened.
        /// </summary>
        private static bool SetupFunctionPointers(ref Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref Unity.Entities.SystemState systemState)
        {
            var worldFlags = systemState.WorldUnmanaged.Flags;
            // Each test masks the world flags and compares the result with the full flag value, so
            // a world passes if it has every bit of any one of the three. For example, a world
            // with only the client flag fails the first test, passes the second, and the method
            // goes on.
            if ((worldFlags & Unity.Entities.WorldFlags.GameServer) != Unity.Entities.WorldFlags.GameServer &&
                (worldFlags & Unity.Entities.WorldFlags.GameClient) != Unity.Entities.WorldFlags.GameClient &&
                (worldFlags & Unity.Entities.WorldFlags.GameThinClient) != Unity.Entities.WorldFlags.GameThinClient)
                return false;
            // Wraps each AOT_ method in a PortableFunctionPointer so the ghost system can call it
            // through the descriptor. CalculateChangeMask, SerializeCombined and
            // SerializeWithPredictedBaseline get no pointer here.
            state.PostSerialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new Unity.NetCode.PortableFunctionPointer<Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }
        /// <summary>
        /// Passes a batch of count entities to the generic helper for post-serialization, with a
        /// default serializer instance. DisableDirectCall turns off Burst's direct calls from C# to
        /// this method, so it is meant to be reached through its function pointer.
        /// MonoPInvokeCallback lets ahead-of-time platforms call it from native code.
        /// </summary>
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StandAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer>.PostSerializeComponents(default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        /// <summary>
        /// Batch serialize entry point. The helper receives component data, snapshots spaced
        /// snapshotStride bytes apart starting at snapshotOffset, the baselines, and the writer,
        /// and is typed on this serializer.
        /// </summary>
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([Unity.Burst.NoAlias]System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StandAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer>.SerializeComponents(default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        /// <summary>
        /// Copies count components, spaced componentStride bytes apart, into snapshots spaced
        /// snapshotStride bytes apart. The helper is typed on this serializer, so the copy uses
        /// this type's conversion.
        /// </summary>
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StandAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer));
        }
        /// <summary>
        /// Reverse of AOT_CopyToSnapshot: moves count snapshots back into components using the same
        /// stride arguments.
        /// </summary>
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            Unity.NetCode.ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.StandAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer));
        }
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            // A default instance is enough because the struct has no instance fields. The call
            // ends in RestoreFromBackupGenerated.
            var serializer = default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer);
            serializer.RestoreFromBackup(componentData, backupData);
        }
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Ends in the empty PredictDeltaGenerated, so calling it leaves snapshotData
            // unchanged.
            var serializer = default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer);
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref Unity.Collections.DataStreamReader reader, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            // Reorders the delegate's arguments, which put snapshot and baseline first, into
            // Deserialize's order, which puts the reader first.
            var serializer = default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_StandAnimationDataGhostComponentSerializer);
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// The explicit interface members forward to the public methods of the same name, so both
        /// call paths share one implementation. Only the public versions carry the NoAlias and
        /// ReadOnly hints.
        /// </summary>
        void Unity.NetCode.IGhostSerializer.CopyToSnapshot(in Unity.NetCode.GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }
        void Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in Unity.NetCode.GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }
        void Unity.NetCode.IGhostSerializer.SerializeCombined(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(System.IntPtr snapshot, System.IntPtr baseline0, System.IntPtr baseline1, System.IntPtr baseline2, ref Unity.NetCode.GhostDeltaPredictor predictor, System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.Serialize(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref Unity.Collections.DataStreamWriter writer, in Unity.Collections.StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        void Unity.NetCode.IGhostSerializer.Deserialize(ref Unity.Collections.DataStreamReader reader, in Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline)
        {
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}
