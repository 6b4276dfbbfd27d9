/*
 * Replicates two fields of ThirdPersonCharacterControl, OnGround and JumpStart, over Unity Netcode
 * for Entities by mirroring them in a small Snapshot of two uints. When sending, the component is
 * copied into a snapshot and compared with a baseline to build a 2-bit change mask, and only the
 * fields that changed are written as packed deltas. When receiving, the mask says which fields to
 * read and which to take from the baseline, and CopyFromSnapshot writes the result back into the
 * component. GetState fills a static State once and points its function pointers at the Burst AOT_
 * entry points. Those entry points reach the private per-field methods through the public IntPtr
 * wrappers or ComponentSerializationHelper.
 */
using System;
using System.Runtime.CompilerServices;
using AOT;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using Unity.Burst;
using Unity.CharacterController;
using UnityEngine;

namespace JalnoRen
{
    /// <summary>
    /// Holds no instance state, so each AOT_ entry point below just builds a default instance and
    /// calls through it.
    /// </summary>
    [BurstCompile]
    public struct JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// The wire-side copy of the component, with both fields widened to uint so the packed uint
        /// delta writer and the int predictor can handle them the same way.
        /// </summary>
        internal struct Snapshot
        {
            public uint OnGround;
            public uint JumpStart;
        }

        /// <summary>
        /// One bit per field: 1u is OnGround and 2u is JumpStart. This width, the bit values and
        /// the field order have to stay in step across CalculateChangeMask, Serialize,
        /// SerializeCombined and Deserialize. The value is also reported through
        /// ChangeMaskSizeInBits and the State.
        /// </summary>
        private const int ChangeMaskBits = 2;

