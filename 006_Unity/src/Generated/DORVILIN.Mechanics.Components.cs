/*
 * Replicates the PhysicsWaypointFollower component through Unity NetCode ghost snapshots. It
 * copies the component into a four-field Snapshot and writes each snapshot to the network stream
 * as a delta against a baseline. CalculateChangeMask records which fields differ from the baseline
 * as four bits. Serialize and Deserialize then read those bits to decide which fields go onto the
 * wire or come off it, while SerializeCombined compares and writes in a single pass. GetState
 * builds one static State and, through SetupFunctionPointers, gives NetCode Burst-compiled
 * pointers to the static AOT_ entry points, each of which wraps a default instance of this struct.
 * Writer and reader must agree on field order and on bit positions 0 to 3.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using DORVILIN.Mechanics.Components;

namespace EvneTo
{
    /// <summary>
    /// The struct holds no instance fields, and every instance method forwards to a static helper.
    /// That is why the AOT_ callbacks can call into a default instance with no setup.
    /// </summary>
    [BurstCompile]
    public struct EvneTo_PhysicsWaypointFollowerGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Wire-side layout of one component. Loop is held as a uint of 0 or 1 so it can be
        /// compared with the baseline and sent as a single raw bit. SizeInSnapshot and the State's
        /// SnapshotSize both come from this struct's size.
        /// </summary>
        internal struct Snapshot
        {
            public float Speed;
            public float ReachedDistance;
            public uint Loop;
            public int Index;
        }

        /// <summary>
        /// One bit per Snapshot field: bit 0 is Speed, bit 1 ReachedDistance, bit 2 Loop and bit 3
        /// Index. Adding a field means raising this count and extending every mask-reading and
        /// mask-writing method in the same order.
        /// </summary>
        private const int ChangeMaskBits = 4;
        /// <summary>
        /// Becomes true only when SetupFunctionPointers succeeds, so a failed setup is retried on
        /// the next GetState call.
        /// </summary>
        private static bool s_StateInitialized = false;
        /// <summary>
        /// Shared by all callers of GetState in this domain; it is built once and then returned by
        /// value.
        /// </summary>
        private static GhostComponentSerializer.State s_State;

        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref PhysicsWaypointFollower component)
        {
            snapshot.Speed = component.Speed;
            snapshot.ReachedDistance = component.ReachedDistance;
            // Maps the bool to 1u or 0u, so a looping follower stores 1.
            snapshot.Loop = component.Loop ? 1u : 0u;
            snapshot.Index = component.Index;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref PhysicsWaypointFollower component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Only snapshotBefore is read. snapshotAfter and both interpolation factors go unused,
            // so the component takes the earlier snapshot's values exactly instead of a blend.
            component.Speed = snapshotBefore.Speed;
            component.ReachedDistance = snapshotBefore.ReachedDistance;
            component.Loop = snapshotBefore.Loop != 0u;
            component.Index = snapshotBefore.Index;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref PhysicsWaypointFollower component, ref PhysicsWaypointFollower backup)
        {
            // Copies all four fields back from the backup copy, overwriting whatever values the
            // component holds now.
            component.Speed = backup.Speed;
            component.ReachedDistance = backup.ReachedDistance;
            component.Loop = backup.Loop;
            component.Index = backup.Index;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Only Index is predicted from the two older baselines. Speed, ReachedDistance and
            // Loop keep the values already in the snapshot.
            snapshot.Index = predictor.PredictInt(snapshot.Index, baseline1.Index, baseline2.Index);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // Builds the mask field by field. For example, if only Loop and Index differ from the
            // baseline, the mask is 0b1100, which is 12. Floats are compared with !=, so any
            // bit-level change marks the field, and a NaN always counts as changed.
            uint changeMask = (snapshot.Speed != baseline.Speed) ? 1u : 0;
            changeMask |= (snapshot.ReachedDistance != baseline.ReachedDistance) ? (1u<<1) : 0;
            changeMask |= (snapshot.Loop != baseline.Loop) ? (1u<<2) : 0;
            changeMask |= (snapshot.Index != baseline.Index) ? (1u<<3) : 0;
            // Stores the four bits at startOffset inside a shared mask buffer. Bits for other
            // components can sit beside them, so only ChangeMaskBits bits are written.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads back the bits that CalculateChangeMask stored for this snapshot and baseline.
            // The mask must be calculated before this runs, or fields will be skipped or sent by
            // mistake.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & 1u) != 0u)
            {
                // Writes Speed relative to the baseline through the compression model. A field
                // whose bit is clear costs nothing on the stream.
                writer.WritePackedFloatDelta(snapshot.Speed, baseline.Speed, compressionModel);
            }
            if ((changeMask & (1u<<1)) != 0u)
            {
                writer.WritePackedFloatDelta(snapshot.ReachedDistance, baseline.ReachedDistance, compressionModel);
            }
            if ((changeMask & (1u<<2)) != 0u)
            {
                // Loop is only ever 0 or 1, so one raw bit carries it with no compression.
                writer.WriteRawBits(snapshot.Loop, 1);
            }
            if ((changeMask & (1u<<3)) != 0u)
            {
                writer.WritePackedIntDelta(snapshot.Index, baseline.Index, compressionModel);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Uses the same bit layout as CalculateChangeMask, but each bit is decided just before
            // its field is written. The stored mask therefore always matches what went onto the
            // stream.
            uint changeMask = (snapshot.Speed != baseline.Speed) ? 1u : 0;
            if ((changeMask & 1u) != 0u)
            {
                writer.WritePackedFloatDelta(snapshot.Speed, baseline.Speed, compressionModel);
            }
            changeMask |= (snapshot.ReachedDistance != baseline.ReachedDistance) ? (1u<<1) : 0;
            if ((changeMask & (1u<<1)) != 0u)
            {
                writer.WritePackedFloatDelta(snapshot.ReachedDistance, baseline.ReachedDistance, compressionModel);
            }
            changeMask |= (snapshot.Loop != baseline.Loop) ? (1u<<2) : 0;
            if ((changeMask & (1u<<2)) != 0u)
            {
                writer.WriteRawBits(snapshot.Loop, 1);
            }
            changeMask |= (snapshot.Index != baseline.Index) ? (1u<<3) : 0;
            if ((changeMask & (1u<<3)) != 0u)
            {
                writer.WritePackedIntDelta(snapshot.Index, baseline.Index, compressionModel);
            }
            // The mask is stored only after all fields are written. The bits it holds are exactly
            // the ones the loop above acted on.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated([NoAlias] ref DataStreamReader reader, in StreamCompressionModel compressionModel, [NoAlias] IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Fields are read in the same order the writers use. A field whose bit is clear is
            // copied from the baseline, so every snapshot field ends up filled either way.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & 1u) != 0u)
            {
                snapshot.Speed = reader.ReadPackedFloatDelta(baseline.Speed, compressionModel);
            }
            else
            {
                snapshot.Speed = baseline.Speed;
            }
            if ((changeMask & (1u<<1)) != 0u)
            {
                snapshot.ReachedDistance = reader.ReadPackedFloatDelta(baseline.ReachedDistance, compressionModel);
            }
            else
            {
                snapshot.ReachedDistance = baseline.ReachedDistance;
            }
            if ((changeMask & (1u<<2)) != 0u)
            {
                // Reads back the single bit written for Loop, so the value is 0 or 1.
                snapshot.Loop = reader.ReadRawBits(1);
            }
            else
            {
                snapshot.Loop = baseline.Loop;
            }
            if ((changeMask & (1u<<3)) != 0u)
            {
                // Decodes Index against the same baseline the sender used. If the two sides
                // disagree on the baseline, the decoded value is wrong.
                snapshot.Index = reader.ReadPackedIntDelta(baseline.Index, compressionModel);
            }
            else
            {
                snapshot.Index = baseline.Index;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            // TypeCast reads the raw pointers at offset 0 as the given types, so callers must pass
            // memory laid out as Snapshot and as PhysicsWaypointFollower.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<PhysicsWaypointFollower>(component, 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            // Both snapshot pointers are cast, even though the inner method reads only
            // snapshotBefore.
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<PhysicsWaypointFollower>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Sets up three typed views over caller memory. Only snapshot is changed; the two
            // baselines are just read by the predictor.
            ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref Snapshot baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline0, [ReadOnly, NoAlias] IntPtr baseline1, [ReadOnly, NoAlias] IntPtr baseline2, ref GhostDeltaPredictor predictor, [ReadOnly, NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Copies baseline0 into a local so the shared baseline is not changed. Index in the
            // copy is then replaced by the predicted value, and the snapshot is sent relative to
            // that copy. A receiver has to make the same prediction to decode it.
            Snapshot predictedBaseline = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref predictedBaseline, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref predictedBaseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [ReadOnly, NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Unlike Serialize, this path needs no prior CalculateChangeMask call, because it
            // writes the mask itself.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly, NoAlias] IntPtr snapshot, [ReadOnly, NoAlias] IntPtr baseline, [ReadOnly, NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            // Hands the arguments on in the order the inner method expects, with the reader and
            // compression model first and the snapshot and baseline last.
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            // Both pointers must reference PhysicsWaypointFollower data. Only component is
            // written.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<PhysicsWaypointFollower>(component, 0), ref GhostComponentSerializer.TypeCast<PhysicsWaypointFollower>(backup, 0));
        }

        /// <summary>
        /// Returns the cached State, building it on the first call and again on every later call
        /// until the function pointers are set up.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // The two hashes and SerializationStrategyIndex are fixed values stored as they
                // stand. Sizes come from the actual struct layouts.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 15181635368151219446,
                    ComponentType = ComponentType.ReadWrite<PhysicsWaypointFollower>(),
                    ComponentSize = UnsafeUtility.SizeOf<PhysicsWaypointFollower>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 5368811342223855666,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 1
                };
                // Zero-sized component types report a ComponentSize of 0 rather than whatever
                // SizeOf returned.
                if (s_State.ComponentType.IsZeroSized)
                {
                    s_State.ComponentSize = 0;
                }
                // If setup fails, the flag stays false and the State is rebuilt on the next call.
                // This call still returns s_State, without function pointers.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Returns false unless the world flags contain every bit of 257, 513 or 1025. For
            // example, flags equal to 257 pass the first test, while flags of 1 alone pass none of
            // the three.
            if (((int)systemState.WorldUnmanaged.Flags & 257) != 257 && ((int)systemState.WorldUnmanaged.Flags & 513) != 513 && ((int)systemState.WorldUnmanaged.Flags & 1025) != 1025)
                return false;

            // Each delegate slot is pointed at the matching static AOT_ method below, which lets
            // NetCode call this serializer with no managed instance.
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
        /// The AOT_ methods are reached only through function pointers. DisableDirectCall applies
        /// to that use, and MonoPInvokeCallback lets them work as native callbacks under
        /// ahead-of-time compilation.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // The helper handles count entities laid out with the given snapshot stride, using
            // this struct's methods for each one.
            Unity.NetCode.ComponentSerializationHelper<PhysicsWaypointFollower, Snapshot, EvneTo_PhysicsWaypointFollowerGhostComponentSerializer>.PostSerializeComponents(default(EvneTo_PhysicsWaypointFollowerGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref Unity.Collections.DataStreamWriter writer, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // The compression model is passed on as a value, while the writer is passed by
            // reference so its write position moves forward.
            Unity.NetCode.ComponentSerializationHelper<PhysicsWaypointFollower, Snapshot, EvneTo_PhysicsWaypointFollowerGhostComponentSerializer>.SerializeComponents(default(EvneTo_PhysicsWaypointFollowerGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Copies count components, spaced by componentStride, into snapshots spaced by
            // snapshotStride starting at snapshotOffset.
            Unity.NetCode.ComponentSerializationHelper<PhysicsWaypointFollower, Snapshot, EvneTo_PhysicsWaypointFollowerGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(EvneTo_PhysicsWaypointFollowerGhostComponentSerializer));
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
            // Runs the reverse copy over the same strides, so each component receives the values
            // produced by CopyFromSnapshotGenerated.
            Unity.NetCode.ComponentSerializationHelper<PhysicsWaypointFollower, Snapshot, EvneTo_PhysicsWaypointFollowerGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(EvneTo_PhysicsWaypointFollowerGhostComponentSerializer));
        }

        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
            // A default instance is enough here, because the struct holds no state.
            EvneTo_PhysicsWaypointFollowerGhostComponentSerializer serializer = default;
            serializer.RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // Changes the snapshot in place. Only its Index field is altered.
            EvneTo_PhysicsWaypointFollowerGhostComponentSerializer serializer = default;
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref Unity.Collections.DataStreamReader reader, ref Unity.Collections.StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
            EvneTo_PhysicsWaypointFollowerGhostComponentSerializer serializer = default;
            // The delegate gives the snapshot and baseline first, while Deserialize expects the
            // reader first, so the arguments are reordered here.
            serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
    }
}
