/*
 * Converts a FirstPersonPlayer component to and from a fixed-size Snapshot and writes or reads
 * that snapshot as deltas against a baseline. On send, CopyToSnapshot fills a Snapshot,
 * CalculateChangeMask or SerializeCombined marks which of three field groups differ from the
 * baseline, and only those groups are written. On receive, Deserialize rebuilds a full Snapshot
 * from the mask and baseline, and CopyFromSnapshot writes it back to the component. GetState
 * builds one static State, shared by all callers, whose function pointers route batched calls
 * through the AOT_ entry points into these same methods.
 */
using DORVILIN.Components;
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using UnityEngine.Scripting;
namespace RalroLio
{
    /// <summary>
    /// The struct has no instance fields, only constants and two statics, so a default or freshly
    /// created instance behaves the same as any other; the AOT_ entry points rely on this when they
    /// pass default(...) or new instances.
    /// </summary>
    [BurstCompile]
    public struct RalroLio_FirstPersonPlayerGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// One change-mask bit per replicated group: bit 0 is UserName, bit 1 is
        /// CustomizationColor, and bit 2 covers the ControlledCharacter id and spawn tick together,
        /// so a change to either of those two resends both.
        /// </summary>
        private const int ChangeMaskBits = 3;
        /// <summary>
        /// Each world mask pairs bit 0 with one higher bit. SetupFunctionPointers accepts a world
        /// only when its flags contain both bits of at least one of these three masks.
        /// </summary>
        private const int ServerWorldFlags = (1 << 8) | 1;
        private const int ClientWorldFlags = (1 << 9) | 1;
        private const int ThinClientWorldFlags = (1 << 10) | 1;
        /// <summary>
        /// Shared by every world that calls GetState. It turns true only after
        /// SetupFunctionPointers succeeds, so a world that fails the flag test leaves it false and
        /// the state is rebuilt on the next call.
        /// </summary>
        private static bool s_StateInitialized;
        private static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Wire-side form of FirstPersonPlayer. A local entity can't be sent as is, so the
        /// reference is stored as a ghost id with its spawn tick; a ghost id of 0 is read back as
        /// no controlled character.
        /// </summary>
        internal struct Snapshot
        {
            public FixedString32Bytes UserName;
            public FixedString32Bytes CustomizationColor;
            public int ControlledCharacter;
            public uint ControlledCharacterSpawnTick;
        }
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        /// <summary>
        /// Two 32-byte fixed strings plus two 4-byte integers, 72 bytes in all. GetState reports
        /// the same value as SnapshotSize.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        public bool HasGhostFields => true;
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState,ref Snapshot snapshot, ref FirstPersonPlayer component)
        {
            snapshot.UserName = component.UserName;
            snapshot.CustomizationColor = component.CustomizationColor;
            // Starts as ghost id 0 with an invalid spawn tick. These values stay whenever the
            // referenced entity has no ghost instance, and the receiving side reads them back as
            // Entity.Null.
            snapshot.ControlledCharacter = default;
            snapshot.ControlledCharacterSpawnTick = NetworkTick.Invalid.SerializedData;
            // The lookup gives both parts of the reference at once, so the id and spawn tick in
            // the snapshot always come from the same ghost instance.
            if (serializerState.GhostFromEntity.TryGetComponent(component.ControlledCharacter, out var __ControlledCharacterGhostInstance))
            {
                snapshot.ControlledCharacter = __ControlledCharacterGhostInstance.ghostId;
                snapshot.ControlledCharacterSpawnTick = __ControlledCharacterGhostInstance.spawnTick.SerializedData;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref FirstPersonPlayer component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Every field is taken from snapshotBefore, and neither snapshotAfter nor the
            // interpolation factors are read. On the receiver these values therefore switch to the
            // new snapshot outright instead of blending between two.
            component.UserName = snapshotBefore.UserName;
            component.CustomizationColor = snapshotBefore.CustomizationColor;
            // Cleared first so that a ghost id of 0, or a ghost not present in GhostMap on this
            // side, leaves Entity.Null rather than the entity the component held before.
            component.ControlledCharacter = default;
            // The map key is built from both the ghost id and the spawn tick stored in the
            // snapshot. The id test comes first so that an empty reference skips the lookup
            // entirely.
            if (snapshotBefore.ControlledCharacter != 0 && deserializerState.GhostMap.TryGetValue(new SpawnedGhost(){ghostId = snapshotBefore.ControlledCharacter,spawnTick = new NetworkTick(){SerializedData = snapshotBefore.ControlledCharacterSpawnTick}}, out var __ControlledCharacterEnt))
            {
                component.ControlledCharacter = __ControlledCharacterEnt;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref FirstPersonPlayer component, ref FirstPersonPlayer backup)
        {
            // All three fields are copied straight from the backup, including the local entity
            // value, so no ghost lookup is needed when restoring.
            component.UserName = backup.UserName;
            component.CustomizationColor = backup.CustomizationColor;
            component.ControlledCharacter = backup.ControlledCharacter;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // Only the entity reference is predicted from the two older baselines, and the strings
            // are left untouched. The spawn tick is cast to int for PredictInt and back to uint,
            // so its bit pattern passes through unchanged.
            snapshot.ControlledCharacter = predictor.PredictInt(snapshot.ControlledCharacter, baseline1.ControlledCharacter, baseline2.ControlledCharacter);
            snapshot.ControlledCharacterSpawnTick = (uint)predictor.PredictInt((int)snapshot.ControlledCharacterSpawnTick, (int) baseline1.ControlledCharacterSpawnTick, (int)baseline2.ControlledCharacterSpawnTick);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            uint changeMask = 0;
            // Assigns rather than ORs, which replaces the zero set just above. For example, if
            // only CustomizationColor differs, the result is 0 | 2 | 0 = 2.
            changeMask = (snapshot.UserName.Equals(baseline.UserName) ? 0u : 1u);
            changeMask |= (snapshot.CustomizationColor.Equals(baseline.CustomizationColor) ? 0u : 2u);
            changeMask |= (snapshot.ControlledCharacter != baseline.ControlledCharacter || snapshot.ControlledCharacterSpawnTick != baseline.ControlledCharacterSpawnTick) ? (1u << 2) : 0;
            // Stores the three bits at startOffset in the mask buffer. SerializeGenerated reads
            // them back from there, so this must run with the same startOffset before Serialize.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset,
            ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads the mask that CalculateChangeMaskGenerated stored. With a mask of 2, only the
            // CustomizationColor delta is written, and the other groups add nothing to the stream.
            uint networkChangeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((networkChangeMask & (1u << 0)) != 0)
            {
                // The write order here must match DeserializeGenerated exactly: UserName,
                // CustomizationColor, ControlledCharacter, then the spawn tick.
                writer.WritePackedFixedString32Delta(snapshot.UserName, baseline.UserName, compressionModel);
            }
            if ((networkChangeMask & (1u << 1)) != 0)
            {
                writer.WritePackedFixedString32Delta(snapshot.CustomizationColor, baseline.CustomizationColor, compressionModel);
            }
            if ((networkChangeMask & (1u << 2)) != 0)
            {
                // Both parts of the reference are written under the one bit, each as a packed
                // delta against its baseline value. A change to the id alone still resends the
                // tick.
                writer.WritePackedIntDelta(snapshot.ControlledCharacter, baseline.ControlledCharacter, compressionModel);
                writer.WritePackedUIntDelta(snapshot.ControlledCharacterSpawnTick, baseline.ControlledCharacterSpawnTick, compressionModel);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset,
            ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Computes each bit and writes that field in a single pass, then stores the mask at
            // the end. The resulting stream has the same layout as CalculateChangeMask followed by
            // Serialize, so DeserializeGenerated decodes either one.
            uint changeMask = 0;
            changeMask = (snapshot.UserName.Equals(baseline.UserName) ? 0u : 1u);
            if ((changeMask & (1u << 0)) != 0)
            {
                writer.WritePackedFixedString32Delta(snapshot.UserName, baseline.UserName, compressionModel);
            }
            // ORed into the running mask so that bit 0 from the line above is kept for the final
            // store.
            changeMask |= (snapshot.CustomizationColor.Equals(baseline.CustomizationColor) ? 0u : 2u);
            if ((changeMask & (1u << 1)) != 0)
            {
                writer.WritePackedFixedString32Delta(snapshot.CustomizationColor, baseline.CustomizationColor, compressionModel);
            }
            changeMask |= (snapshot.ControlledCharacter != baseline.ControlledCharacter || snapshot.ControlledCharacterSpawnTick != baseline.ControlledCharacterSpawnTick) ? (1u << 2) : 0;
            if ((changeMask & (1u << 2)) != 0)
            {
                writer.WritePackedIntDelta(snapshot.ControlledCharacter, baseline.ControlledCharacter, compressionModel);
                writer.WritePackedUIntDelta(snapshot.ControlledCharacterSpawnTick, baseline.ControlledCharacterSpawnTick, compressionModel);
            }
            // Stored only after all three bits are set, so the buffer receives the complete mask
            // at startOffset.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Groups whose bit is clear are copied from the baseline. The rebuilt snapshot is
            // therefore complete, even though only the changed fields were in the stream.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1u << 0)) != 0)
            {
                // Decoded as a delta against the baseline string, mirroring
                // WritePackedFixedString32Delta on the sending side.
                snapshot.UserName = reader.ReadPackedFixedString32Delta(baseline.UserName, compressionModel);
            }
            else
            {
                snapshot.UserName = baseline.UserName;
            }
            if ((changeMask & (1u << 1)) != 0)
            {
                snapshot.CustomizationColor = reader.ReadPackedFixedString32Delta(baseline.CustomizationColor, compressionModel);
            }
            else
            {
                snapshot.CustomizationColor = baseline.CustomizationColor;
            }
            if ((changeMask & (1u << 2)) != 0)
            {
                // Read in the order written, id first and then spawn tick. Swapping them would
                // misdecode this group and every field read after it.
                snapshot.ControlledCharacter = reader.ReadPackedIntDelta(baseline.ControlledCharacter, compressionModel);
                snapshot.ControlledCharacterSpawnTick = reader.ReadPackedUIntDelta(baseline.ControlledCharacterSpawnTick, compressionModel);
            }
            else
            {
                snapshot.ControlledCharacter = baseline.ControlledCharacter;
                snapshot.ControlledCharacterSpawnTick = baseline.ControlledCharacterSpawnTick;
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr component)
        {
            // TypeCast turns the raw pointer into a ref to the typed struct. The buffers must
            // therefore be laid out as Snapshot and FirstPersonPlayer respectively.
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedComponent = ref GhostComponentSerializer.TypeCast<FirstPersonPlayer>(component);

            CopyToSnapshotGenerated(in serializerState, ref typedSnapshot, ref typedComponent);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias][ReadOnly] IntPtr snapshotBefore, [NoAlias][ReadOnly] IntPtr snapshotAfter)
        {
            ref var typedComponent = ref GhostComponentSerializer.TypeCast<FirstPersonPlayer>(component);
            ref var typedSnapshotBefore = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore);
            ref var typedSnapshotAfter = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter);

            // Both snapshot pointers are cast and passed on, but CopyFromSnapshotGenerated reads
            // only the before snapshot.
            CopyFromSnapshotGenerated(in serializerState, ref typedComponent, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref typedSnapshotBefore, ref typedSnapshotAfter);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedBaseline = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);

            CalculateChangeMaskGenerated(ref typedSnapshot, ref typedBaseline, changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref var typedSnapshotData = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref var typedBaseline1Data = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref var typedBaseline2Data = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);

            PredictDeltaGenerated(ref typedSnapshotData, ref typedBaseline1Data, ref typedBaseline2Data, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline(
            [NoAlias, ReadOnly] IntPtr snapshot,
            [NoAlias, ReadOnly] IntPtr baseline0,
            [NoAlias, ReadOnly] IntPtr baseline1,
            [NoAlias, ReadOnly] IntPtr baseline2,
            ref GhostDeltaPredictor predictor,
            [NoAlias, ReadOnly] IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel
        )
        {
            ref var typedSnapshot   = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            // Taken by value, not by ref, so PredictDeltaGenerated rewrites only this local copy
            // and the caller's baseline0 buffer is left unchanged.
            var typedBaseline0      = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            ref var typedBaseline1  = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            ref var typedBaseline2  = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2);

            // Overwrites the copy's entity-reference fields with the prediction from baseline1 and
            // baseline2, while the strings keep baseline0's values. The snapshot is then written
            // as a delta against that predicted baseline, with the change mask computed in the
            // same pass.
            PredictDeltaGenerated(ref typedBaseline0, ref typedBaseline1, ref typedBaseline2, ref predictor);
            SerializeCombinedGenerated(ref typedSnapshot, ref typedBaseline0, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias][ReadOnly] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline, [NoAlias][ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedBaseline = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            SerializeCombinedGenerated(ref typedSnapshot, ref typedBaseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias][ReadOnly] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline, [NoAlias][ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedBaseline = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            SerializeGenerated(ref typedSnapshot, ref typedBaseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias][ReadOnly] IntPtr baseline)
        {
            ref var typedSnapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot);
            ref var typedBaseline = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline);
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref typedSnapshot, ref typedBaseline);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias][ReadOnly] IntPtr backup)
        {
            ref var typedComponent = ref GhostComponentSerializer.TypeCast<FirstPersonPlayer>(component);
            ref var typedBackup = ref GhostComponentSerializer.TypeCast<FirstPersonPlayer>(backup);
            RestoreFromBackupGenerated(ref typedComponent, ref typedBackup);
        }

        /// <summary>
        /// Returns the cached State once setup has succeeded. Until then, each call rebuilds it
        /// from the constants below and retries the world-flag check.
        /// </summary>
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            // After the flag turns true, later calls skip this block and return the same copy,
            // whatever SystemState they pass.
            if(!s_StateInitialized)
            {
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 10935669962593459132,
                    ComponentType = ComponentType.ReadWrite<FirstPersonPlayer>(),
                    ComponentSize = UnsafeUtility.SizeOf<FirstPersonPlayer>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 7891567195912873660,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0
                };
                // An empty struct still has a nonzero SizeOf, so a zero-sized component type is
                // forced to report size 0 here.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // If the world flags don't qualify, s_State is still returned, but without
                // function pointers, and the flag stays false.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // For flags of (1 << 9) | 1, the server and thin-client tests fail but the client test
            // matches, so setup proceeds. Flags with only bit 0 set match none of the masks and
            // return false.
            var worldFlags = (int)systemState.WorldUnmanaged.Flags;
            if ((worldFlags & ServerWorldFlags) != ServerWorldFlags
                && (worldFlags & ClientWorldFlags) != ClientWorldFlags
                && (worldFlags & ThinClientWorldFlags) != ThinClientWorldFlags)
            {
                return false;
            }
            // Each pointer targets a static AOT_ entry point, so code that only holds the State
            // can call into this serializer without knowing its type.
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
        /// BurstCompile with DisableDirectCall and MonoPInvokeCallback let this static method serve
        /// as a native callback under ahead-of-time compilation. It forwards count entries, spaced
        /// snapshotStride bytes apart from snapshotOffset, to the shared helper together with a
        /// default instance of this serializer.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            ComponentSerializationHelper<FirstPersonPlayer, Snapshot, RalroLio_FirstPersonPlayerGhostComponentSerializer>.
                PostSerializeComponents(      default(RalroLio_FirstPersonPlayerGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count,
                    baselines, ref writer, ref compressionModel, entityStartBit);
        }
        /// <summary>
        /// Same pattern for the main serialize pass. The component data, the baselines pointer and
        /// entityStartBit are handed through as received.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            ComponentSerializationHelper<FirstPersonPlayer, Snapshot, RalroLio_FirstPersonPlayerGhostComponentSerializer>.
                SerializeComponents(default(RalroLio_FirstPersonPlayerGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData,
                    count, baselines, ref writer, compressionModel, entityStartBit);
        }
        /// <summary>
        /// Batched copy from components into snapshot slots. componentStride and snapshotStride
        /// give the byte spacing between consecutive entries in each buffer.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<FirstPersonPlayer, Snapshot, RalroLio_FirstPersonPlayerGhostComponentSerializer>.
                CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride,
                    componentData, componentStride, count, default(RalroLio_FirstPersonPlayerGhostComponentSerializer));
        }

        /// <summary>
        /// The reverse of AOT_CopyToSnapshot, with the same pointer and stride arguments, filling
        /// components from snapshot slots.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
        {
            ComponentSerializationHelper<FirstPersonPlayer, Snapshot, RalroLio_FirstPersonPlayerGhostComponentSerializer>.
                CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride,
                    componentData, componentStride, count, default(RalroLio_FirstPersonPlayerGhostComponentSerializer));
        }
        /// <summary>
        /// Handles a single component, unlike the batched entries above. A new instance is created
        /// because the instance method is the one that casts the two pointers.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            var serializer = new RalroLio_FirstPersonPlayerGhostComponentSerializer();
            serializer.RestoreFromBackup(componentData, backupData);
        }
        /// <summary>
        /// Forwards one prediction. The predictor is passed by ref, so its state is the caller's
        /// throughout.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            var serializer = new RalroLio_FirstPersonPlayerGhostComponentSerializer();
            serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        /// <summary>
        /// The snapshot and baseline pointers arrive first here and are moved to the end when
        /// forwarded, matching the parameter order of the public Deserialize.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            var serializer = new RalroLio_FirstPersonPlayerGhostComponentSerializer();
            serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        /// <summary>
        /// The explicit interface members forward to the public methods of the same name, so calls
        /// through IGhostSerializer and direct calls run identical code.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, IntPtr snapshot, IntPtr component) => CopyToSnapshot(in serializerState, snapshot, component);
        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, IntPtr snapshotBefore, IntPtr snapshotAfter) => CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);

        void IGhostSerializer.SerializeCombined(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel) => SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);
        
        /// <summary>
        /// Forwards all nine arguments unchanged. The prediction still affects only the local copy
        /// of baseline0 made in the public method.
        /// </summary>
        void IGhostSerializer.SerializeWithPredictedBaseline(
            IntPtr snapshot,
            IntPtr baseline0,
            IntPtr baseline1,
            IntPtr baseline2,
            ref GhostDeltaPredictor predictor,
            IntPtr changeMaskData,
            int startOffset,
            ref DataStreamWriter writer,
            in StreamCompressionModel compressionModel) => SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, compressionModel);

        void IGhostSerializer.Serialize(IntPtr snapshot, IntPtr baseline, IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel) =>
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, compressionModel);

        /// <summary>
        /// The changeMask pointer here becomes changeMaskData in DeserializeGenerated, which reads
        /// three bits starting at startOffset.
        /// </summary>
        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, IntPtr snapshot, IntPtr baseline) =>
            Deserialize(ref reader, compressionModel, changeMask, startOffset, snapshot, baseline);
    }
}
