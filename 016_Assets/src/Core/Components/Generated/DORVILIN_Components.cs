/*
 * Replicates two network types for Unity Netcode for Entities: a ghost component serializer for
 * SpawnHold, and an RPC serializer for PlayerChatRpc. The SpawnHold serializer has no ghost
 * fields. Its snapshot is an empty struct, its change mask is zero bits wide and every per-field
 * body is empty, so the only non-trivial work is building the GhostComponentSerializer.State that
 * registers the component. GetState builds that State once into a static cache and wires the seven
 * Burst callbacks only when the calling world is a server, client or thin-client game world. The
 * chat RPC serializer writes three fields in a fixed order and reads them back in the same order,
 * and hands execution to RpcExecutor through one cached function pointer.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Burst;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
using UnityEngine;
using DORVILIN.Components;
namespace RalroLio
{
    [BurstCompile]
    public partial struct RalroLio_SpawnHoldGhostComponentSerializer : IGhostSerializer
    {
        /// <summary>
        /// Empty on purpose: SizeInSnapshot and SnapshotSize are both 0, so every
        /// TypeCast&lt;Snapshot&gt; below points at zero bytes and no member may ever be read
        /// through it.
        /// </summary>
        internal struct Snapshot { }
        /// <summary>
        /// With zero bits, each CopyFromChangeMask call below is passed a width of 0, and
        /// CalculateChangeMaskGenerated has no bits to set.
        /// </summary>
        const int ChangeMaskBits = 0;
        public int ChangeMaskSizeInBits => ChangeMaskBits;
        public int SizeInSnapshot => 0;
        public bool HasGhostFields => false;

        /// <summary>
        /// Static, so the cached State is shared by every world in the process. The flag is set
        /// only after the function pointers are wired successfully.
        /// </summary>
        static bool s_StateInitialized;
        static GhostComponentSerializer.State s_State;
        internal static GhostComponentSerializer.State GetState(ref SystemState state)
        {
            if (!s_StateInitialized)
            {
                // GhostFieldsHash is 0 because there are no fields to hash. SerializesEnabledBit =
                // 1 declares that the component's enabled bit takes part in serialization, even
                // though no field data does.
                s_State = new GhostComponentSerializer.State{GhostFieldsHash = 0ul,
                                                              ComponentType = ComponentType.ReadWrite<SpawnHold>(),
                                                              ComponentSize = UnsafeUtility.SizeOf<SpawnHold>(),
                                                              SnapshotSize = 0,
                                                              ChangeMaskBits = ChangeMaskBits,
                                                              PrefabType = GhostPrefabType.All,
                                                              SendMask = GhostSendType.AllClients,
                                                              SendToOwner = SendToOwnerType.All,
                                                              VariantHash = 2495476029152752028ul,
                                                              SerializationStrategyIndex = -1,
                                                              SerializesEnabledBit = 1
                                                              };
                // UnsafeUtility.SizeOf reports 1 for a C# struct with no fields, but ECS stores
                // zero-sized components as tags with no chunk data. Forcing 0 keeps the registered
                // size in line with that storage.
                if (s_State.ComponentType.IsZeroSized)
                {
                    s_State.ComponentSize = 0;
                }
                // On failure the flag stays false and the partly filled State is returned without
                // callbacks. A later call from a qualifying world therefore rebuilds it instead of
                // reusing the incomplete cache.
                if (!SetupFunctionPointers(ref s_State, ref state))
                    return s_State;
                s_StateInitialized = true;
            }
            return s_State;
        }
        private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
        {
            // Each test requires the Game flag together with one role flag. Example: a world
            // flagged Game|GameClient passes the second test, while a world with Game alone, or
            // with GameServer but not Game, fails all three, and the method returns false.
            if ((systemState.WorldUnmanaged.Flags & (WorldFlags.Game|WorldFlags.GameServer)) == (WorldFlags.Game|WorldFlags.GameServer) ||
                (systemState.WorldUnmanaged.Flags & (WorldFlags.Game|WorldFlags.GameClient)) == (WorldFlags.Game|WorldFlags.GameClient) ||
                (systemState.WorldUnmanaged.Flags & (WorldFlags.Game|WorldFlags.GameThinClient)) == (WorldFlags.Game|WorldFlags.GameThinClient))
            {
                // All seven callbacks are set together, so a State with the initialized flag set
                // always has a complete set of function pointers.
                state.PostSerialize = new PortableFunctionPointer<GhostComponentSerializer.PostSerializeDelegate>(AOT_PostSerialize);
                state.Serialize = new PortableFunctionPointer<GhostComponentSerializer.SerializeDelegate>(AOT_Serialize);
                state.CopyFromSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyFromSnapshot);
                state.CopyToSnapshot = new PortableFunctionPointer<GhostComponentSerializer.CopyToFromSnapshotDelegate>(AOT_CopyToSnapshot);
                state.RestoreFromBackup = new PortableFunctionPointer<GhostComponentSerializer.RestoreFromBackupDelegate>(AOT_RestoreFromBackup);
                state.PredictDelta = new PortableFunctionPointer<GhostComponentSerializer.PredictDeltaDelegate>(AOT_PredictDelta);
                state.Deserialize = new PortableFunctionPointer<GhostComponentSerializer.DeserializeDelegate>(AOT_Deserialize);
                return true;
            }
            return false;
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
        private static void AOT_PostSerialize(System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // There is no field data to finish, so post-serialization only lets the framework
            // reset the per-entity start-bit bookkeeping for the count entities.
            GhostComponentSerializer.ResetEntityStartBits(count, ref writer, entityStartBit);
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
        private static void AOT_Serialize([NoAlias]System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, System.IntPtr componentData, int count, System.IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, System.IntPtr entityStartBit)
        {
            // Nothing is written to the stream for any entity. As in PostSerialize, only the
            // start-bit bookkeeping for count entities is reset.
            GhostComponentSerializer.ResetEntityStartBits(count, ref writer, entityStartBit);
        }
        /// <summary>
        /// This and CopyFromSnapshot are empty: with a snapshot size of 0, there are no bytes to
        /// move between component and snapshot in either direction.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyToSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
        }
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
        private static void AOT_CopyFromSnapshot(System.IntPtr stateData, System.IntPtr snapshotData, int snapshotOffset, int snapshotStride, System.IntPtr componentData, int componentStride, int count)
        {
        }
        /// <summary>
        /// Empty because SpawnHold has no replicated fields to roll back from a prediction backup.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
        private static void AOT_RestoreFromBackup(System.IntPtr componentData, System.IntPtr backupData)
        {
        }
        /// <summary>
        /// Empty: no fields means no delta prediction across the two baselines.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
        private static void AOT_PredictDelta(System.IntPtr snapshotData, System.IntPtr baseline1Data, System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
        }
        /// <summary>
        /// Reads nothing, so the reader position is left exactly where the previous component's
        /// data ended, and the next component decodes correctly.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
        private static void AOT_Deserialize(System.IntPtr snapshotData, System.IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, System.IntPtr changeMaskData, int startOffset)
        {
        }
        /// <summary>
        /// The instance methods below reinterpret raw pointers as Snapshot or SpawnHold at offset 0
        /// and forward them to the static Generated bodies. This keeps the cast in one place per
        /// entry point.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyToSnapshot(in GhostSerializerState serializerState,[NoAlias] System.IntPtr snapshot,[NoAlias][ReadOnly] System.IntPtr component)
        {
            CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<SpawnHold>(component, 0));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CopyFromSnapshot(in GhostDeserializerState serializerState,[NoAlias] System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw,[NoAlias][ReadOnly] System.IntPtr snapshotBefore,[NoAlias][ReadOnly] System.IntPtr snapshotAfter)
        {
            CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<SpawnHold>(component, 0), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter, 0));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void CalculateChangeMask([NoAlias][ReadOnly] System.IntPtr snapshot,[NoAlias][ReadOnly] System.IntPtr baseline,[NoAlias] System.IntPtr changeMaskData, int startOffset)
        {
            CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PredictDelta([NoAlias] System.IntPtr snapshotData, [NoAlias] System.IntPtr baseline1Data, [NoAlias] System.IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
        {
            // These are ref locals, so PredictDeltaGenerated would write into the caller's
            // snapshot buffer, not a copy.
            ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData, 0);
            ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data, 0);
            ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data, 0);
            PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeWithPredictedBaseline([ReadOnly][NoAlias] System.IntPtr snapshot,[ReadOnly][NoAlias] System.IntPtr baseline0,[ReadOnly][NoAlias] System.IntPtr baseline1,[ReadOnly][NoAlias] System.IntPtr baseline2, ref GhostDeltaPredictor predictor,[NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            // A by-value copy, not a ref: prediction results land in this local, so the caller's
            // baseline0 buffer is never modified. SerializeCombinedGenerated then uses the
            // predicted copy as its baseline.
            var snapshot0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0, 0);
            PredictDeltaGenerated(ref snapshot0, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2, 0), ref predictor);
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref snapshot0, changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SerializeCombined([ReadOnly][NoAlias] System.IntPtr snapshot,[ReadOnly][NoAlias] System.IntPtr baseline,[NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Serialize([ReadOnly][NoAlias] System.IntPtr snapshot,[ReadOnly][NoAlias] System.IntPtr baseline,[NoAlias][ReadOnly] System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0), changeMaskData, startOffset, ref writer, in compressionModel);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, [NoAlias] System.IntPtr snapshot, [NoAlias][ReadOnly] System.IntPtr baseline)
        {
            DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot, 0), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline, 0));
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RestoreFromBackup([NoAlias] System.IntPtr component, [NoAlias][ReadOnly] System.IntPtr backup)
        {
            RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<SpawnHold>(component, 0), ref GhostComponentSerializer.TypeCast<SpawnHold>(backup, 0));
        }
        /// <summary>
        /// The Generated bodies are the per-field code. Each is empty, or only touches the change
        /// mask, because the Snapshot and SpawnHold serialization have no fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref SpawnHold component)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref SpawnHold component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        { 
            // Passes the zero-bit width, so no change-mask bits are consumed and nothing else is
            // written for this component.
            GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
        {
            // Mirrors SerializeGenerated. Both sides handle the same 0 bits, which keeps the
            // writer and reader in step.
            GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RestoreFromBackupGenerated(ref SpawnHold component, ref SpawnHold backup)
        {
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
        {
        }

        /// <summary>
        /// Explicit interface implementations forward to the public inlined methods, so callers
        /// through IGhostSerializer and direct callers share one body.
        /// </summary>
        void IGhostSerializer.CopyToSnapshot(in GhostSerializerState serializerState, System.IntPtr snapshot, System.IntPtr component)
        {
            CopyToSnapshot(in serializerState, snapshot, component);
        }


        void IGhostSerializer.CopyFromSnapshot(in GhostDeserializerState serializerState, System.IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, System.IntPtr snapshotBefore, System.IntPtr snapshotAfter)
        {
            CopyFromSnapshot(in serializerState, component, snapshotInterpolationFactor, snapshotInterpolationFactorRaw, snapshotBefore, snapshotAfter);
        }


        void IGhostSerializer.SerializeCombined(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeCombined(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }


        void IGhostSerializer.SerializeWithPredictedBaseline(System.IntPtr snapshot, System.IntPtr baseline0, System.IntPtr baseline1, System.IntPtr baseline2, ref GhostDeltaPredictor predictor, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            SerializeWithPredictedBaseline(snapshot, baseline0, baseline1, baseline2, ref predictor, changeMaskData, startOffset, ref writer, in compressionModel);
        }


        void IGhostSerializer.Serialize(System.IntPtr snapshot, System.IntPtr baseline, System.IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
        {
            Serialize(snapshot, baseline, changeMaskData, startOffset, ref writer, in compressionModel);
        }


        void IGhostSerializer.Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, System.IntPtr changeMask, int startOffset, System.IntPtr snapshot, System.IntPtr baseline)
        {
            Deserialize(ref reader, in compressionModel, changeMask, startOffset, snapshot, baseline);
        }
    }
}
namespace RalroLio {
    /// <summary>
    /// Unmanaged struct serializer for PlayerChatRpc. The IComponentData and IQueryTypeParameter
    /// interfaces let the type itself be used as a component and in queries.
    /// </summary>
    [BurstCompile]
    internal struct RalroLio_PlayerChatRpcSerializer : IComponentData, IQueryTypeParameter, IRpcCommandSerializer<global::DORVILIN.Components.PlayerChatRpc>
    {
        public void Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in global::DORVILIN.Components.PlayerChatRpc data)
        {
            // The wire layout is an int, then a FixedString64, then a FixedString512. Deserialize
            // must read the same types in the same order. Changing either side alone shifts every
            // later field and garbles the message.
            writer.WriteInt(data.SenderNetworkId);
            writer.WriteFixedString64(data.Nickname);
            writer.WriteFixedString512(data.Message);
        }


        /// <summary>
        /// Reads fields in exactly the order Serialize wrote them, overwriting the matching members
        /// of the caller's data in place.
        /// </summary>
        public void Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref global::DORVILIN.Components.PlayerChatRpc data)
        {
            data.SenderNetworkId = reader.ReadInt();
            data.Nickname = reader.ReadFixedString64();
            data.Message = reader.ReadFixedString512();
        }


        /// <summary>
        /// The Burst-compiled entry point RpcExecutor calls for each received PlayerChatRpc. The
        /// generic arguments bind the executor to this serializer type and the PlayerChatRpc
        /// payload type.
        /// </summary>
        [BurstCompile(DisableDirectCall = true)]
        [AOT.MonoPInvokeCallback(typeof(RpcExecutor.ExecuteDelegate))]
        private static void InvokeExecute(ref RpcExecutor.Parameters parameters)
        {
            RpcExecutor.ExecuteCreateRequestComponent<RalroLio_PlayerChatRpcSerializer, global::DORVILIN.Components.PlayerChatRpc>(ref parameters);
        }
        /// <summary>
        /// Built once, when the type's statics are initialized, so CompileExecute returns the same
        /// function pointer on every call instead of creating a new one.
        /// </summary>
        static readonly PortableFunctionPointer<RpcExecutor.ExecuteDelegate> InvokeExecuteFunctionPointer = new PortableFunctionPointer<RpcExecutor.ExecuteDelegate>(InvokeExecute);
        public PortableFunctionPointer<RpcExecutor.ExecuteDelegate> CompileExecute()
        {
            return InvokeExecuteFunctionPointer;
        }

        /// <summary>
        /// The explicit IRpcCommandSerializer implementations forward to the public methods, so
        /// both call paths use the same field order.
        /// </summary>
        void IRpcCommandSerializer<global::DORVILIN.Components.PlayerChatRpc>.Serialize(ref DataStreamWriter writer, in RpcSerializerState state, in global::DORVILIN.Components.PlayerChatRpc data)
        {
            Serialize(ref writer, in state, in data);
        }


        void IRpcCommandSerializer<global::DORVILIN.Components.PlayerChatRpc>.Deserialize(ref DataStreamReader reader, in RpcDeserializerState state, ref global::DORVILIN.Components.PlayerChatRpc data)
        {
            Deserialize(ref reader, in state, ref data);
        }
    }
}
