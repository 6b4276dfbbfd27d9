/*
 * Replicates the grabbedEntity reference of GrabberComponent over Unity NetCode by turning the
 * local Entity into a ghost id and spawn tick that both sides can resolve, then back again. When
 * sending, CopyToSnapshot fills the small Snapshot struct, a single change bit is set by
 * CalculateChangeMask or SerializeCombined, and the fields are written as packed deltas against a
 * baseline. When receiving, Deserialize rebuilds the Snapshot from the stream and the baseline,
 * and CopyFromSnapshot looks the ghost up to get a local entity. GetState caches a
 * GhostComponentSerializer.State in static fields and registers the Burst-compiled AOT_ wrappers,
 * which forward to the instance methods, as its function pointers.
 */
using Unity.NetCode;
using NetCode = global::Unity.NetCode;

namespace JalnoRen
{
    using System.Runtime.CompilerServices;
    using global::Unity.Burst;
    using global::Unity.Collections;
    using global::Unity.Collections.LowLevel.Unsafe;
    using global::Unity.Entities;
    using global::Unity.Mathematics;
    using global::Unity.NetCode;
    using global::Unity.NetCode.LowLevel.Unsafe;

    /// <summary>
    /// The struct has no instance fields, so every new default instance built by the AOT_ wrappers
    /// behaves the same.
    /// </summary>
    [BurstCompile]
    public struct JalnoRen_GrabberComponentGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// One bit covers both Snapshot fields, because the id and the spawn tick are only
        /// meaningful together.
        /// </summary>
        private const int ChangeMaskBits = 1;
        /// <summary>
        /// This is the wire form of one GrabberComponent: an int and a uint, eight bytes, with no
        /// Entity in it, since Entity indices differ between worlds.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Ghost id 0 means "no ghost". CopyToSnapshot writes it when the entity has no ghost
            /// data, and CopyFromSnapshot skips the lookup for it.
            /// </summary>
            public int grabbedEntity;
            /// <summary>
            /// The spawn tick is kept beside the id so that an id reused by a later ghost does not
            /// resolve to the wrong entity.
            /// </summary>
            public uint grabbedEntitySpawnTick;
        }

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// This must match the Snapshot layout, because the snapshot buffers are sized and strided
        /// by this value.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        /// <summary>
        /// It resets both fields first, so an entity the lookup cannot find (for example
        /// Entity.Null, or an entity without ghost data) is sent as id 0 with an invalid tick
        /// instead of keeping stale values.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref GrabberComponent component)
        {
            snapshot.grabbedEntity = 0;
            snapshot.grabbedEntitySpawnTick = NetCode.NetworkTick.Invalid.SerializedData;
            if (serializerState.GhostFromEntity.TryGetComponent(component.grabbedEntity, out var _grabbedEntity))
            {
                snapshot.grabbedEntity = (int)_grabbedEntity.ghostId;
                snapshot.grabbedEntitySpawnTick = _grabbedEntity.spawnTick.SerializedData;
            }
        }

        /// <summary>
        /// The nint pointers are reinterpreted in place as Snapshot and GrabberComponent, so the
        /// caller must pass memory of those exact layouts.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] nint snapshot, [NoAlias, ReadOnly] nint component)
        {
            CopyToSnapshotGenerated(serializerState,
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<GrabberComponent>(component));
        }

        /// <summary>
        /// The reference comes from snapshotBefore alone and is never blended between snapshots. A
        /// result of default Entity means either id 0 or a ghost the receiver has not mapped, for
        /// example one not spawned there yet.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref GrabberComponent component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Clearing first ensures a failed lookup leaves default rather than the previous
            // frame's entity.
            component.grabbedEntity = default;
            if (snapshotBefore.grabbedEntity != 0 && deserializerState.GhostMap.TryGetValue(new SpawnedGhost(){ghostId = snapshotBefore.grabbedEntity, spawnTick = new NetCode.NetworkTick {SerializedData = snapshotBefore.grabbedEntitySpawnTick}}, out var _grabbedEntity))
            {
                component.grabbedEntity = _grabbedEntity;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] nint component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] nint snapshotBefore, [NoAlias, ReadOnly] nint snapshotAfter)
        {
            CopyFromSnapshotGenerated(serializerState,
                ref GhostComponentSerializer.TypeCast<GrabberComponent>(component),
                snapshotInterpolationFactor, snapshotInterpolationFactorRaw,
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore),
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        /// <summary>
        /// This copies grabbedEntity back from the backup copy of the component into the live
        /// component.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref GrabberComponent component, ref GrabberComponent backup)
        {
            component.grabbedEntity = backup.grabbedEntity;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] nint component, [NoAlias, ReadOnly] nint backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<GrabberComponent>(component),
                ref GhostComponentSerializer.TypeCast<GrabberComponent>(backup));
        }

        /// <summary>
        /// Each field is predicted from the two older baselines, and the result overwrites the
        /// snapshot argument in place. The spawn tick passes through int casts because the
        /// predictor works on ints, and casting back to uint restores the same bits.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref NetCode.GhostDeltaPredictor predictor)
        {
            snapshot.grabbedEntity = predictor.PredictInt(snapshot.grabbedEntity, baseline1.grabbedEntity, baseline2.grabbedEntity);
            snapshot.grabbedEntitySpawnTick = (uint)predictor.PredictInt((int)snapshot.grabbedEntitySpawnTick, (int)baseline1.grabbedEntitySpawnTick, (int)baseline2.grabbedEntitySpawnTick);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] nint snapshotData, [NoAlias] nint baseline1Data, [NoAlias] nint baseline2Data, ref NetCode.GhostDeltaPredictor predictor)
        {
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);

            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        /// <summary>
        /// It compares the snapshot with the baseline and stores a 1 in the mask if either field
        /// differs. Example: baseline {5, 100} and snapshot {5, 101} give 1, while identical pairs
        /// give 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset)
        {
            var changeMask = (uint)(
            ((snapshot.grabbedEntity == baseline.grabbedEntity && snapshot.grabbedEntitySpawnTick == baseline.grabbedEntitySpawnTick) ? 0 : 1)
            );
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] nint snapshot, [NoAlias, ReadOnly] nint baseline, [NoAlias] nint changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline),
                changeMaskData, startOffset);
        }

        /// <summary>
        /// This reads the bit that CalculateChangeMask has already stored, so that must run first
        /// for the same startOffset. When the bit is 0 nothing is written, and the reader copies
        /// the baseline instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            var changeMask = (GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits) & 1) != 0;
            if (changeMask)
            {
                // The id and the tick are always written as a pair, matching the single change bit
                // and the order DeserializeGenerated reads them.
                writer.WritePackedIntDelta(snapshot.grabbedEntity, baseline.grabbedEntity, compressionModel);
                writer.WritePackedUIntDelta(snapshot.grabbedEntitySpawnTick, baseline.grabbedEntitySpawnTick, compressionModel);
            }
        }

        /// <summary>
        /// This works out the change bit itself, writes the fields if it is set, and then stores
        /// the bit in the mask, so no separate CalculateChangeMask pass is needed.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            var changeMask = (uint)(
            ((snapshot.grabbedEntity == baseline.grabbedEntity && snapshot.grabbedEntitySpawnTick == baseline.grabbedEntitySpawnTick) ? 0 : 1)
            );
            if ((changeMask & (1 << 0)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.grabbedEntity, baseline.grabbedEntity, compressionModel);
                writer.WritePackedUIntDelta(snapshot.grabbedEntitySpawnTick, baseline.grabbedEntitySpawnTick, compressionModel);
            }
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        /// <summary>
        /// Read order must mirror the writers exactly: first the id, then the tick, each relative
        /// to the same baseline the sender used.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            if ((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits) & 1) != 0)
            {
                snapshot.grabbedEntity = reader.ReadPackedIntDelta(baseline.grabbedEntity, compressionModel);
                snapshot.grabbedEntitySpawnTick = reader.ReadPackedUIntDelta(baseline.grabbedEntitySpawnTick, compressionModel);
            }
            else
            {
                // An unset bit means nothing is in the stream for this component, so the snapshot
                // becomes a copy of the baseline.
                snapshot.grabbedEntity = baseline.grabbedEntity;
                snapshot.grabbedEntitySpawnTick = baseline.grabbedEntitySpawnTick;
            }
        }

        /// <summary>
        /// baselinePredicted is a value copy, so prediction changes only the local and leaves the
        /// baseline0 buffer untouched. The snapshot is then delta-encoded against that predicted
        /// baseline rather than against baseline0 directly.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly, NoAlias] nint snapshot, [ReadOnly, NoAlias] nint baseline0, [ReadOnly, NoAlias] nint baseline1, [ReadOnly, NoAlias] nint baseline2, ref NetCode.GhostDeltaPredictor predictor, [NoAlias, ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Assigning the ref returned by TypeCast to a non-ref local copies the struct.
            var baselinePredicted = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref baselinePredicted, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baselinePredicted, changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly, NoAlias] nint snapshot, [ReadOnly, NoAlias] nint baseline, [NoAlias, ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline),
                changeMaskData, startOffset,
                ref writer,
                compressionModel);
        }

        /// <summary>
        /// This variant expects the change mask to have been filled beforehand. SerializeCombined
        /// computes it on the spot.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly, NoAlias] nint snapshot, [ReadOnly, NoAlias] nint baseline, [NoAlias, ReadOnly] nint changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline),
                changeMaskData, startOffset,
                ref writer,
                compressionModel);
        }

        /// <summary>
        /// The changeMask pointer must hold the bits decoded for this entity, with startOffset
        /// pointing at this component's bit.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, nint changeMask, int startOffset, [NoAlias] nint snapshot, [NoAlias, ReadOnly] nint baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset,
                ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        /// <summary>
        /// This stays false until SetupFunctionPointers succeeds, so GetState keeps rebuilding the
        /// state for each call made from a world without server or client flags.
        /// </summary>
        private static bool s_StateInitialized;
        private static GhostComponentSerializer.State s_State;

        /// <summary>
        /// The first successful call builds the state and every later one returns the cached copy.
        /// The hashes are fixed constants stored as given. SerializationStrategyIndex -1 and
        /// SerializesEnabledBit 0 are passed unchanged.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 18166454369168335069UL,
                    ComponentType = ComponentType.ReadWrite<GrabberComponent>(),
                    ComponentSize = UnsafeUtility.SizeOf<GrabberComponent>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = global::Unity.NetCode.GhostPrefabType.All,
                    SendMask = global::Unity.NetCode.GhostSendType.AllClients,
                    SendToOwner = global::Unity.NetCode.SendToOwnerType.All,
                    VariantHash = 3448849671400959380UL,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                if (s_State.ComponentType.IsZeroSized) { s_State.ComponentSize = 0; }  // 0 size forced on zero-sized components
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        /// <summary>
        /// It returns false, and installs no function pointers, for worlds that are not a game
        /// server, game client or thin client. The returned state then has its delegate fields
        /// unset.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            if (!((systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameServer) == global::Unity.Entities.WorldFlags.GameServer || (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameClient) == global::Unity.Entities.WorldFlags.GameClient || (systemState.WorldUnmanaged.Flags & global::Unity.Entities.WorldFlags.GameThinClient) == global::Unity.Entities.WorldFlags.GameThinClient))
            { return false; }
            // Each PortableFunctionPointer wraps one of the static AOT_ methods below, and the
            // NetCode runtime calls through these for batches of entities.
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
        /// DisableDirectCall and MonoPInvokeCallback let these statics be invoked only through
        /// function pointers, both from Burst code and from managed code under ahead-of-time
        /// compilation.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // ComponentSerializationHelper walks count snapshots using snapshotOffset and
            // snapshotStride, calling back into this struct's methods for each one.
            ComponentSerializationHelper<GrabberComponent, Snapshot, JalnoRen_GrabberComponentGhostComponentSerializer>.PostSerializeComponents(new JalnoRen_GrabberComponentGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, nint componentData, int count, nint baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, nint entityStartBit)
        {
            // Component data is read from componentData for each of the count entities, and the
            // change bits are placed starting at maskOffsetInBits.
            ComponentSerializationHelper<GrabberComponent, Snapshot, JalnoRen_GrabberComponentGhostComponentSerializer>.SerializeComponents(new JalnoRen_GrabberComponentGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // This copies count components, stepping by componentStride, into snapshots that step
            // by snapshotStride. Each copy goes through CopyToSnapshot and so through the ghost
            // lookup.
            ComponentSerializationHelper<GrabberComponent, Snapshot, JalnoRen_GrabberComponentGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new JalnoRen_GrabberComponentGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(nint stateData, nint snapshotData, int snapshotOffset, int snapshotStride, nint componentData, int componentStride, int count)
        {
            // This is the reverse of AOT_CopyToSnapshot, with the helper choosing the before and
            // after snapshots passed to CopyFromSnapshot.
            ComponentSerializationHelper<GrabberComponent, Snapshot, JalnoRen_GrabberComponentGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new JalnoRen_GrabberComponentGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(nint componentData, nint backupData)
        {
            // This handles a single component and backup pair, with no count or stride.
            new JalnoRen_GrabberComponentGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(nint snapshotData, nint baseline1Data, nint baseline2Data, ref NetCode.GhostDeltaPredictor predictor)
        {
            // Prediction happens in place on the buffer at snapshotData.
            new JalnoRen_GrabberComponentGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(nint snapshotData, nint baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, nint changeMaskData, int startOffset)
        {
            // The arguments are reordered here: the delegate passes the snapshot and baseline
            // first, while Deserialize takes the reader first.
            new JalnoRen_GrabberComponentGhostComponentSerializer().Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}
