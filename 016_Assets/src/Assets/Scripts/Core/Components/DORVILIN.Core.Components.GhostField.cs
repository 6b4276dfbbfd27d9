/*
 * Serializes the Yaw, PitchAngle and PlanarForward fields of the OrbitCamera component for Unity
 * NetCode ghost replication, copying them into a flat five-float Snapshot, delta-encoding that
 * snapshot against a baseline into a DataStreamWriter, and decoding it back on the receiving side.
 * A three-bit change mask, one bit per replicated field, decides which values are written and
 * read. Serialize, Deserialize and the snapshot copies write and read fields in the same order, so
 * any change to one of them must be made in the others too. GetState builds one static State,
 * caches it, and fills it with Burst-compiled function pointers that the NetCode runtime calls for
 * batches of entities.
 */
namespace JalnoRen
{
    /// <summary>
    /// Has no instance fields, so every caller can create a fresh default instance with no setup,
    /// as each AOT entry point below does.
    /// </summary>
    [global::Unity.Burst.BurstCompileAttribute]
    public struct JalnoRen_OrbitCameraGhostComponentSerializer : global::Unity.NetCode.IGhostSerializer
    {
        /// <summary>
        /// Holds the replicated OrbitCamera fields, with the float3 PlanarForward split into three
        /// floats so that each component can be delta-encoded on its own. Five floats, so the
        /// struct takes 20 bytes per entity in the snapshot buffer.
        /// </summary>
        internal struct Snapshot
        {
            public float Yaw;
            public float PitchAngle;
            public float PlanarForward_x;
            public float PlanarForward_y;
            public float PlanarForward_z;
        }

        /// <summary>
        /// Reports the three-bit mask width to the runtime: bit 0 for Yaw, bit 1 for PitchAngle and
        /// bit 2 for the whole PlanarForward vector.
        /// </summary>
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// The runtime reserves this many bytes per entity for this component in each snapshot, so
        /// adding a field to Snapshot changes the buffer layout.
        /// </summary>
        public int SizeInSnapshot => global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>();

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in global::Unity.NetCode.GhostSerializerState serializerState, ref Snapshot snapshot, ref OrbitCamera component)
        {
            // Copies the live component into the snapshot; PlanarForward is flattened into its x,
            // y and z slots.
            snapshot.Yaw = component.Yaw;
            snapshot.PitchAngle = component.PitchAngle;
            snapshot.PlanarForward_x = component.PlanarForward.x;
            snapshot.PlanarForward_y = component.PlanarForward.y;
            snapshot.PlanarForward_z = component.PlanarForward.z;
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in global::Unity.NetCode.GhostDeserializerState deserializerState, ref OrbitCamera component,
            float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Sets the component straight from snapshotBefore. Neither interpolation factor nor
            // snapshotAfter is read, so the values change in steps from one snapshot to the next
            // and are never blended.
            component.Yaw = snapshotBefore.Yaw;
            component.PitchAngle = snapshotBefore.PitchAngle;
            component.PlanarForward = new global::Unity.Mathematics.float3(snapshotBefore.PlanarForward_x, snapshotBefore.PlanarForward_y, snapshotBefore.PlanarForward_z);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref OrbitCamera component, ref OrbitCamera backup)
        {
            // Puts the three replicated fields back from a backup copy of the same component.
            // Fields of OrbitCamera that are not replicated are left as they are.
            component.Yaw = backup.Yaw;
            component.PitchAngle = backup.PitchAngle;
            component.PlanarForward.x = backup.PlanarForward.x;
            component.PlanarForward.y = backup.PlanarForward.y;
            component.PlanarForward.z = backup.PlanarForward.z;
        }

