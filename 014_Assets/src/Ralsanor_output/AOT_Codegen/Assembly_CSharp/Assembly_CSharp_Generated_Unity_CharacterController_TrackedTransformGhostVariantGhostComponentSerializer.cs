/*
 * Replicates a TrackedTransform component over Unity NetCode by converting its current and
 * previous fixed-rate rotation and position to and from a flat snapshot of fourteen floats. On the
 * sending side, CopyToSnapshot fills a Snapshot from the component. CalculateChangeMask followed
 * by Serialize, or SerializeCombined in a single pass, then compares that Snapshot with a baseline
 * and writes only the changed groups as packed float deltas. On the receiving side, Deserialize
 * rebuilds a full Snapshot from the change mask, the stream and the baseline, and CopyFromSnapshot
 * writes it back into the component. GetState caches a GhostComponentSerializer.State in static
 * fields and registers the static AOT_ entry points, which forward to the instance methods. Every
 * write and read path shares the same four-bit change mask layout and field order, so they must be
 * changed together.
 */
namespace Assembly_CSharp_Generated_Unity_CharacterController {
	using System;
	using System.Runtime.CompilerServices;
	using Unity.NetCode;
	using Unity.NetCode.LowLevel.Unsafe;
	using Unity.Entities;
	using Unity.Collections.LowLevel.Unsafe;
	using Unity.Collections;
	using Unity.Burst;
	using Unity.Transforms;
	#region CalculateChangeMask
	#endregion


	#region Serialize
	#endregion


	#region DeserializeCommand

	#endregion

	/// <summary>
	/// The struct has no instance fields, so every new instance behaves the same, and the AOT_
	/// entry points create one per call. The only state shared between calls is in the static
	/// s_State and s_StateInitialized.
	/// </summary>
	[BurstCompile]
	public struct Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer : IGhostSerializer
	{

		/// <summary>
		/// Holds the current transform first (rotation x, y, z, w, then position x, y, z), followed
		/// by the previous transform in the same order. That makes 14 floats, or 56 bytes, which
		/// SizeInSnapshot and State.SnapshotSize both report through UnsafeUtility.SizeOf.
		/// </summary>
		internal struct Snapshot
		{

			public float CurrentFixedRateTransform_rot_x;
			public float CurrentFixedRateTransform_rot_y;
			public float CurrentFixedRateTransform_rot_z;
			public float CurrentFixedRateTransform_rot_w;
			public float CurrentFixedRateTransform_pos_x;
			public float CurrentFixedRateTransform_pos_y;
			public float CurrentFixedRateTransform_pos_z;
			/// <summary>
			/// The previous-transform fields map to change mask bits 2 (rotation) and 3 (position),
			/// just as the current-transform fields map to bits 0 and 1.
			/// </summary>
			public float PreviousFixedRateTransform_rot_x;
			public float PreviousFixedRateTransform_rot_y;
			public float PreviousFixedRateTransform_rot_z;
			public float PreviousFixedRateTransform_rot_w;
			public float PreviousFixedRateTransform_pos_x;
			public float PreviousFixedRateTransform_pos_y;
			public float PreviousFixedRateTransform_pos_z;
		}

		/// <summary>
		/// One bit per group: bit 0 is current rotation, bit 1 current position, bit 2 previous
		/// rotation and bit 3 previous position. Adding a group means raising this value and
		/// ChangeMaskSizeInBits together.
		/// </summary>
		const int ChangeMaskBits = 4;
		/// <summary>
		/// Becomes true only after SetupFunctionPointers succeeds. Until then, each GetState call
		/// rebuilds s_State.
		/// </summary>
		static bool s_StateInitialized;
		/// <summary>
		/// Cached serializer description returned by GetState, including the function pointers
		/// installed by SetupFunctionPointers.
		/// </summary>
		static GhostComponentSerializer.State s_State;

		/// <summary>
		/// This literal must equal ChangeMaskBits, because the framework sizes the mask from this
		/// property while the code below reads and writes ChangeMaskBits bits.
		/// </summary>
		public int ChangeMaskSizeInBits => 4;

		public bool HasGhostFields => true;

		/// <summary>
		/// Bytes reserved per entity for this component in a snapshot buffer, which is 56 for the
		/// fourteen floats.
		/// </summary>
		public int SizeInSnapshot => UnsafeUtility.SizeOf<Snapshot>();

