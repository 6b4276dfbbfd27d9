/*
 * Replicates the OwningPlayer component's Entity reference for NetCode ghosts. On the sending side
 * the entity becomes a ghost id plus spawn tick, and on the receiving side that pair becomes a
 * local entity again. The private static helpers do the per-field work on a typed Snapshot, and
 * the public interface methods cast raw pointers to those types and forward to the helpers. The
 * AOT_ entry points wrap those methods or ComponentSerializationHelper so they can be called
 * through function pointers. GetState builds one static State holding sizes, the mask width,
 * hashes and those pointers, and caches it after the first successful setup. Writer and reader
 * must agree on the single change-mask bit and on the field order, Entity then EntitySpawnTick.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using DORVILIN.Components;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;

namespace RalroLio
{
    /// <summary>
    /// The struct holds no instance fields, so every entry point below can work on a default
    /// instance.
    /// </summary>
    [BurstCompile]
    public struct RalroLio_OwningPlayerGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire form of OwningPlayer. An Entity value only has meaning inside one world, so the
        /// referenced entity is stored as its ghost id and spawn tick, and the pair together
        /// identifies one spawned ghost.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Ghost id of the referenced entity, or 0 when it has none.
            /// </summary>
            public int Entity;
            /// <summary>
            /// Spawn tick in NetworkTick's serialized form, or NetworkTick.Invalid's serialized
            /// value when there is no ghost.
            /// </summary>
            public uint EntitySpawnTick;
        }

        /// <summary>
        /// One bit covers both snapshot fields, so they are always sent or skipped together.
        /// </summary>
        private const int ChangeMaskBits = 1;

        public int ChangeMaskSizeInBits => ChangeMaskBits;

        /// <summary>
        /// True because the component carries a replicated field, the Entity.
        /// </summary>
        public bool HasGhostFields => true;

        /// <summary>
        /// Bytes this component takes in a ghost snapshot, taken from the layout of the int and
        /// uint fields.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref OwningPlayer component)
        {
            // Start from the no-ghost values so that an entity that is null or has no
            // GhostInstance is sent as id 0 with an invalid tick, rather than whatever the buffer
            // held.
            snapshot.Entity = 0;
            snapshot.EntitySpawnTick = NetworkTick.Invalid.SerializedData;
            {
                var entityFieldValue = component.Entity;
                var ghostComponentCache = serializerState.GhostFromEntity;
                // Only entities carrying a GhostInstance can be referenced across the network. For
                // example, a ghost with ghostId 12 is written as Entity 12 together with its spawn
                // tick's serialized data.
                if (ghostComponentCache.TryGetComponent(entityFieldValue, out var ghostInstance))
                {
                    snapshot.Entity = ghostInstance.ghostId;
                    snapshot.EntitySpawnTick = ghostInstance.spawnTick.SerializedData;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref OwningPlayer component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read and both interpolation factors are ignored, so the
            // entity reference is not interpolated but taken from the older snapshot as is.
            component.Entity = Entity.Null;
            // Ghost id 0 is what CopyToSnapshotGenerated writes for no ghost, so it leaves the
            // Entity.Null set just above.
            if (snapshotBefore.Entity != 0)
            {
                var spawnedGhostValue = new SpawnedGhost{ghostId = snapshotBefore.Entity, spawnTick = new NetworkTick{SerializedData = snapshotBefore.EntitySpawnTick}};
                // GhostMap is keyed by id and spawn tick together. If the ghost has not been
                // spawned in this world yet, or the tick does not match, the lookup fails and the
                // component keeps Entity.Null.
                if (deserializerState.GhostMap.TryGetValue(spawnedGhostValue, out var ghostValueEntity))
                {
                    component.Entity = ghostValueEntity;
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref OwningPlayer component, ref OwningPlayer backup)
        {
            // Only the one replicated field exists, so a single assignment puts the component back
            // to the saved value.
            component.Entity = backup.Entity;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Both fields are predicted from the same two older baselines. The spawn tick is cast
            // to int for PredictInt and back to uint afterwards, so the same predictor handles the
            // unsigned field.
            snapshot.Entity = predictor.PredictInt(snapshot.Entity, baseline1.Entity, baseline2.Entity);
            snapshot.EntitySpawnTick = (uint)predictor.PredictInt((int)snapshot.EntitySpawnTick, (int)baseline1.EntitySpawnTick, (int)baseline2.EntitySpawnTick);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            var changeMask = (uint)0;
            // Sets the single bit by comparing with the baseline. With baseline (5, T) and
            // snapshot (5, T) the mask is 0 and nothing is written later. If either value differs,
            // say the id becomes 7, the mask is 1 and both fields are sent.
            changeMask = (uint) ((snapshot.Entity != baseline.Entity || snapshot.EntitySpawnTick != baseline.EntitySpawnTick) ? 1 : 0);
            // Stores the bit at startOffset in the mask buffer, where SerializeGenerated and
            // DeserializeGenerated read it back.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Relies on CalculateChangeMaskGenerated having already stored the bit at the same
            // startOffset, because this path does not recompute it.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // Values are written as deltas from the baseline through the compression model,
                // Entity before EntitySpawnTick. DeserializeGenerated reads them in that exact
                // order.
                writer.WritePackedIntDelta(snapshot.Entity, baseline.Entity, compressionModel);
                writer.WritePackedUIntDelta(snapshot.EntitySpawnTick, baseline.EntitySpawnTick, compressionModel);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Does the work of CalculateChangeMaskGenerated and SerializeGenerated in one pass.
            // The bit is computed here and the fields are written if it is set. The bit is then
            // stored, so the caller still finds it in the mask buffer.
            var changeMask = (uint)0;
            changeMask = (uint) ((snapshot.Entity != baseline.Entity || snapshot.EntitySpawnTick != baseline.EntitySpawnTick) ? 1 : 0);
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.Entity, baseline.Entity, compressionModel);
                writer.WritePackedUIntDelta(snapshot.EntitySpawnTick, baseline.EntitySpawnTick, compressionModel);
            }
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Reads the bit the sender stored for this component at the same startOffset.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0)) != 0)
            {
                // Must read in the writer's order; reading the tick first would misalign every
                // value that follows in the stream.
                snapshot.Entity = reader.ReadPackedIntDelta(baseline.Entity, compressionModel);
                snapshot.EntitySpawnTick = reader.ReadPackedUIntDelta(baseline.EntitySpawnTick, compressionModel);
            }
            else
            {
                // A clear bit means nothing was sent for this component, so both fields are copied
                // from the baseline and the reader is not advanced.
                snapshot.Entity = baseline.Entity;
                snapshot.EntitySpawnTick = baseline.EntitySpawnTick;
            }
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
        {
            // TypeCast returns references at offset 0 into the raw buffers, so the helper writes
            // straight into the snapshot memory.
            CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<OwningPlayer>(component, 0));
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
        {
            // Both snapshot pointers are cast and passed on, though the helper only uses
            // snapshotBefore.
            CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<OwningPlayer>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in CodeGenerator.CreateChangeMaskCalculationForGhostComponentLoop
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // The pointers are reinterpreted in place, so PredictDeltaGenerated writes the
            // predicted values directly into the buffer at snapshotData.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline0, [ReadOnly][NoAlias]IntPtr baseline1, [ReadOnly][NoAlias]IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // var makes a copy of baseline0, so the prediction below changes only this local and
            // the stored baseline stays intact.
            var baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            // The snapshot is delta-encoded and its change bit is computed against the predicted
            // baseline rather than baseline0.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Used where the change mask has not been computed beforehand, since the combined
            // helper computes and stores it itself.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in CodeGenerator.CreateBlitListCopyGhostComponentOperationsLoop
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Expects CalculateChangeMask to have run for the same snapshot, baseline and
            // startOffset first.
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, compressionModel);
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline)
        {
            // Decodes into the snapshot buffer; when the change bit is clear, the snapshot
            // receives the baseline's values.
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }

        ///<summary>
        ///Function is called internally by NetCode framework, from the code generated in DOTS_GhostComponentCollection.cs
        ///This function is not meant to be called directly.
        ///</summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias]IntPtr component, [NoAlias][ReadOnly]IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<OwningPlayer>(component, 0), ref GhostComponentSerializer.TypeCast<OwningPlayer>(backup, 0));
        }

        /// <summary>
        /// Builds the serializer description once and caches it in static fields shared by every
        /// world in the process. If setup fails, s_StateInitialized stays false, so the next call
        /// builds the State again.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // The component is kept on all prefab types and sent to all clients, owner
                // included. The two hash values are used as given.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 6115503541710950075,
                    ComponentType = ComponentType.ReadWrite<global::DORVILIN.Components.OwningPlayer>(),
                    ComponentSize = UnsafeUtility.SizeOf<global::DORVILIN.Components.OwningPlayer>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 16501844078302130226,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };

                // A zero-sized component type has no data to copy, so its size is reported as 0
                // instead of the size of the empty struct.
                if (s_State.ComponentType.IsZeroSized)
                {
                    s_State.ComponentSize = 0;
                }
                // The cache flag follows the setup result, so nothing is cached for a world that
                // is not a server, client or thin client.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test compares against the full flag value, so a world qualifies only when it
            // has all the bits of one of the three roles.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) == WorldFlags.GameServer ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) == WorldFlags.GameClient ||
                (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) == WorldFlags.GameThinClient)
            {
                state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
                state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
            }
            else
            {
                // Returning here leaves every pointer unset, Deserialize included.
                return false;
            }
            // Reached only for the three world roles, after the role-specific pointers are set.
            state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
            return true;
        }

        /// <summary>
        /// Static, so the cached State is shared between all worlds rather than kept per system.
        /// </summary>
        private static bool s_StateInitialized;
        private static GhostComponentSerializer.State s_State;
        /// <summary>
        /// The AOT_ methods are the targets of the pointers set in SetupFunctionPointers.
        /// MonoPInvokeCallback marks them for ahead-of-time platforms, and DisableDirectCall turns
        /// off Burst's direct-call path. Each method uses a default instance, which is enough
        /// because the serializer has no fields.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Takes no component data, only snapshot data, strides, baselines and the writer. This
            // serializer is handed to the helper both as a type argument and as an instance.
            ComponentSerializationHelper<OwningPlayer, Snapshot, RalroLio_OwningPlayerGhostComponentSerializer>.
                PostSerializeComponents(default(RalroLio_OwningPlayerGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // Unlike AOT_PostSerialize, this also receives component data and the stateData
            // pointer, and forwards them with the same serializer instance.
            ComponentSerializationHelper<OwningPlayer, Snapshot, RalroLio_OwningPlayerGhostComponentSerializer>.
                SerializeComponents(default(RalroLio_OwningPlayerGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Forwards the strides, offsets and count unchanged to the helper, together with a
            // default instance of this serializer.
            ComponentSerializationHelper<OwningPlayer, Snapshot, RalroLio_OwningPlayerGhostComponentSerializer>.
                CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(RalroLio_OwningPlayerGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            // Mirrors AOT_CopyToSnapshot with the same arguments, reading from the snapshot buffer
            // into component memory.
            ComponentSerializationHelper<OwningPlayer, Snapshot, RalroLio_OwningPlayerGhostComponentSerializer>.
                CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(RalroLio_OwningPlayerGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var serializer = default(RalroLio_OwningPlayerGhostComponentSerializer);
            // Calls the interface method, which casts both pointers and copies the one field.
            serializer.RestoreFromBackup(componentData, backupData);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = default(RalroLio_OwningPlayerGhostComponentSerializer);
            // Forwards to the interface method, which predicts in place at snapshotData.
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var serializer = default(RalroLio_OwningPlayerGhostComponentSerializer);
            // The snapshot and baseline pointers arrive first and are passed after the reader, in
            // Deserialize's own parameter order.
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}
