/*
 * Converts a ServerHitMarker component into a compact Unity NetCode ghost snapshot and back: the
 * victim entity becomes a ghost id plus spawn tick, the hit point becomes integers in thousandths,
 * and the server tick is kept as its raw serialized value. On the sending side, component values
 * are copied into a Snapshot, compared with a baseline to fill a 3-bit change mask, and only the
 * changed groups are written as packed deltas against that baseline. The receiving side reads the
 * groups back in the same order, fills unchanged fields from the same baseline, and then rebuilds
 * the component from the snapshot. GetState caches a static State that registers Burst-compiled
 * static wrappers as function pointers. Each wrapper runs the logic on a default instance, which
 * works because the struct has no instance fields.
 */
using DORVILIN.Components;
using System;
using System.Runtime.CompilerServices;
using AOT;
using Unity.Burst;
using Unity.Burst.Intrinsics;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;

namespace RalroLio
{
    /// <summary>
    /// Implements IGhostSerializer with no instance state, so any instance, including default,
    /// behaves the same; only the const and the two static fields hold data.
    /// </summary>
    [BurstCompile]
    public struct RalroLio_ServerHitMarkerGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Per-entity snapshot layout; SizeInSnapshot and State.SnapshotSize both take its size
        /// from UnsafeUtility.SizeOf, so adding, removing or reordering fields changes the snapshot
        /// layout on both ends.
        /// </summary>
        internal struct Snapshot
        {
            /// <summary>
            /// Ghost id of the victim, or 0 when the victim entity had no GhostInstance on the
            /// sender; 0 is read back as Entity.Null.
            /// </summary>
            public int Victim;
            /// <summary>
            /// Paired with Victim to identify one spawned ghost; it holds NetworkTick.Invalid's
            /// serialized data when there is no victim ghost.
            /// </summary>
            public uint VictimSpawnTick;
            /// <summary>
            /// Hit point components are stored as the float scaled by 1000 and rounded, so 1.2346
            /// is stored as 1235 and read back as about 1.235.
            /// </summary>
            public int HitPoint_x;
            public int HitPoint_y;
            public int HitPoint_z;
            /// <summary>
            /// Raw serialized NetworkTick bits. They travel as an unsigned delta and are cast to
            /// int only for prediction.
            /// </summary>
            public uint ServerHitTick;
        }
        /// <summary>
        /// One bit per group: bit 0 is Victim with VictimSpawnTick, bit 1 is all three HitPoint
        /// axes together, and bit 2 is ServerHitTick.
        /// </summary>
        private const int ChangeMaskBits = 3; 
        /// <summary>
        /// Becomes true only after SetupFunctionPointers succeeds, so GetState keeps rebuilding
        /// s_State in worlds that are neither server nor client.
        /// </summary>
        private static bool s_StateInitialized = false;
        /// <summary>
        /// Static cache shared by every world in the process that calls GetState after the first
        /// successful setup.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        /// <summary>
        /// Bytes reserved per entity for Snapshot in the snapshot buffers.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

        #region Copy
        /// <summary>
        /// Fills a snapshot from the live component on the sending side; the victim entity is
        /// mapped to its ghost identity through serializerState.GhostFromEntity.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref ServerHitMarker component)
        {
            // Defaults are written first, so an entity that is not a ghost, or Entity.Null, still
            // produces a defined "no victim" snapshot.
            snapshot.Victim = 0;
            snapshot.VictimSpawnTick = NetworkTick.Invalid.SerializedData;

            // TryGetComponent succeeds only when the victim entity has the looked-up ghost
            // component, so non-ghost victims keep the defaults above.
            if (serializerState.GhostFromEntity.TryGetComponent(component.Victim, out var victim))
            {
                snapshot.Victim = victim.ghostId;
                snapshot.VictimSpawnTick = victim.spawnTick.SerializedData;
            }

            // Each coordinate must scale into int range, which means roughly within ±2,147,483
            // units. Precision is lost below 0.0005, so 0.0004 becomes 0.
            snapshot.HitPoint_x = (int)math.round(component.HitPoint.x * 1000f);
            snapshot.HitPoint_y = (int)math.round(component.HitPoint.y * 1000f);
            snapshot.HitPoint_z = (int)math.round(component.HitPoint.z * 1000f);
            snapshot.ServerHitTick = component.ServerHitTick.SerializedData;
        }
        #endregion