		/// <summary>
		/// Copies all fourteen floats one to one, with no quantization or rounding. Each quaternion
		/// is read through its float4 value, so the snapshot keeps the exact rotation bits,
		/// including any non-normalized quaternion.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void CopyToSnapshotGenerated(in GhostSerializerState serializerState, ref Snapshot snapshot, ref global::Unity.CharacterController.TrackedTransform component)
		{
			snapshot.CurrentFixedRateTransform_rot_x = component.CurrentFixedRateTransform.rot.value.x;
			snapshot.CurrentFixedRateTransform_rot_y = component.CurrentFixedRateTransform.rot.value.y;
			snapshot.CurrentFixedRateTransform_rot_z = component.CurrentFixedRateTransform.rot.value.z;
			snapshot.CurrentFixedRateTransform_rot_w = component.CurrentFixedRateTransform.rot.value.w;
			snapshot.CurrentFixedRateTransform_pos_x = component.CurrentFixedRateTransform.pos.x;
			snapshot.CurrentFixedRateTransform_pos_y = component.CurrentFixedRateTransform.pos.y;
			snapshot.CurrentFixedRateTransform_pos_z = component.CurrentFixedRateTransform.pos.z;
			snapshot.PreviousFixedRateTransform_rot_x = component.PreviousFixedRateTransform.rot.value.x;
			snapshot.PreviousFixedRateTransform_rot_y = component.PreviousFixedRateTransform.rot.value.y;
			snapshot.PreviousFixedRateTransform_rot_z = component.PreviousFixedRateTransform.rot.value.z;
			snapshot.PreviousFixedRateTransform_rot_w = component.PreviousFixedRateTransform.rot.value.w;
			snapshot.PreviousFixedRateTransform_pos_x = component.PreviousFixedRateTransform.pos.x;
			snapshot.PreviousFixedRateTransform_pos_y = component.PreviousFixedRateTransform.pos.y;
			snapshot.PreviousFixedRateTransform_pos_z = component.PreviousFixedRateTransform.pos.z;
		}

		/// <summary>
		/// Rebuilds the component's quaternions and float3 positions from the fields of
		/// snapshotBefore. For example, stored rot values (0, 0, 0, 1) become an identity
		/// quaternion on the component.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void CopyFromSnapshotGenerated(in GhostDeserializerState deserializerState
		                                                      , ref global::Unity.CharacterController.TrackedTransform component
		                                                      , float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw
		                                                      , ref Snapshot snapshotBefore, ref Snapshot snapshotAfter)
		{
			component.CurrentFixedRateTransform.rot = new global::Unity.Mathematics.quaternion(snapshotBefore.CurrentFixedRateTransform_rot_x, snapshotBefore.CurrentFixedRateTransform_rot_y, snapshotBefore.CurrentFixedRateTransform_rot_z, snapshotBefore.CurrentFixedRateTransform_rot_w);
			component.CurrentFixedRateTransform.pos = new global::Unity.Mathematics.float3(snapshotBefore.CurrentFixedRateTransform_pos_x, snapshotBefore.CurrentFixedRateTransform_pos_y, snapshotBefore.CurrentFixedRateTransform_pos_z);
			component.PreviousFixedRateTransform.rot = new global::Unity.Mathematics.quaternion(snapshotBefore.PreviousFixedRateTransform_rot_x, snapshotBefore.PreviousFixedRateTransform_rot_y, snapshotBefore.PreviousFixedRateTransform_rot_z, snapshotBefore.PreviousFixedRateTransform_rot_w);
			component.PreviousFixedRateTransform.pos = new global::Unity.Mathematics.float3(snapshotBefore.PreviousFixedRateTransform_pos_x, snapshotBefore.PreviousFixedRateTransform_pos_y, snapshotBefore.PreviousFixedRateTransform_pos_z);
		}