        /// <summary>
        /// Has an empty body, so it changes neither the snapshots nor the predictor. As a result
        /// SerializeWithPredictedBaseline encodes against an unchanged copy of baseline0.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            // Bits are set only where a field differs by exact float equality. For example, Yaw
            // equal, PitchAngle changed and PlanarForward.y changed gives 0b110 = 6.
            uint changeMask = (snapshot.Yaw == baseline.Yaw) ? 0u : 1u;
            changeMask |= (snapshot.PitchAngle != baseline.PitchAngle) ? (1u<<1) : 0;
            changeMask |= (snapshot.PlanarForward_x != baseline.PlanarForward_x) ? (1u<<2) : 0;
            // The x, y and z components all OR into bit 2, so a change in any one component marks
            // all three for sending.
            changeMask |= (snapshot.PlanarForward_y != baseline.PlanarForward_y) ? (1u<<2) : 0;
            changeMask |= (snapshot.PlanarForward_z != baseline.PlanarForward_z) ? (1u<<2) : 0;
            // Stores the three bits at startOffset in the shared change-mask buffer, where
            // Serialize and Deserialize later read them.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Reads back the mask that CalculateChangeMask stored earlier, so that call must come
            // first for the same snapshot, baseline and offset.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                    writer.WritePackedFloatDelta(snapshot.Yaw, baseline.Yaw, compressionModel);
            if ((changeMask & (1 << 1)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PitchAngle, baseline.PitchAngle, compressionModel);
            // Bit 2 guards each of the three PlanarForward components, so a mask of 6 writes
            // PitchAngle and then x, y and z, all as packed deltas against the baseline.
            if ((changeMask & (1 << 2)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PlanarForward_x, baseline.PlanarForward_x, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PlanarForward_y, baseline.PlanarForward_y, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PlanarForward_z, baseline.PlanarForward_z, compressionModel);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Works out the mask and writes the values in one pass instead of running
            // CalculateChangeMask first. It uses the same bit rules and the same write order as
            // SerializeGenerated.
            uint changeMask = (snapshot.Yaw == baseline.Yaw) ? 0u : 1u;
            if ((changeMask & (1 << 0)) != 0)
                    writer.WritePackedFloatDelta(snapshot.Yaw, baseline.Yaw, compressionModel);
            changeMask |= (snapshot.PitchAngle != baseline.PitchAngle) ? (1u<<1) : 0;
            if ((changeMask & (1 << 1)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PitchAngle, baseline.PitchAngle, compressionModel);
            // All three components are compared before any of them is written, so the x, y and z
            // writes share one decision on bit 2.
            changeMask |= (snapshot.PlanarForward_x != baseline.PlanarForward_x) ? (1u<<2) : 0;
            changeMask |= (snapshot.PlanarForward_y != baseline.PlanarForward_y) ? (1u<<2) : 0;
            changeMask |= (snapshot.PlanarForward_z != baseline.PlanarForward_z) ? (1u<<2) : 0;
            if ((changeMask & (1 << 2)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PlanarForward_x, baseline.PlanarForward_x, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PlanarForward_y, baseline.PlanarForward_y, compressionModel);
            if ((changeMask & (1 << 2)) != 0)
                    writer.WritePackedFloatDelta(snapshot.PlanarForward_z, baseline.PlanarForward_z, compressionModel);
            // Saves the mask only after the values are written, so the reader can later tell which
            // fields were sent.
            global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Reads the change mask for this entity. Each field with its bit set is decoded as a
            // packed delta from the baseline; each other field is copied unchanged from the
            // baseline. The order Yaw, PitchAngle, x, y, z matches the write order.
            uint changeMask = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
                snapshot.Yaw = reader.ReadPackedFloatDelta(baseline.Yaw, compressionModel);
            else
                snapshot.Yaw = baseline.Yaw;
            if ((changeMask & (1 << 1)) != 0)
                snapshot.PitchAngle = reader.ReadPackedFloatDelta(baseline.PitchAngle, compressionModel);
            else
                snapshot.PitchAngle = baseline.PitchAngle;
            // One bit governs all three PlanarForward reads, which matches the writer, so either
            // all three deltas are in the stream or none of them is.
            if ((changeMask & (1 << 2)) != 0)
                snapshot.PlanarForward_x = reader.ReadPackedFloatDelta(baseline.PlanarForward_x, compressionModel);
            else
                snapshot.PlanarForward_x = baseline.PlanarForward_x;
            if ((changeMask & (1 << 2)) != 0)
                snapshot.PlanarForward_y = reader.ReadPackedFloatDelta(baseline.PlanarForward_y, compressionModel);
            else
                snapshot.PlanarForward_y = baseline.PlanarForward_y;
            if ((changeMask & (1 << 2)) != 0)
                snapshot.PlanarForward_z = reader.ReadPackedFloatDelta(baseline.PlanarForward_z, compressionModel);
            else
                snapshot.PlanarForward_z = baseline.PlanarForward_z;
        }

        /// <summary>
        /// Must equal the number of distinct bits used above; it sizes the change-mask region for
        /// each entity and is also stored in State.
        /// </summary>
        const int ChangeMaskBits = 3;

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState,
            [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr component)
        {
            // Reinterprets the raw snapshot and component pointers as typed references and copies
            // the fields without any further conversion.
            CopyToSnapshotGenerated(serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<OrbitCamera>(component));
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState,
            [global::Unity.Burst.NoAlias] global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotBefore, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshotAfter)
        {
            // Passes the interpolation factors on to CopyFromSnapshotGenerated, which does not
            // read them.
            CopyFromSnapshotGenerated(serializerState, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<OrbitCamera>(component),
                snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias] global::System.IntPtr changeMaskData, int startOffset)
        {
            // Casts the pointers and computes the mask. Serialize relies on the bits this call
            // leaves in changeMaskData.
            CalculateChangeMaskGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([global::Unity.Burst.NoAlias] global::System.IntPtr snapshotData, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline1Data, [global::Unity.Burst.NoAlias] global::System.IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            // Casts all three pointers to Snapshot references, then forwards them to
            // PredictDeltaGenerated.
            ref var snapshot = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline0, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline1, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
        {
            // Takes baseline0 by value, so any prediction applied to it changes only this local
            // copy and never the caller's baseline buffer.
            var baseline = global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref baseline,
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline1),
                ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Encodes the snapshot against the local baseline, computing and storing the change
            // mask as it writes.
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }
        /// <summary>
        /// Casts both pointers and forwards to SerializeCombinedGenerated, which needs no
        /// precomputed mask.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel) =>
            SerializeCombinedGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        /// <summary>
        /// Casts both pointers and forwards to SerializeGenerated. The mask must already be stored
        /// at startOffset.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Serialize([global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Collections.ReadOnly, global::Unity.Burst.NoAlias] global::System.IntPtr baseline, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel) =>
            SerializeGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        /// <summary>
        /// Casts the pointers and fills the snapshot from the reader and the baseline, using the
        /// mask already stored at startOffset.
        /// </summary>
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, [global::Unity.Burst.NoAlias] global::System.IntPtr snapshot, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr baseline) =>
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([global::Unity.Burst.NoAlias] global::System.IntPtr component, [global::Unity.Burst.NoAlias, global::Unity.Collections.ReadOnly] global::System.IntPtr backup)
        {
            // Casts both pointers to OrbitCamera and restores the replicated fields from the
            // backup.
            RestoreFromBackupGenerated(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<OrbitCamera>(component), ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.TypeCast<OrbitCamera>(backup));
        }

        /// <summary>
        /// Becomes true only once SetupFunctionPointers succeeds. Until then each GetState call
        /// rebuilds s_State.
        /// </summary>
        static bool s_StateInitialized;
        static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State s_State;
        /// <summary>
        /// Returns the cached descriptor for this serializer. The descriptor gives the component
        /// type, the component and snapshot sizes, the mask width, the prefab and send settings,
        /// and the function pointers.
        /// </summary>
        internal static global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State GetState(ref global::Unity.Entities.SystemState state)
        {
            // The first call in a server, client or thin-client world builds the state and sets
            // the flag. In any other world the state is rebuilt on each call and has no function
            // pointers.
            if (!s_StateInitialized)
            {
                s_State = new global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State
                {
                GhostFieldsHash = 11811909054040262333ul,
                ComponentType = global::Unity.Entities.ComponentType.ReadWrite<OrbitCamera>(),
                ComponentSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<OrbitCamera>(),
                SnapshotSize = global::Unity.Collections.LowLevel.Unsafe.UnsafeUtility.SizeOf<Snapshot>(),
                ChangeMaskBits = ChangeMaskBits,
                PrefabType = global::Unity.NetCode.GhostPrefabType.Client|global::Unity.NetCode.GhostPrefabType.Server|global::Unity.NetCode.GhostPrefabType.AllPredicted,
                SendMask = global::Unity.NetCode.GhostSendType.OnlyInterpolatedClients|global::Unity.NetCode.GhostSendType.AllClients,
                SendToOwner = global::Unity.NetCode.SendToOwnerType.All,
                VariantHash = 4069596663853653402ul,
                SerializationStrategyIndex = -1,
                SerializesEnabledBit = 0,
            };
                // A zero-sized component type takes no bytes of component data, so its size is
                // forced to 0 whatever SizeOf reported.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // Passes s_State by reference, so on success the function pointers are stored in
                // the cached state. On failure the descriptor is still returned, but without them.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            // Returns the struct by value, so callers get a copy and cannot change the cached
            // state.
            return s_State;
        }

        /// <summary>
        /// Fills in the function pointers the runtime calls for this component. It returns false
        /// and sets nothing unless the world is a game server, game client or thin client.
        /// </summary>
        static bool SetupFunctionPointers(ref global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.State state, ref global::Unity.Entities.SystemState systemState)
        {
            var worldFlags = systemState.WorldUnmanaged.Flags;
            // Each flag is tested on its own, so a world that has any one of the three flags
            // passes this check.
            if ((worldFlags & global::Unity.Entities.WorldFlags.GameServer) != global::Unity.Entities.WorldFlags.GameServer &&
                (worldFlags & global::Unity.Entities.WorldFlags.GameClient) != global::Unity.Entities.WorldFlags.GameClient &&
                (worldFlags & global::Unity.Entities.WorldFlags.GameThinClient) != global::Unity.Entities.WorldFlags.GameThinClient)
                return false;
            // Each pointer wraps one of the static AOT entry points below, so the runtime can call
            // the serializer from Burst code without a managed delegate call.
            state.PostSerialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
            state.Serialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
            state.CopyFromSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
            state.CopyToSnapshot = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
            state.RestoreFromBackup = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
            state.PredictDelta = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            state.Deserialize = new global::Unity.NetCode.PortableFunctionPointer<global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }

        /// <summary>
        /// Burst-compiled and marked as a P/Invoke callback so that it can be used as a function
        /// pointer. DisableDirectCall means it is reached only through that pointer.
        /// </summary>
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(
            global::System.IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            int maskOffsetInBits,
            int count,
            global::System.IntPtr baselines,
            ref global::Unity.Collections.DataStreamWriter writer,
            ref global::Unity.Collections.StreamCompressionModel compressionModel,
            global::System.IntPtr entityStartBit)
        {
            // Creates a stateless serializer and lets the helper run the post-serialize pass over
            // count entities, which are laid out snapshotStride bytes apart.
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            global::Unity.NetCode.ComponentSerializationHelper<OrbitCamera,Snapshot,JalnoRen_OrbitCameraGhostComponentSerializer>
                .PostSerializeComponents(serializer, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize(
            [global::Unity.Burst.NoAlias] global::System.IntPtr stateData,
            global::System.IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            int maskOffsetInBits,
            global::System.IntPtr componentData,
            int count,
            global::System.IntPtr baselines,
            ref global::Unity.Collections.DataStreamWriter writer,
            ref global::Unity.Collections.StreamCompressionModel compressionModel,
            global::System.IntPtr entityStartBit)
        {
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            // Serializes count entities in one batch. The helper walks the snapshot buffer by
            // offset and stride and uses this serializer for each entity.
            global::Unity.NetCode.ComponentSerializationHelper<OrbitCamera,Snapshot,JalnoRen_OrbitCameraGhostComponentSerializer>
                .SerializeComponents(serializer, stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(
            global::System.IntPtr stateData,
            global::System.IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            global::System.IntPtr componentData,
            int componentStride,
            int count)
        {
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            // Copies count components into their snapshots in one batch, stepping through the
            // component data by componentStride and through the snapshot data by snapshotStride.
            global::Unity.NetCode.ComponentSerializationHelper<OrbitCamera,Snapshot,JalnoRen_OrbitCameraGhostComponentSerializer>
                .CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(
            global::System.IntPtr stateData,
            global::System.IntPtr snapshotData,
            int snapshotOffset,
            int snapshotStride,
            global::System.IntPtr componentData,
            int componentStride,
            int count)
        {
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            // Copies count snapshots back into components in one batch. For each entity this ends
            // in CopyFromSnapshotGenerated.
            global::Unity.NetCode.ComponentSerializationHelper<OrbitCamera,Snapshot,JalnoRen_OrbitCameraGhostComponentSerializer>
                .CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, serializer);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(
            global::System.IntPtr componentData,
            global::System.IntPtr backupData)
        {
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            // Restores one component from its backup through the public method.
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(
            global::System.IntPtr snapshotData,
            global::System.IntPtr baseline1Data,
            global::System.IntPtr baseline2Data,
            ref global::Unity.NetCode.GhostDeltaPredictor predictor)
        {
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            // Forwards one prediction request to PredictDelta, which in turn reaches the empty
            // PredictDeltaGenerated.
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [global::Unity.Burst.BurstCompile(DisableDirectCall = true)]
        [global::AOT.MonoPInvokeCallback(typeof(global::Unity.NetCode.LowLevel.Unsafe.GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(
            global::System.IntPtr snapshotData,
            global::System.IntPtr baselineData,
            ref global::Unity.Collections.DataStreamReader reader,
            ref global::Unity.Collections.StreamCompressionModel compressionModel,
            global::System.IntPtr changeMaskData,
            int startOffset)
        {
            var serializer = new JalnoRen_OrbitCameraGhostComponentSerializer();
            // Decodes one entity's snapshot from the stream. The changeMaskData and startOffset
            // given here must match those used when the data was serialized.
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// Explicit IGhostSerializer implementations that forward each call to the public method of
        /// the same name, so calls through the interface and direct calls behave the same way.
        /// </summary>
        void global::Unity.NetCode.IGhostSerializer.CopyToSnapshot(in global::Unity.NetCode.GhostSerializerState serializerState,
            global::System.IntPtr snapshot, global::System.IntPtr component)
            => CopyToSnapshot(serializerState, snapshot, component);
        void global::Unity.NetCode.IGhostSerializer.CopyFromSnapshot(in global::Unity.NetCode.GhostDeserializerState serializerState,
            global::System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, global::System.IntPtr snapshotBefore, global::System.IntPtr snapshotAfter)
            => CopyFromSnapshot(serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);

        /// <summary>
        /// Forwards to the one-pass combined path, which computes the change mask as it writes.
        /// </summary>
        void global::Unity.NetCode.IGhostSerializer.SerializeCombined(global::System.IntPtr snapshot, global::System.IntPtr baseline, global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
            => SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void global::Unity.NetCode.IGhostSerializer.SerializeWithPredictedBaseline(global::System.IntPtr snapshot, global::System.IntPtr baseline0, global::System.IntPtr baseline1, global::System.IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
            => SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);
        void global::Unity.NetCode.IGhostSerializer.Serialize(global::System.IntPtr snapshot, global::System.IntPtr baseline, global::System.IntPtr changeMaskData, int startOffset, ref global::Unity.Collections.DataStreamWriter writer, in global::Unity.Collections.StreamCompressionModel compressionModel)
            => Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        void global::Unity.NetCode.IGhostSerializer.Deserialize(ref global::Unity.Collections.DataStreamReader reader, in global::Unity.Collections.StreamCompressionModel compressionModel, global::System.IntPtr changeMask, int startOffset, global::System.IntPtr snapshot, global::System.IntPtr baseline)
            => Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
    }
}