        #region Copy From Snapshot
        /// <summary>
        /// Rebuilds the component on the receiver from snapshotBefore only; the interpolation
        /// factors and snapshotAfter are not read, so every field takes the older snapshot's value
        /// with no blending.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref ServerHitMarker component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, 
            ref Snapshot snapshotAfter)
        {
            // Reset first, so a missing or not-yet-spawned victim ghost leaves Victim as
            // Entity.Null and never keeps a stale entity.
            component.Victim = Entity.Null;
            // Ghost id 0 is skipped without a lookup. Otherwise both id and spawn tick must match
            // a GhostMap entry, so a reused id with a different spawn tick is not resolved.
            if (snapshotBefore.Victim != 0 && deserializerState.GhostMap.TryGetValue(new SpawnedGhost{ghostId = snapshotBefore.Victim,spawnTick=new NetworkTick{SerializedData = snapshotBefore.VictimSpawnTick}}, out var victim))
                component.Victim = victim;

            // Inverse of the ×1000 quantization, so 1235 becomes about 1.235f; the result is never
            // exactly the sent float unless it already had three decimals.
            component.HitPoint = new float3(snapshotBefore.HitPoint_x * 0.001f, snapshotBefore.HitPoint_y * 0.001f, snapshotBefore.HitPoint_z * 0.001f);

            // Restores the tick from its raw bits without validation, so an invalid tick on the
            // sender stays invalid here.
            component.ServerHitTick = new NetworkTick{SerializedData = snapshotBefore.ServerHitTick};
        }
        #endregion

        #region Restore From Backup
        /// <summary>
        /// Copies every replicated field from the backup copy of the component back onto the
        /// component, field by field.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref ServerHitMarker component, ref ServerHitMarker backup)
        {
            component.Victim = backup.Victim;
            component.HitPoint.x = backup.HitPoint.x;
            component.HitPoint.y = backup.HitPoint.y;
            component.HitPoint.z = backup.HitPoint.z;
            component.ServerHitTick = backup.ServerHitTick;
        }
        #endregion

        #region Predict Delta
        /// <summary>
        /// Replaces each snapshot value with the predictor's estimate computed from two older
        /// baselines. SerializeWithPredictedBaseline runs it on a copy of baseline0 to get a closer
        /// baseline for delta encoding.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            snapshot.Victim = predictor.PredictInt(snapshot.Victim, baseline1.Victim, baseline2.Victim);
            // Unsigned tick and spawn-tick values are cast to int for the predictor and cast back;
            // the casts keep the bit pattern, so large uint values survive the round trip.
            snapshot.VictimSpawnTick = (uint)predictor.PredictInt((int)snapshot.VictimSpawnTick, (int)baseline1.VictimSpawnTick, (int)baseline2.VictimSpawnTick);
            snapshot.HitPoint_x = predictor.PredictInt(snapshot.HitPoint_x, baseline1.HitPoint_x, baseline2.HitPoint_x);
            snapshot.HitPoint_y = predictor.PredictInt(snapshot.HitPoint_y, baseline1.HitPoint_y, baseline2.HitPoint_y);
            snapshot.HitPoint_z = predictor.PredictInt(snapshot.HitPoint_z, baseline1.HitPoint_z, baseline2.HitPoint_z);
            snapshot.ServerHitTick = (uint)predictor.PredictInt((int)snapshot.ServerHitTick, (int)baseline1.ServerHitTick, (int)baseline2.ServerHitTick);
        }
        #endregion

        #region Calculate Change Mask
        /// <summary>
        /// Compares snapshot to baseline per group and stores the 3-bit result at startOffset in
        /// changeMaskData for SerializeGenerated to read.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Example: if only HitPoint_y and ServerHitTick differ, the mask is 0 | 2 | 4 = 6. A
            // changed VictimSpawnTick with the same Victim still sets bit 0.
            var changeMask = (snapshot.Victim == baseline.Victim && snapshot.VictimSpawnTick == baseline.VictimSpawnTick ? 0u : 1u) |
                ((uint)(((snapshot.HitPoint_x != baseline.HitPoint_x ? 1 : 0) |(snapshot.HitPoint_y != baseline.HitPoint_y ? 1 : 0) |(snapshot.HitPoint_z != baseline.HitPoint_z ? 1 : 0)) != 0 ? 2 : 0)) |
                ((uint)(snapshot.ServerHitTick != baseline.ServerHitTick ? 1 : 0) << 2);
             // Writes exactly ChangeMaskBits bits at startOffset; the mask must use the same
             // offset and width as the CopyFromChangeMask calls.
             GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        #endregion

        #region Serialize
        /// <summary>
        /// Writes only the groups flagged in the precomputed mask, as packed deltas against
        /// baseline; CalculateChangeMask must already have filled this mask with the same
        /// startOffset.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset,  ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads back the 3 bits written for this entity at startOffset.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // Victim and VictimSpawnTick are written together under bit 0; DeserializeGenerated
            // reads them in this same order.
            if ((changeMask & (1<<0))!= 0)
            {
                writer.WritePackedIntDelta(snapshot.Victim, baseline.Victim, compressionModel);
                writer.WritePackedUIntDelta(snapshot.VictimSpawnTick, baseline.VictimSpawnTick, compressionModel);
            }
            // All three axes share bit 1, so a change in one axis sends all three deltas; an
            // unchanged axis encodes a zero delta.
            if ((changeMask & ((1<<1)))!= 0)
                writer.WritePackedIntDelta(snapshot.HitPoint_x, baseline.HitPoint_x, compressionModel);
            if ((changeMask & ((1<<1)))!= 0)
                writer.WritePackedIntDelta(snapshot.HitPoint_y, baseline.HitPoint_y, compressionModel);
            if ((changeMask & ((1<<1)))!= 0)
                writer.WritePackedIntDelta(snapshot.HitPoint_z, baseline.HitPoint_z, compressionModel);
            // Written last; any change to write order here must be mirrored in
            // DeserializeGenerated and SerializeCombinedGenerated.
            if ((changeMask & ((1<<2)))!= 0)
                writer.WritePackedUIntDelta(snapshot.ServerHitTick, baseline.ServerHitTick, compressionModel);
        }
        #endregion

        #region SerializeCombined
        /// <summary>
        /// Builds the change mask and writes the flagged groups in one pass, in the same order as
        /// SerializeGenerated, then stores the finished mask afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset,  ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // The mask starts with bit 0 only and gains bits 1 and 2 as each group is reached, so
            // each test below sees only the bits already set.
            var changeMask = (snapshot.Victim == baseline.Victim && snapshot.VictimSpawnTick == baseline.VictimSpawnTick ? 0u : 1u);
            if ((changeMask & (1 << 0))!= 0)
            {
                writer.WritePackedIntDelta(snapshot.Victim, baseline.Victim, compressionModel);
                writer.WritePackedUIntDelta(snapshot.VictimSpawnTick, baseline.VictimSpawnTick, compressionModel);
            }
            // Bit 1 is set when any axis differs, for example x equal, y 500 versus 499, z equal.
            changeMask |= (uint)(((snapshot.HitPoint_x != baseline.HitPoint_x ? 1 : 0) | (snapshot.HitPoint_y != baseline.HitPoint_y ? 1 : 0) | (snapshot.HitPoint_z != baseline.HitPoint_z ? 1 : 0)) != 0 ? 2 : 0);
            if ((changeMask & (1 << 1))!= 0)
                writer.WritePackedIntDelta(snapshot.HitPoint_x, baseline.HitPoint_x, compressionModel);
            if ((changeMask & (1 << 1))!= 0)
                writer.WritePackedIntDelta(snapshot.HitPoint_y, baseline.HitPoint_y, compressionModel);
            if ((changeMask & (1 << 1))!= 0)
                writer.WritePackedIntDelta(snapshot.HitPoint_z, baseline.HitPoint_z, compressionModel);
            changeMask |= (uint)((snapshot.ServerHitTick != baseline.ServerHitTick ? 1 : 0) << 2);
            if ((changeMask & (1 << 2))!= 0)
                writer.WritePackedUIntDelta(snapshot.ServerHitTick, baseline.ServerHitTick, compressionModel);

            // Stores the mask at startOffset only after the field data is written, in the layout
            // DeserializeGenerated reads.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// Fills snapshot from the stream using the change mask. The baseline passed here must be
        /// the one the sender used, or every delta decodes to a wrong value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask is taken from changeMaskData rather than from the stream, so these bits
            // must already be in place when this runs.
            var changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1 << 0))!= 0)
            {
                snapshot.Victim = reader.ReadPackedIntDelta(baseline.Victim, compressionModel);
                snapshot.VictimSpawnTick = reader.ReadPackedUIntDelta(baseline.VictimSpawnTick, compressionModel);
            }
            else
            {
                // For a clear bit the value is copied from baseline, because no data for that
                // group was written to the stream.
                snapshot.Victim = baseline.Victim;
                snapshot.VictimSpawnTick = baseline.VictimSpawnTick;
            }
            if ((changeMask & ((1 << 1)))!= 0)
                snapshot.HitPoint_x = reader.ReadPackedIntDelta(baseline.HitPoint_x, compressionModel);
            else
                snapshot.HitPoint_x = baseline.HitPoint_x;
            if ((changeMask & ((1 << 1)))!= 0)
                snapshot.HitPoint_y = reader.ReadPackedIntDelta(baseline.HitPoint_y, compressionModel);
            else
                snapshot.HitPoint_y = baseline.HitPoint_y;
            if ((changeMask & ((1 << 1)))!= 0)
                snapshot.HitPoint_z = reader.ReadPackedIntDelta(baseline.HitPoint_z, compressionModel);
            else
                snapshot.HitPoint_z = baseline.HitPoint_z;
            if ((changeMask & ((1 << 2)))!= 0)
                snapshot.ServerHitTick = reader.ReadPackedUIntDelta(baseline.ServerHitTick, compressionModel);
            else
                snapshot.ServerHitTick = baseline.ServerHitTick;

        }
        #endregion

        /// <summary>
        /// Public entry points reinterpret raw pointers as Snapshot or ServerHitMarker through
        /// TypeCast. Callers must pass memory laid out as those structs, at least SizeInSnapshot
        /// bytes for snapshots.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] System.IntPtr snapshot, [NoAlias] [ReadOnly] System.IntPtr component)
            => CopyToSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<ServerHitMarker>(component));
        
        /// <summary>
        /// Forwards both snapshot pointers, although the inner method reads only snapshotBefore.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias] [ReadOnly] System.IntPtr snapshotBefore,
            [NoAlias] [ReadOnly] System.IntPtr snapshotAfter)
            => CopyFromSnapshotGenerated(serializerState, ref GhostComponentSerializer.TypeCast<ServerHitMarker>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias] [ReadOnly] System.IntPtr snapshot, [NoAlias] [ReadOnly] System.IntPtr baseline, [NoAlias] System.IntPtr changeMaskData, int startOffset)
            => CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] System.IntPtr snapshotData, [NoAlias] System.IntPtr baseline1Data, [NoAlias] System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
            => PredictDeltaGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data), ref predictor);

        /// <summary>
        /// Delta-encodes against a predicted baseline instead of baseline0, so the receiver must
        /// run the same prediction on the same three baselines to decode.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline0, [ReadOnly][NoAlias] System.IntPtr baseline1, [ReadOnly][NoAlias] System.IntPtr baseline2,
            ref GhostDeltaPredictor predictor, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // baseline0 is copied into a local, so the prediction overwrites only the copy and
            // leaves the stored baseline0 unchanged.
            var baseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            PredictDeltaGenerated(ref baseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
            // Uses the combined path because the mask depends on the predicted baseline and cannot
            // be computed beforehand against baseline0.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref baseline, changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel)
            => SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
       
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] System.IntPtr snapshot, [ReadOnly][NoAlias] System.IntPtr baseline, [ReadOnly][NoAlias] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) 
            => SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        
        /// <summary>
        /// Wraps DeserializeGenerated. The parameter named changeMask is the change-mask buffer
        /// pointer, not a mask value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader,  in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias] [ReadOnly] System.IntPtr baseline)
            => DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias] [ReadOnly] System.IntPtr backup)
            => RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<ServerHitMarker>(component), ref GhostComponentSerializer.TypeCast<ServerHitMarker>(backup));
        
        /// <summary>
        /// Returns the cached serializer description; the first successful call in a server, client
        /// or thin-client world fills it and all later calls return the cached copy.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // Not thread-safe by itself; two first calls running at once would both build and
            // assign s_State.
            if (!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 8131123303696745520L,
                    ComponentType = ComponentType.ReadWrite<DORVILIN.Components.ServerHitMarker>(),
                    ComponentSize = UnsafeUtility.SizeOf<DORVILIN.Components.ServerHitMarker>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 438896991093274972L,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A zero-sized component stores no data, so its size is forced to 0.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // If setup fails, s_State is still returned, but its function pointers are not set
                // by this call.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        /// <summary>
        /// Registers the Burst-compiled static wrappers below as the serializer's function
        /// pointers; it returns false without touching state when the world lacks the needed flags.
        /// </summary>
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each flag is compared with equality after masking, so a world must have all of that
            // flag's bits set; a world with none of the three flags gets no pointers.
            if ((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer
                && (systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient
                && (systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
                return false;
            // PortableFunctionPointer wraps each static method so it can be called through the
            // State; each delegate signature must match the wrapper's parameters exactly.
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
        /// DisableDirectCall means these methods are reached only through the registered function
        /// pointers; MonoPInvokeCallback lets them be used as native callbacks under AOT.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
            => ComponentSerializationHelper<DORVILIN.Components.ServerHitMarker, Snapshot, RalroLio_ServerHitMarkerGhostComponentSerializer>.PostSerializeComponents(default(RalroLio_ServerHitMarkerGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);

        /// <summary>
        /// Delegates per-entity work over count strided entries to ComponentSerializationHelper,
        /// passing a default instance because the struct carries no instance data.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
            => ComponentSerializationHelper<ServerHitMarker, Snapshot, RalroLio_ServerHitMarkerGhostComponentSerializer>.SerializeComponents(default(RalroLio_ServerHitMarkerGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);

        /// <summary>
        /// Copies count components, spaced componentStride apart, into snapshots spaced
        /// snapshotStride apart starting at snapshotOffset; the helper calls back into
        /// CopyToSnapshot for each one.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
            => ComponentSerializationHelper<ServerHitMarker, Snapshot, RalroLio_ServerHitMarkerGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(RalroLio_ServerHitMarkerGhostComponentSerializer));

        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
            => ComponentSerializationHelper<ServerHitMarker, Snapshot, RalroLio_ServerHitMarkerGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(RalroLio_ServerHitMarkerGhostComponentSerializer));
        
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            // A fresh default instance is enough here because RestoreFromBackup relies only on its
            // arguments and static data.
            var ghostSerializer = default(RalroLio_ServerHitMarkerGhostComponentSerializer);
            ghostSerializer.RestoreFromBackup(componentData, backupData);
        }
        
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var ghostSerializer = default(RalroLio_ServerHitMarkerGhostComponentSerializer);
            ghostSerializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        
        /// <summary>
        /// Note the argument order: the delegate passes snapshot and baseline first, while
        /// Deserialize takes them last, after reader, model, mask buffer and offset.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            var ghostSerializer = default(RalroLio_ServerHitMarkerGhostComponentSerializer);
            ghostSerializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}
