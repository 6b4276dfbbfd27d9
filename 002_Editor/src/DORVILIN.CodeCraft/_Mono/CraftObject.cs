/*
 * Ties a GameObject to one craft through a serialized owner GUID and sets up its Unity Physics
 * authoring components. AddPhysics sets collision category bits once, AddTriggerPhysics builds on
 * it to raise trigger events, and ConfigurePhysics only checks the existing setup.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Entities;
using Unity.Physics;
using Unity.Physics.Authoring;
using UnityEngine;
using Object = UnityEngine.Object;

#nullable enable
#pragma warning disable IDE0011

namespace DORVILIN.CodeCraft
{
	public class CraftObject : MonoBehaviour
	{
		[SerializeField] private string _ownerGUID = null!;

		[SerializeField] private bool isPhysInitialized;

		public string OwnerGUID => _ownerGUID;

		public void AddPhysics()
		{
			// The flag is serialized and set before any work, so later calls skip setup even if
			// the shape has since been removed.
			if (isPhysInitialized) return;
			isPhysInitialized = true;

			if (!gameObject.TryGetComponent(out PhysicsShapeAuthoring shape))
				shape = gameObject.AddComponent<PhysicsShapeAuthoring>();

			// 6u sets category bits 1 and 2, and 15u collides with bits 0 through 3.
			shape.BelongsTo = new PhysicsCategoryTags { Value = 6u };
			shape.CollidesWith = new PhysicsCategoryTags { Value = 15u };
		}



		public void AddTriggerPhysics()
		{
			AddPhysics();

			// Checked again because AddPhysics returns early once the flag is set, so the shape
			// may be missing here.
			if (!TryGetComponent(out PhysicsShapeAuthoring shape))
				shape = gameObject.AddComponent<PhysicsShapeAuthoring>();

			shape.OverrideBelongsTo = true;
			shape.OverrideCollidesWith = true;
			shape.OverrideCollisionResponse = true;
			shape.CollisionResponse = CollisionResponsePolicy.RaiseTriggerEvents;
		}

		public bool ConfigurePhysics(out string? error)
		{
			error = null;
			if (TryGetComponent(out Rigidbody _))
				error = "IsPhysics requires PhysicsBodyAuthoring, not a GameObject Rigidbody.";
			if (TryGetComponent(out UnityEngine.Collider _))
				error = "IsPhysics cannot use a GameObject Collider on its root: it prevents PhysicsBodyAuthoring baking. Replace it with PhysicsShapeAuthoring.";

			// Later checks overwrite earlier messages, so only the last failure is reported: a
			// Rigidbody plus a disabled shape yields the shape message.
			TryGetComponent(out PhysicsShapeAuthoring shape);
			TryGetComponent(out PhysicsBodyAuthoring body);
			if (body != null && (!body.enabled || body.MotionType == BodyMotionType.Static))
				error = "IsPhysics requires an enabled Dynamic or Kinematic PhysicsBodyAuthoring.";
			if (shape != null && !shape.enabled)
				error = "Enable PhysicsShapeAuthoring on the IsPhysics target.";
			return error is null;
		}


		public bool TrySetCraftGUID(string guid)
		{
			// An owner GUID that is null or empty is claimed. Passing the same GUID again
			// succeeds, and any other GUID fails until ResetGUID clears it.
			if (string.IsNullOrEmpty(_ownerGUID))
			{
				_ownerGUID = guid;
				return true;
			}
			if (_ownerGUID == guid)
				return true;
			return false;
		}

		public void ResetGUID() => _ownerGUID = null!;
	}
}
