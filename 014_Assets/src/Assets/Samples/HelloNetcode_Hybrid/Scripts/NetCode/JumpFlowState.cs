/*
 * Replicates the JumpAnimationData component's single float Phase for Netcode ghosts. It stores
 * Phase as one int in the Snapshot, scaled by 1000. GetState builds a cached
 * GhostComponentSerializer.State once, and SetupFunctionPointers fills it with Burst-compiled AOT_
 * entry points that the netcode runtime calls through that State. On the sending side,
 * CopyToSnapshot quantizes the component, CalculateChangeMask or SerializeCombined sets a one-bit
 * change mask against a baseline, and a packed delta is written only when that bit is set. On the
 * receiving side, Deserialize reads the same bit to choose between reading a delta and copying the
 * baseline, and CopyFromSnapshot scales the integer back to a float.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Entities;
using Unity.Mathematics;
using Unity.NetCode;
using Unity.NetCode.LowLevel.Unsafe;
namespace Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid {
	
	[Unity.Burst.BurstCompileAttribute()]
	public struct Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer : Unity.NetCode.IGhostSerializer {
		/// <summary>
		/// Snapshot layout is a single int holding Phase in thousandths, so SizeInSnapshot and the
		/// State's SnapshotSize both equal the size of one int.
		/// </summary>
		internal struct Snapshot {
			public int Phase;
		}
		
		public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();
		/// <summary>
		/// One change-mask bit covers the only replicated field. ChangeMaskSizeInBits reports it,
		/// and every CopyToChangeMask and CopyFromChangeMask call below uses a width of 1 to match.
		/// </summary>
		private const int ChangeMaskBits = 1;
		/// <summary>
		/// The flag and the cached State are static and shared by every caller, so the State is
		/// built at most once after a successful setup.
		/// </summary>
		private static bool s_StateInitialized = false;
		private static GhostComponentSerializer.State s_State;
		/// <summary>
		/// Returns the cached State and builds it on the first call. The component and snapshot
		/// sizes come from UnsafeUtility.SizeOf, so layout changes to JumpAnimationData or Snapshot
		/// carry into the State without edits here.
		/// </summary>
		internal static GhostComponentSerializer.State GetState(ref Unity.Entities.SystemState state)
		{
			if(!s_StateInitialized)
			{
				// SendMask combines all three client categories and SendToOwner is All, so this
				// component is not filtered by client kind or ownership at this level.
				s_State = new GhostComponentSerializer.State
				{
					GhostFieldsHash = 3551452635829439570,
					ComponentType = ComponentType.ReadWrite<Samples.HelloNetcode.Hybrid.JumpAnimationData>(),
					ComponentSize = UnsafeUtility.SizeOf<Samples.HelloNetcode.Hybrid.JumpAnimationData>(),
					SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
					ChangeMaskBits = ChangeMaskBits,
					PrefabType = GhostPrefabType.All,
					SendMask = GhostSendType.AllClients | GhostSendType.OnlyInterpolatedClients | GhostSendType.OnlyPredictedClients,
					SendToOwner = SendToOwnerType.All,
					VariantHash = 1874125322475142026,
					SerializationStrategyIndex = -1,
					SerializesEnabledBit = 0,
				};
				// A zero-sized component type reports a ComponentSize of 0 rather than whatever
				// SizeOf returned.
				if(s_State.ComponentType.IsZeroSized)
					s_State.ComponentSize = 0;
				// Only a true result from SetupFunctionPointers marks the cache as initialized.
				// When setup fails, the State is returned without function pointers and is rebuilt
				// on the next call.
				s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
			}
			return s_State;
		}
		private static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref Unity.Entities.SystemState systemState)
		{
			// Each test requires every bit of its mask to be present in the world flags, not just
			// one of them. If none of the three tests matches, no function pointers are set and
			// false is returned.
			var worldFlags = (int)systemState.WorldUnmanaged.Flags;
			var hasClientWorld = (worldFlags & 257) == 257;
			var hasServerWorld = (worldFlags & 513) == 513;
			var hasThinClientWorld = (worldFlags & 1025) == 1025;
			if (!hasClientWorld && !hasServerWorld && !hasThinClientWorld)
				return false;
			// Each AOT_ method is wrapped in a PortableFunctionPointer so the runtime can invoke
			// it from Burst code through the State.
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
		/// The AOT_ entry points use a default serializer instance because the struct has no
		/// instance fields. All data they work on lives in the snapshot, baseline, backup and
		/// component buffers passed in by pointer.
		/// </summary>
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
		private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
		{
			ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.JumpAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer>.PostSerializeComponents(default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
		}
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
		private static void AOT_Serialize([NoAlias] IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, IntPtr entityStartBit)
		{
			ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.JumpAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer>.SerializeComponents(default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
		}
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
		private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
		{
			ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.JumpAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer));
		}
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
		private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData, int componentStride, int count)
		{
			ComponentSerializationHelper<Samples.HelloNetcode.Hybrid.JumpAnimationData, Snapshot, Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, default(Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer));
		}
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
		private static void AOT_RestoreFromBackup(IntPtr componentData, IntPtr backupData)
		{
			Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer serializer = default;
			serializer.RestoreFromBackup(componentData, backupData);
		}
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
		private static void AOT_PredictDelta(IntPtr snapshotData, IntPtr baseline1Data, IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
		{
			Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer serializer = default;
			serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
		}
		[Unity.Burst.BurstCompileAttribute(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
		private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
		{
			Assembly_CSharp_Generated_Samples_HelloNetcode_Hybrid_JumpAnimationDataGhostComponentSerializer serializer = default;
			serializer.Deserialize(ref reader, compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
		}
		
		/// <summary>
		/// The value equals ChangeMaskBits, so the width stored in the State and the width reported
		/// here stay in step.
		/// </summary>
		public int ChangeMaskSizeInBits => ChangeMaskBits;
		/// <summary>
		/// Returns true because Phase is a replicated field, which gives the snapshot and change
		/// mask a non-empty layout.
		/// </summary>
		public bool HasGhostFields => true;
		
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref Samples.HelloNetcode.Hybrid.JumpAnimationData component)
		{
			// Quantizes Phase to thousandths with rounding. For example, 0.4567 becomes 456.7 and
			// rounds to 457, so differences smaller than about 0.0005 are lost before any
			// comparison or send.
			snapshot.Phase = (int)math.round(component.Phase * 1000f);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr component)
		{
			CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.JumpAnimationData>(component));
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState, ref Samples.HelloNetcode.Hybrid.JumpAnimationData component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
		{
			// Reads only snapshotBefore and ignores both interpolation factors, so the value comes
			// from the earlier snapshot without blending. The stored 457 returns as 0.457, not the
			// original 0.4567.
			component.Phase = snapshotBefore.Phase * (1.0f/1000.0f);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias] IntPtr component, float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw, [NoAlias] [ReadOnly] IntPtr snapshotBefore, [NoAlias] [ReadOnly] IntPtr snapshotAfter)
		{
			CopyFromSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.JumpAnimationData>(component), snapshotInterpolationFactor, snapshotInterpolationFactorRaw, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void RestoreFromBackupGenerated(ref Samples.HelloNetcode.Hybrid.JumpAnimationData component, ref Samples.HelloNetcode.Hybrid.JumpAnimationData backup)
		{
			// Copies the full-precision float straight from the backup component, so this path
			// involves no thousandths quantization.
			component.Phase = backup.Phase;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RestoreFromBackup([NoAlias] IntPtr component, [NoAlias] [ReadOnly] IntPtr backup)
		{
			RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.JumpAnimationData>(component), ref GhostComponentSerializer.TypeCast<Samples.HelloNetcode.Hybrid.JumpAnimationData>(backup));
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref GhostDeltaPredictor predictor)
		{
			// Overwrites snapshot.Phase with the predictor's estimate from the two older
			// baselines. In SerializeWithPredictedBaseline the target is a local copy of
			// baseline0, not a live buffer.
			snapshot.Phase = predictor.PredictInt(snapshot.Phase, baseline1.Phase, baseline2.Phase);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
		{
			uint changeMask = (uint) 0;
			// The bit is set only when the quantized values differ. A change from 0.4567 to 0.4571
			// rounds to 457 both times, leaves the bit clear, and sends nothing.
			changeMask = (uint)(snapshot.Phase == baseline.Phase ? 0 : 1);
			GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CalculateChangeMask([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias] [ReadOnly] IntPtr baseline, [NoAlias] IntPtr changeMaskData, int startOffset)
		{
			CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void SerializeGenerated([NoAlias]ref Snapshot snapshot, [NoAlias]ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, [NoAlias] ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Reads back the bit that CalculateChangeMask stored at the same startOffset. The mask
			// must be computed for this snapshot and baseline before Serialize runs, or the write
			// decision uses stale bits.
			if((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1) & 1) != 0)
				writer.WritePackedIntDelta(snapshot.Phase, baseline.Phase, compressionModel);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void PredictDelta([NoAlias] IntPtr snapshotData, [NoAlias] IntPtr baseline1Data, [NoAlias] IntPtr baseline2Data, ref GhostDeltaPredictor predictor)
		{
			// The three pointers are reinterpreted in place, so the prediction writes directly
			// into the buffer behind snapshotData.
			ref Snapshot snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
			ref Snapshot baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
			ref Snapshot baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
			PredictDeltaGenerated(ref snapshot,ref baseline1,ref baseline2,ref predictor);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void SerializeCombinedGenerated([NoAlias] ref Snapshot snapshot, [NoAlias] ref Snapshot baseline, [NoAlias] IntPtr changeMaskData, int startOffset, [NoAlias] ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Computes the bit, writes the delta and stores the mask in one pass, so this path
			// does not need a prior CalculateChangeMask call.
			uint changeMask = (uint) 0;
			changeMask = (uint)(snapshot.Phase == baseline.Phase ? 0 : 1);
			if((changeMask & (1 << 0)) != 0)
				writer.WritePackedIntDelta(snapshot.Phase, baseline.Phase, compressionModel);
			// The mask is stored after the write so changeMaskData holds the same bit that decided
			// whether Phase was written.
			GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, 1);
			}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SerializeWithPredictedBaseline([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias]  [ReadOnly]  IntPtr baseline0, [NoAlias]  [ReadOnly]  IntPtr baseline1, [NoAlias]  [ReadOnly]  IntPtr baseline2, ref GhostDeltaPredictor predictor, [NoAlias]  [ReadOnly]  IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Copies baseline0 by value, so the prediction changes only the local copy and leaves
			// the caller's baseline buffer unchanged. The snapshot is then compared and
			// delta-encoded against the predicted value. For example, if baseline0 holds 450, the
			// predictor yields 460 and the snapshot holds 457, the bit is set and 457 is written
			// relative to 460.
			var singleBaseline0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
			PredictDeltaGenerated(ref singleBaseline0, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
			SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref singleBaseline0, changeMaskData, startOffset, ref writer, compressionModel);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SerializeCombined([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias]  [ReadOnly]  IntPtr baseline, [NoAlias]  [ReadOnly]  IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Takes the single baseline as given, with no prediction step, and shares its encoding
			// with SerializeWithPredictedBaseline.
			SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Serialize([NoAlias] [ReadOnly] IntPtr snapshot, [NoAlias]  [ReadOnly]  IntPtr baseline, [NoAlias]  [ReadOnly]  IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
		}
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, [NoAlias]IntPtr changeMaskData, int startOffset, [NoAlias] ref Snapshot snapshot, [NoAlias] ref Snapshot baseline)
		{
			// Mirrors SerializeGenerated bit for bit: a delta is read only when the bit is set,
			// and otherwise the baseline value is copied. This keeps the reader aligned with
			// exactly what the writer emitted. If the two sides disagree on the bit, every later
			// read in the stream is misaligned.
			if((GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, 1) & 1) != 0)
				snapshot.Phase = reader.ReadPackedIntDelta(baseline.Phase, compressionModel);
			else
				snapshot.Phase = baseline.Phase;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias] IntPtr snapshot, [NoAlias] [ReadOnly]  IntPtr baseline)
		{
			// The snapshot buffer is written in place, while the baseline is only read as the
			// delta base or the fallback value.
			DeserializeGenerated(ref reader, compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
		}
	}
}