		/// <summary>
		/// Copies both transforms from the backup: the rotations as whole quaternions, the
		/// positions one axis at a time. The component ends up field-for-field equal to the backup
		/// in these four members.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void RestoreFromBackupGenerated(ref global::Unity.CharacterController.TrackedTransform component
					                 , ref global::Unity.CharacterController.TrackedTransform backup
			            )
		{
			component.CurrentFixedRateTransform.rot = backup.CurrentFixedRateTransform.rot;
			component.CurrentFixedRateTransform.pos.x = backup.CurrentFixedRateTransform.pos.x;
			component.CurrentFixedRateTransform.pos.y = backup.CurrentFixedRateTransform.pos.y;
			component.CurrentFixedRateTransform.pos.z = backup.CurrentFixedRateTransform.pos.z;
			component.PreviousFixedRateTransform.rot = backup.PreviousFixedRateTransform.rot;
			component.PreviousFixedRateTransform.pos.x = backup.PreviousFixedRateTransform.pos.x;
			component.PreviousFixedRateTransform.pos.y = backup.PreviousFixedRateTransform.pos.y;
			component.PreviousFixedRateTransform.pos.z = backup.PreviousFixedRateTransform.pos.z;
		}

		#region PredictDelta
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void PredictDeltaGenerated(ref Snapshot snapshot, ref Snapshot baseline1, ref Snapshot baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
		{
		}

		#endregion

		#region CalculateChangeMask
		/// <summary>
		/// Marks a group as changed when any one of its floats differs from the baseline. The
		/// comparison uses float inequality, so a NaN field always marks its group changed, while
		/// +0 and -0 count as equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void CalculateChangeMaskGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
		{
			// Starts at zero so that only groups that actually differ set bits. A snapshot
			// identical to its baseline yields mask 0, and Serialize then writes nothing for this
			// component.
			uint changeMask = (uint) 0;

			// Example: with baseline rotation (0, 0, 0, 1) and snapshot rotation (0, 0.1, 0,
			// 0.995), bit 0 is set. If the current position, previous rotation and previous
			// position all equal the baseline, the final mask is 1.
			changeMask |= ((snapshot.CurrentFixedRateTransform_rot_x != baseline.CurrentFixedRateTransform_rot_x) || (snapshot.CurrentFixedRateTransform_rot_y != baseline.CurrentFixedRateTransform_rot_y) || (snapshot.CurrentFixedRateTransform_rot_z != baseline.CurrentFixedRateTransform_rot_z) || (snapshot.CurrentFixedRateTransform_rot_w != baseline.CurrentFixedRateTransform_rot_w)) ? (1u << 0) : 0;
			changeMask |= ((snapshot.CurrentFixedRateTransform_pos_x != baseline.CurrentFixedRateTransform_pos_x) || (snapshot.CurrentFixedRateTransform_pos_y != baseline.CurrentFixedRateTransform_pos_y) || (snapshot.CurrentFixedRateTransform_pos_z != baseline.CurrentFixedRateTransform_pos_z)) ? (1u << 1) : 0;
			changeMask |= ((snapshot.PreviousFixedRateTransform_rot_x != baseline.PreviousFixedRateTransform_rot_x) || (snapshot.PreviousFixedRateTransform_rot_y != baseline.PreviousFixedRateTransform_rot_y) || (snapshot.PreviousFixedRateTransform_rot_z != baseline.PreviousFixedRateTransform_rot_z) || (snapshot.PreviousFixedRateTransform_rot_w != baseline.PreviousFixedRateTransform_rot_w)) ? (1u << 2) : 0;
			changeMask |= ((snapshot.PreviousFixedRateTransform_pos_x != baseline.PreviousFixedRateTransform_pos_x) || (snapshot.PreviousFixedRateTransform_pos_y != baseline.PreviousFixedRateTransform_pos_y) || (snapshot.PreviousFixedRateTransform_pos_z != baseline.PreviousFixedRateTransform_pos_z)) ? (1u << 3) : 0;
			// Stores the four bits at startOffset in the caller's change mask buffer. Serialize
			// later reads them back from the same offset, so both calls must use the same buffer
			// and offset.
			GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
		}

		#endregion

		#region Serialize
		/// <summary>
		/// Writes packed float deltas against the baseline, but only for groups whose bit is set.
		/// The receiver can decode them only if Deserialize reads the same groups in the same order
		/// and uses the same baseline.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void SerializeGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// The mask is read back rather than recomputed, so CalculateChangeMask must already
			// have run for this snapshot, baseline, buffer and offset.
			uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);

			// Rotation groups write all four components x, y, z, w together. A single changed
			// component therefore costs four packed deltas, and unchanged components encode as
			// zero deltas.
			if ((changeMask & (1 << 0)) != 0)
			{
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_x, baseline.CurrentFixedRateTransform_rot_x, compressionModel);
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_y, baseline.CurrentFixedRateTransform_rot_y, compressionModel);
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_z, baseline.CurrentFixedRateTransform_rot_z, compressionModel);
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_w, baseline.CurrentFixedRateTransform_rot_w, compressionModel);
			}
			// All three position axes test the same bit, so a position group is written all or
			// nothing. For example, mask 2 (only current position changed) writes exactly three
			// deltas: x, y, then z.
			if ((changeMask & (1 << 1)) != 0)
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_pos_x, baseline.CurrentFixedRateTransform_pos_x, compressionModel);
			if ((changeMask & (1 << 1)) != 0)
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_pos_y, baseline.CurrentFixedRateTransform_pos_y, compressionModel);
			if ((changeMask & (1 << 1)) != 0)
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_pos_z, baseline.CurrentFixedRateTransform_pos_z, compressionModel);
			if ((changeMask & (1 << 2)) != 0)
			{
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_x, baseline.PreviousFixedRateTransform_rot_x, compressionModel);
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_y, baseline.PreviousFixedRateTransform_rot_y, compressionModel);
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_z, baseline.PreviousFixedRateTransform_rot_z, compressionModel);
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_w, baseline.PreviousFixedRateTransform_rot_w, compressionModel);
			}
			// Bit 3 governs the previous position. This is the last group, so these three writes
			// end this component's data in the stream.
			if ((changeMask & (1 << 3)) != 0)
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_pos_x, baseline.PreviousFixedRateTransform_pos_x, compressionModel);
			if ((changeMask & (1 << 3)) != 0)
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_pos_y, baseline.PreviousFixedRateTransform_pos_y, compressionModel);
			if ((changeMask & (1 << 3)) != 0)
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_pos_z, baseline.PreviousFixedRateTransform_pos_z, compressionModel);
		}

		#endregion

		#region SerializeCommand

		#endregion

		#region SerializeEnabled

		#endregion

		#region SerializeCombined
		/// <summary>
		/// Computes each group's bit just before writing that group, so the stream bytes and the
		/// final mask match those of CalculateChangeMask followed by Serialize. The difference is
		/// that only one pass over the snapshot is needed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void SerializeCombinedGenerated(ref Snapshot snapshot, ref Snapshot baseline, [NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// The mask only accumulates bits. Each later test checks its own group's bit, which an
			// earlier group cannot set, so groups stay independent.
			uint changeMask = (uint) 0;

			changeMask |= ((snapshot.CurrentFixedRateTransform_rot_x != baseline.CurrentFixedRateTransform_rot_x) || (snapshot.CurrentFixedRateTransform_rot_y != baseline.CurrentFixedRateTransform_rot_y) || (snapshot.CurrentFixedRateTransform_rot_z != baseline.CurrentFixedRateTransform_rot_z) || (snapshot.CurrentFixedRateTransform_rot_w != baseline.CurrentFixedRateTransform_rot_w)) ? (1u << 0) : 0;
			if ((changeMask & (1 << 0)) != 0)
			{
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_x, baseline.CurrentFixedRateTransform_rot_x, compressionModel);
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_y, baseline.CurrentFixedRateTransform_rot_y, compressionModel);
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_z, baseline.CurrentFixedRateTransform_rot_z, compressionModel);
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_rot_w, baseline.CurrentFixedRateTransform_rot_w, compressionModel);
			}
			// Example: if only the current position's z changed, this sets bit 1. All three
			// current position axes are then written, and the mask so far is 2.
			changeMask |= ((snapshot.CurrentFixedRateTransform_pos_x != baseline.CurrentFixedRateTransform_pos_x) || (snapshot.CurrentFixedRateTransform_pos_y != baseline.CurrentFixedRateTransform_pos_y) || (snapshot.CurrentFixedRateTransform_pos_z != baseline.CurrentFixedRateTransform_pos_z)) ? (1u << 1) : 0;
			if ((changeMask & (1 << 1)) != 0)
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_pos_x, baseline.CurrentFixedRateTransform_pos_x, compressionModel);
			if ((changeMask & (1 << 1)) != 0)
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_pos_y, baseline.CurrentFixedRateTransform_pos_y, compressionModel);
			if ((changeMask & (1 << 1)) != 0)
				writer.WritePackedFloatDelta(snapshot.CurrentFixedRateTransform_pos_z, baseline.CurrentFixedRateTransform_pos_z, compressionModel);
			changeMask |= ((snapshot.PreviousFixedRateTransform_rot_x != baseline.PreviousFixedRateTransform_rot_x) || (snapshot.PreviousFixedRateTransform_rot_y != baseline.PreviousFixedRateTransform_rot_y) || (snapshot.PreviousFixedRateTransform_rot_z != baseline.PreviousFixedRateTransform_rot_z) || (snapshot.PreviousFixedRateTransform_rot_w != baseline.PreviousFixedRateTransform_rot_w)) ? (1u << 2) : 0;
			if ((changeMask & (1 << 2)) != 0)
			{
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_x, baseline.PreviousFixedRateTransform_rot_x, compressionModel);
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_y, baseline.PreviousFixedRateTransform_rot_y, compressionModel);
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_z, baseline.PreviousFixedRateTransform_rot_z, compressionModel);
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_rot_w, baseline.PreviousFixedRateTransform_rot_w, compressionModel);
			}
			changeMask |= ((snapshot.PreviousFixedRateTransform_pos_x != baseline.PreviousFixedRateTransform_pos_x) || (snapshot.PreviousFixedRateTransform_pos_y != baseline.PreviousFixedRateTransform_pos_y) || (snapshot.PreviousFixedRateTransform_pos_z != baseline.PreviousFixedRateTransform_pos_z)) ? (1u << 3) : 0;
			if ((changeMask & (1 << 3)) != 0)
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_pos_x, baseline.PreviousFixedRateTransform_pos_x, compressionModel);
			if ((changeMask & (1 << 3)) != 0)
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_pos_y, baseline.PreviousFixedRateTransform_pos_y, compressionModel);
			if ((changeMask & (1 << 3)) != 0)
				writer.WritePackedFloatDelta(snapshot.PreviousFixedRateTransform_pos_z, baseline.PreviousFixedRateTransform_pos_z, compressionModel);
			// Saves the accumulated mask after the data is written, so the change mask buffer ends
			// up holding the same bits CalculateChangeMask would have stored for this pair.
			GhostComponentSerializer.CopyToChangeMask(changeMaskData, changeMask, startOffset, ChangeMaskBits);
		}
		#endregion


		#region DeserializeCommand

		#endregion

		#region Deserialize
		/// <summary>
		/// Fills every snapshot field on every call: a group whose bit is set is decoded from the
		/// stream, and a group whose bit is clear is copied from the baseline. Read order matches
		/// Serialize exactly. Example: mask 8 reads three deltas into the previous position and
		/// copies the other eleven floats from the baseline.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		static void DeserializeGenerated(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset, ref Snapshot snapshot, ref Snapshot baseline)
		{
			// Uses the mask bits already present in changeMaskData at startOffset. The mask itself
			// is not read from this reader here.
			uint changeMask = GhostComponentSerializer.CopyFromChangeMask(changeMaskData, startOffset, ChangeMaskBits);
			if ((changeMask & (1 << 0)) != 0)
			{
				// Each delta is decoded relative to the matching baseline float. The baseline
				// passed here must hold the same values the sender compared against, or every
				// decoded value shifts.
				snapshot.CurrentFixedRateTransform_rot_x = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_rot_x, compressionModel);
				snapshot.CurrentFixedRateTransform_rot_y = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_rot_y, compressionModel);
				snapshot.CurrentFixedRateTransform_rot_z = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_rot_z, compressionModel);
				snapshot.CurrentFixedRateTransform_rot_w = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_rot_w, compressionModel);
			}
			else
			{
				// When bit 0 is clear, nothing was written for this group, so the reader is not
				// advanced and the baseline values carry over unchanged.
				snapshot.CurrentFixedRateTransform_rot_x = baseline.CurrentFixedRateTransform_rot_x;
				snapshot.CurrentFixedRateTransform_rot_y = baseline.CurrentFixedRateTransform_rot_y;
				snapshot.CurrentFixedRateTransform_rot_z = baseline.CurrentFixedRateTransform_rot_z;
				snapshot.CurrentFixedRateTransform_rot_w = baseline.CurrentFixedRateTransform_rot_w;
			}
			// Same all-or-none rule as the writer: all three position axes depend on bit 1.
			if ((changeMask & (1 << 1)) != 0)
				snapshot.CurrentFixedRateTransform_pos_x = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_pos_x, compressionModel);
			else
				snapshot.CurrentFixedRateTransform_pos_x = baseline.CurrentFixedRateTransform_pos_x;
			if ((changeMask & (1 << 1)) != 0)
				snapshot.CurrentFixedRateTransform_pos_y = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_pos_y, compressionModel);
			else
				snapshot.CurrentFixedRateTransform_pos_y = baseline.CurrentFixedRateTransform_pos_y;
			if ((changeMask & (1 << 1)) != 0)
				snapshot.CurrentFixedRateTransform_pos_z = reader.ReadPackedFloatDelta(baseline.CurrentFixedRateTransform_pos_z, compressionModel);
			else
				snapshot.CurrentFixedRateTransform_pos_z = baseline.CurrentFixedRateTransform_pos_z;
			if ((changeMask & (1 << 2)) != 0)
			{
				snapshot.PreviousFixedRateTransform_rot_x = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_rot_x, compressionModel);
				snapshot.PreviousFixedRateTransform_rot_y = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_rot_y, compressionModel);
				snapshot.PreviousFixedRateTransform_rot_z = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_rot_z, compressionModel);
				snapshot.PreviousFixedRateTransform_rot_w = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_rot_w, compressionModel);
			}
			else
			{
				snapshot.PreviousFixedRateTransform_rot_x = baseline.PreviousFixedRateTransform_rot_x;
				snapshot.PreviousFixedRateTransform_rot_y = baseline.PreviousFixedRateTransform_rot_y;
				snapshot.PreviousFixedRateTransform_rot_z = baseline.PreviousFixedRateTransform_rot_z;
				snapshot.PreviousFixedRateTransform_rot_w = baseline.PreviousFixedRateTransform_rot_w;
			}
			if ((changeMask & (1 << 3)) != 0)
				snapshot.PreviousFixedRateTransform_pos_x = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_pos_x, compressionModel);
			else
				snapshot.PreviousFixedRateTransform_pos_x = baseline.PreviousFixedRateTransform_pos_x;
			if ((changeMask & (1 << 3)) != 0)
				snapshot.PreviousFixedRateTransform_pos_y = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_pos_y, compressionModel);
			else
				snapshot.PreviousFixedRateTransform_pos_y = baseline.PreviousFixedRateTransform_pos_y;
			if ((changeMask & (1 << 3)) != 0)
				snapshot.PreviousFixedRateTransform_pos_z = reader.ReadPackedFloatDelta(baseline.PreviousFixedRateTransform_pos_z, compressionModel);
			else
				snapshot.PreviousFixedRateTransform_pos_z = baseline.PreviousFixedRateTransform_pos_z;
		}

		#endregion

		#region IGhostSerializer
		/// <summary>
		/// Reinterprets the raw pointers as a Snapshot and a TrackedTransform. The caller must pass
		/// buffers of those exact layouts; no size or type is checked here.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyToSnapshot(in GhostSerializerState serializerState, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr component)
		{
			CopyToSnapshotGenerated(in serializerState, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<global::Unity.CharacterController.TrackedTransform>(component));
		}

		/// <summary>
		/// Forwards both snapshot pointers and both interpolation factors, and the component
		/// receives whatever CopyFromSnapshotGenerated assigns from them.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CopyFromSnapshot(in GhostDeserializerState serializerState, [NoAlias]IntPtr component
						   , float snapshotInterpolationFactor, float snapshotInterpolationFactorRaw
						   , [NoAlias][ReadOnly]IntPtr snapshotBefore, [NoAlias][ReadOnly]IntPtr snapshotAfter)
		{
			CopyFromSnapshotGenerated(in serializerState
				, ref GhostComponentSerializer.TypeCast<global::Unity.CharacterController.TrackedTransform>(component)
				, snapshotInterpolationFactor, snapshotInterpolationFactorRaw
				, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotBefore), ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotAfter));
		}

		/// <summary>
		/// Writes into changeMaskData at startOffset. This call has to come before Serialize for
		/// the same pair, which relies on the stored bits.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void CalculateChangeMask([NoAlias][ReadOnly]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline, [NoAlias]IntPtr changeMaskData, int startOffset)
		{
			CalculateChangeMaskGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset);
		}

		/// <summary>
		/// Casts the three buffers to Snapshot references and passes them, with the predictor, to
		/// PredictDeltaGenerated.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe public void PredictDelta([NoAlias]IntPtr snapshotData, [NoAlias]IntPtr baseline1Data, [NoAlias]IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
		{
			ref var snapshot = ref GhostComponentSerializer.TypeCast<Snapshot>(snapshotData);
			ref var baseline1 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1Data);
			ref var baseline2 = ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2Data);
			PredictDeltaGenerated(ref snapshot, ref baseline1, ref baseline2, ref predictor);
		}

		/// <summary>
		/// Serializes the snapshot against a local copy of baseline0, using
		/// SerializeCombinedGenerated, which also stores the resulting change mask.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		unsafe public void SerializeWithPredictedBaseline([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline0, [ReadOnly][NoAlias]IntPtr baseline1, [ReadOnly][NoAlias]IntPtr baseline2, ref global::Unity.NetCode.GhostDeltaPredictor predictor, [ReadOnly][NoAlias]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			// Taking a copy means anything PredictDeltaGenerated writes into the baseline stays
			// off the caller's baseline0 buffer. The diff then runs against this local copy.
			var localBaseline0 = GhostComponentSerializer.TypeCast<Snapshot>(baseline0);
			PredictDeltaGenerated(ref localBaseline0, ref GhostComponentSerializer.TypeCast<Snapshot>(baseline1), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline2), ref predictor);
			SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref localBaseline0, changeMaskData, startOffset, ref writer, compressionModel);
		}

		/// <summary>
		/// Single-pass alternative to CalculateChangeMask plus Serialize. It fills changeMaskData
		/// itself, so no earlier mask calculation is needed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void SerializeCombined([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			SerializeCombinedGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, compressionModel);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Serialize([ReadOnly][NoAlias]IntPtr snapshot, [ReadOnly][NoAlias]IntPtr baseline, [NoAlias][ReadOnly]IntPtr changeMaskData, int startOffset, ref DataStreamWriter writer, in StreamCompressionModel compressionModel)
		{
			SerializeGenerated(ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline), changeMaskData, startOffset, ref writer, in compressionModel);
		}

		/// <summary>
		/// The parameter named changeMask is the pointer to the mask buffer, not a mask value. Its
		/// bits at startOffset decide which groups are read from the stream.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void Deserialize(ref DataStreamReader reader, in StreamCompressionModel compressionModel, IntPtr changeMask, int startOffset, [NoAlias]IntPtr snapshot, [NoAlias][ReadOnly]IntPtr baseline)
		{
			DeserializeGenerated(ref reader, in compressionModel, changeMask, startOffset, ref GhostComponentSerializer.TypeCast<Snapshot>(snapshot), ref GhostComponentSerializer.TypeCast<Snapshot>(baseline));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RestoreFromBackup([NoAlias]IntPtr component
		                            , [NoAlias][ReadOnly]IntPtr backup)
		{
			RestoreFromBackupGenerated(ref GhostComponentSerializer.TypeCast<global::Unity.CharacterController.TrackedTransform>(component)
				, ref GhostComponentSerializer.TypeCast<global::Unity.CharacterController.TrackedTransform>(backup));
		}

		/// <summary>
		/// Builds the State on the first successful call and then returns the cached copy. The
		/// returned value is a copy of the struct, so changes a caller makes to it do not reach
		/// s_State.
		/// </summary>
		internal static GhostComponentSerializer.State GetState(ref SystemState state)
		{
			// Also true again after a failed setup, so any call made while no server or client
			// flag is present repeats the whole construction.
			if (!s_StateInitialized)
			{
				// ghost field hash: 8082259502545298232
				// component type:Unity.CharacterController.TrackedTransform
				// variant hash: 4980511383924499265
				s_State = new GhostComponentSerializer.State
					          {
						          GhostFieldsHash = 8082259502545298232,
						          ComponentType = ComponentType.ReadWrite<global::Unity.CharacterController.TrackedTransform>(),
						          ComponentSize = UnsafeUtility.SizeOf<global::Unity.CharacterController.TrackedTransform>(),
						          SnapshotSize = UnsafeUtility.SizeOf<Snapshot>(),
						          ChangeMaskBits = ChangeMaskBits,
						          PrefabType = (GhostPrefabType.InterpolatedClient | GhostPrefabType.PredictedClient | GhostPrefabType.Server),
						          SendMask = (GhostSendType.OnlyInterpolatedClients | GhostSendType.OnlyPredictedClients),
						          SendToOwner = (SendToOwnerType.SendToNonOwner | SendToOwnerType.SendToOwner),
						          VariantHash = 4980511383924499265,
						          SerializationStrategyIndex = -1,
						          SerializesEnabledBit = 0
					          };
				// A zero-sized component type reports 0 bytes instead of the SizeOf result, so no
				// component data is reserved for it.
				if (s_State.ComponentType.IsZeroSized)
					s_State.ComponentSize = 0;
				// Setup succeeds only in server, client or thin-client worlds. Otherwise the flag
				// stays false, and the returned State lacks the function pointers this method
				// would install.
				s_StateInitialized = SetupFunctionPointers(ref s_State, ref state);
			}
			return s_State;
		}

		/// <summary>
		/// Checks the world type first, then installs seven function pointers: PostSerialize,
		/// Serialize, CopyFromSnapshot, CopyToSnapshot, RestoreFromBackup, PredictDelta and
		/// Deserialize.
		/// </summary>
		static bool SetupFunctionPointers(ref GhostComponentSerializer.State state, ref SystemState systemState)
		{
			var flags = systemState.WorldUnmanaged.Flags;
			// Returns false only when none of the GameServer, GameClient or GameThinClient flags
			// is set. A world with any one of them proceeds.
			if ((flags & WorldFlags.GameServer) != WorldFlags.GameServer &&
			    (flags & WorldFlags.GameClient) != WorldFlags.GameClient &&
			    (flags & WorldFlags.GameThinClient) != WorldFlags.GameThinClient)
				return false;
			// Each PortableFunctionPointer wraps one static AOT_ method, so the framework calls
			// this serializer through State rather than through the struct type.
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
		/// These entry points are Burst-compiled with DisableDirectCall and marked as Mono
		/// callbacks so they can be called through the function pointers above. Each one builds a
		/// default serializer instance, which is enough because the struct holds no state.
		/// </summary>
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PostSerializeDelegate))]
		private static void AOT_PostSerialize(IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, [NoAlias]IntPtr entityStartBit)
		{
			// Passes the snapshot buffer, stride, mask bit offset, entity count and baselines to
			// ComponentSerializationHelper, which calls back into this struct's methods.
			ComponentSerializationHelper<global::Unity.CharacterController.TrackedTransform,Snapshot, Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer>.PostSerializeComponents(new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer(), snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, count, baselines, ref writer, ref compressionModel, entityStartBit);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.SerializeDelegate))]
		unsafe private static void AOT_Serialize([NoAlias]IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, int maskOffsetInBits, IntPtr componentData, int count, IntPtr baselines, ref DataStreamWriter writer, ref StreamCompressionModel compressionModel, [NoAlias]IntPtr entityStartBit)
		{
			// Same forwarding as PostSerialize, but also passes the component data pointer and
			// state data to the helper's SerializeComponents.
			ComponentSerializationHelper<global::Unity.CharacterController.TrackedTransform,Snapshot, Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer>.SerializeComponents(new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer(), stateData, snapshotData, snapshotOffset, snapshotStride, maskOffsetInBits, componentData, count, baselines, ref writer, compressionModel, entityStartBit);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
		unsafe private static void AOT_CopyToSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData
		                                            , int componentStride, int count)
		{
			// Passes strides for both buffers, so snapshots and components can each sit at their
			// own spacing across the count entities.
			ComponentSerializationHelper<global::Unity.CharacterController.TrackedTransform,Snapshot, Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer>.CopyComponentsToSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer());
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.CopyToFromSnapshotDelegate))]
		unsafe private static void AOT_CopyFromSnapshot(IntPtr stateData, IntPtr snapshotData, int snapshotOffset, int snapshotStride, IntPtr componentData
                                                   , int componentStride, int count)
		{
			// Mirror of AOT_CopyToSnapshot: the same arguments go to CopyComponentsFromSnapshot,
			// which writes back into the component buffer.
			ComponentSerializationHelper<global::Unity.CharacterController.TrackedTransform,Snapshot, Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer>.CopyComponentsFromSnapshot(stateData, snapshotData, snapshotOffset, snapshotStride, componentData, componentStride, count, new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer());
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.RestoreFromBackupDelegate))]
		private static void AOT_RestoreFromBackup(IntPtr componentData
		                                        , IntPtr backupData)
		{
			// A default instance has the same behavior as any other, so one is created per call
			// rather than cached.
			var serializer = new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer();
			serializer.RestoreFromBackup(componentData, backupData);
		}
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.PredictDeltaDelegate))]
		unsafe private static void AOT_PredictDelta(IntPtr snapshotData
		                                          , IntPtr baseline1Data
		                                          , IntPtr baseline2Data, ref global::Unity.NetCode.GhostDeltaPredictor predictor)
		{
			// Forwards the three raw buffers and the predictor unchanged to the instance
			// PredictDelta.
			var serializer = new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer();
			serializer.PredictDelta(snapshotData, baseline1Data, baseline2Data, ref predictor);
		}
		/// <summary>
		/// The delegate passes snapshot and baseline first, while the instance method takes the
		/// reader first, so this method reorders the arguments.
		/// </summary>
		[BurstCompile(DisableDirectCall = true)]
		[AOT.MonoPInvokeCallback(typeof(GhostComponentSerializer.DeserializeDelegate))]
		unsafe private static void AOT_Deserialize(IntPtr snapshotData, IntPtr baselineData, ref DataStreamReader reader, ref StreamCompressionModel compressionModel, IntPtr changeMaskData, int startOffset)
		{
			var serializer = new Assembly_CSharp_Generated_Unity_CharacterController_TrackedTransformGhostVariantGhostComponentSerializer();
			// snapshotData becomes the snapshot that gets written, and baselineData becomes the
			// baseline that is read. Swapping them would overwrite the baseline.
			serializer.Deserialize(ref reader, in compressionModel, changeMaskData, startOffset, snapshotData, baselineData);
		}

		#endregion
	}
}