        #region Generated source
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref ThirdPersonCharacterControl component)
        {
            snapshot.OnGround = component.OnGround;
            snapshot.JumpStart = component.JumpStart.SerializedData;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref ThirdPersonCharacterControl component,
            float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
            // Reads only snapshotBefore; snapshotAfter and both interpolation factors are ignored,
            // so the values step from one snapshot to the next instead of blending. The cast back
            // to byte keeps the low 8 bits, so OnGround 1 round-trips as 1.
            component.OnGround = (byte)snapshotBefore.OnGround;
            component.JumpStart = new NetworkTick{SerializedData = snapshotBefore.JumpStart};
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref ThirdPersonCharacterControl component, ref ThirdPersonCharacterControl backup)
        {
            // Copies both replicated fields straight from the backup, putting them back exactly as
            // they were.
            component.OnGround = backup.OnGround;
            component.JumpStart = backup.JumpStart;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
            // PredictInt estimates each field from two older baselines and overwrites the snapshot
            // field in place. The uint-to-int casts let the uint fields use the int-based
            // predictor.
            snapshot.OnGround = (uint)predictor.PredictInt((int)snapshot.OnGround, (int)baseline1.OnGround, (int)baseline2.OnGround);
            snapshot.JumpStart = (uint)predictor.PredictInt((int)snapshot.JumpStart, (int)baseline1.JumpStart, (int)baseline2.JumpStart);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            // The plain assignment on the next line overwrites this starting value, and the |=
            // after it adds the second field. For example, OnGround going from 0 to 1 with
            // JumpStart unchanged gives mask 1, so only OnGround is written later.
            uint changeMask = 0;
            changeMask = (snapshot.OnGround != baseline.OnGround) ? (1u) : (0u);
            changeMask |= (snapshot.JumpStart != baseline.JumpStart) ? (2u) : (0u);
            // Writes exactly ChangeMaskBits bits at startOffset into the shared mask buffer, so
            // this component's bits sit beside other components' bits in the same buffer.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline,
            [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Reads back the mask that CalculateChangeMask stored, so that call must already have
            // run with the same buffer and startOffset. Otherwise the fields written here won't
            // match the mask the reader uses.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            if ((changeMask & (1u)) != 0)
                writer.WritePackedUIntDelta(snapshot.OnGround, baseline.OnGround, compressionModel);
            if ((changeMask & (2u)) != 0)
                writer.WritePackedUIntDelta(snapshot.JumpStart, baseline.JumpStart, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline,
            [NoAlias] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Builds the mask and writes the fields in one pass, without a separate
            // CalculateChangeMask call. OnGround is written before JumpStart, which is the order
            // DeserializeGenerated reads them.
            uint changeMask = 0;
            changeMask = (snapshot.OnGround != baseline.OnGround) ? (1u) : (0u);
            if ((changeMask & (1u)) != 0)
                writer.WritePackedUIntDelta(snapshot.OnGround, baseline.OnGround, compressionModel);
            changeMask |= (snapshot.JumpStart != baseline.JumpStart) ? (2u) : (0u);
            if ((changeMask & (2u)) != 0)
                writer.WritePackedUIntDelta(snapshot.JumpStart, baseline.JumpStart, compressionModel);
            // Stores the mask after the fields have been written. The fields are already in the
            // stream, and the mask tells the reader which of them are present.
            GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel,
            IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // The mask must already be in changeMaskData at this offset before any field is read,
            // because the fields come in the order they were written.
            uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
            // A field whose bit is clear takes the baseline value. With mask 2, OnGround becomes
            // baseline.OnGround and only JumpStart is read from the stream as a delta against the
            // baseline.
            if ((changeMask & (1u)) != 0)
                snapshot.OnGround = reader.ReadPackedUIntDelta(baseline.OnGround, compressionModel);
            else
                snapshot.OnGround = baseline.OnGround;
            if ((changeMask & (2u)) != 0)
                snapshot.JumpStart = reader.ReadPackedUIntDelta(baseline.JumpStart, compressionModel);
            else
                snapshot.JumpStart = baseline.JumpStart;
        }
        #endregion

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr component)
        {
            // TypeCast reinterprets a raw pointer as a ref to the given struct. The caller must
            // pass memory laid out as a Snapshot and as a ThirdPersonCharacterControl
            // respectively.
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<ThirdPersonCharacterControl>(component));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component,
            float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias, ReadOnly] IntPtr snapshotBefore, [NoAlias, ReadOnly] IntPtr snapshotAfter)
        {
            // snapshotAfter and the interpolation factors are passed on, but
            // CopyFromSnapshotGenerated uses only snapshotBefore.
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<ThirdPersonCharacterControl>(component),
                snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
            ref Snapshot baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
            ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline(
            [NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline0, [NoAlias, ReadOnly] IntPtr baseline1, [NoAlias, ReadOnly] IntPtr baseline2, ref GhostDeltaPredictor predictor,
            [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Assigning the ref result to a non-ref local copies it, so the prediction changes a
            // local copy while the caller's baseline0 memory stays untouched.
            Snapshot predictedBaseline0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
            ref Snapshot baseline1Cast = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1);
            ref Snapshot baseline2Cast = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2);
            PredictDeltaGenerated(ref predictedBaseline0, ref baseline1Cast, ref baseline2Cast, ref predictor);
            // Deltas and the change mask are computed against the predicted baseline rather than
            // the stored one. For the values to come out right, the reading side must decode
            // against the same predicted baseline.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref predictedBaseline0, changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline, [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // Unlike Serialize below, this path works out the change mask itself instead of
            // reading one that CalculateChangeMask stored beforehand.
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([NoAlias, ReadOnly] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline,
            [NoAlias, ReadOnly] IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot),
                ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel,
            IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias, ReadOnly] IntPtr baseline)
        {
            // The parameter named changeMask is the pointer to the mask buffer, not a mask value.
            DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias, ReadOnly] IntPtr backup)
        {
            // Both pointers are cast to the component type; the snapshot layout plays no part in a
            // restore.
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<ThirdPersonCharacterControl>(component), ref GhostComponentSerializer.TypeCast<ThirdPersonCharacterControl>(backup));
        }

        /// <summary>
        /// Two uints, so each snapshot entry takes 8 bytes.
        /// </summary>
        public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public bool HasGhostFields => true;

        #region Component meta data
        /// <summary>
        /// These are static, so every world in the process shares this cached State.
        /// </summary>
        private static GhostComponentSerializer.State s_State;
        /// <summary>
        /// Set only when SetupFunctionPointers succeeds. If a call from a world without netcode
        /// flags fails, the next call rebuilds the State and tries again.
        /// </summary>
        private static bool s_StateInitialized;

        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // Describes the component to the netcode: its type and size, snapshot size, mask
                // width, and sending to all clients, the owner included, for all prefab types. The
                // hashes are fixed constants and are not computed here.
                s_State = new GhostComponentSerializer.State
                {
                    GhostFieldsHash = 15588338887867261215UL,
                    ComponentType = ComponentType.ReadWrite<ThirdPersonCharacterControl>(),
                    ComponentSize = UnsafeUtility.SizeOf<ThirdPersonCharacterControl>(),
                    SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
                    ChangeMaskBits = ChangeMaskBits,
                    PrefabType = GhostPrefabType.All,
                    SendMask = GhostSendType.AllClients,
                    SendToOwner = SendToOwnerType.All,
                    VariantHash = 14453315120377234300UL,
                    SerializationStrategyIndex = -1,
                    SerializesEnabledBit = 0,
                };
                // A zero-sized component type reports ComponentSize 0 instead of SizeOf, which
                // gives at least one byte even for an empty struct.
                if (s_State.ComponentType.IsZeroSized)
                    s_State.ComponentSize = 0;
                // The return value becomes the initialized flag, so the cache is kept only after
                // the function pointers have been assigned.
                s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
            }
            return s_State;
        }

        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test requires every bit of the flag to be set. A world with none of the server,
            // client or thin-client flags gets no function pointers and false is returned.
            if (((systemState.WorldUnmanaged.Flags & WorldFlags.GameServer) != WorldFlags.GameServer)
                && ((systemState.WorldUnmanaged.Flags & WorldFlags.GameClient) != WorldFlags.GameClient)
                && ((systemState.WorldUnmanaged.Flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient))
                return false;

            // Each pointer wraps one of the AOT_ statics below, which are the only route by which
            // the netcode reaches this serializer.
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
        /// DisableDirectCall is set because these methods are meant to be called through the
        /// function pointers. MonoPInvokeCallback lets ahead-of-time builds expose them as
        /// callbacks matching each delegate type.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // A fresh default instance is enough because the struct carries no data; the helper
            // does the per-entity looping.
            ComponentSerializationHelper<ThirdPersonCharacterControl, Snapshot, JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer>.PostSerializeComponents(
                new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
        {
            // The serializer instance goes first here but last in the copy helpers below, so
            // argument order differs between helper methods.
            ComponentSerializationHelper<ThirdPersonCharacterControl, Snapshot, JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer>.SerializeComponents(
                new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData,
            int componentStride, int count)
        {
            // Copies count components, each componentStride bytes apart, into snapshots each
            // snapshotStride bytes apart starting at snapshotOffset.
            ComponentSerializationHelper<ThirdPersonCharacterControl, Snapshot, JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer>.CopyComponentsToSnapshot(
                stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData,
            int componentStride, int count)
        {
            // Reverses the copy above: from snapshots back into count components at the same
            // strides.
            ComponentSerializationHelper<ThirdPersonCharacterControl, Snapshot, JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer>.CopyComponentsFromSnapshot(
                stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer());
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
        {
            // Forwards the two pointers unchanged; componentData is restored from backupData.
            new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer().RestoreFromBackup(componentData, backupData);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // The prediction overwrites snapshotData in place through the public wrapper.
            new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer().PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
        }
        [BurstCompile(DisableDirectCall = true)]
        [MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
        {
            // The delegate takes snapshotData and baselineData first, but Deserialize takes them
            // last. Keep this reordering so the decoded data goes to the snapshot and the baseline
            // is only read.
            new JalnoRen_ThirdPersonCharacterControlGhostComponentSerializer().Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
        }
        #endregion
    }
}
