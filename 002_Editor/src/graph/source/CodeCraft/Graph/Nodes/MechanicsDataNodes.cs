/*
 * Graph nodes that turn inspector and port values into ECS component or buffer values for
 * mechanics, plus a few adapters that configure scene authoring components. Typed data nodes share
 * one base that fixes their color, icon and reported component type. Each subclass builds its
 * values in CreateComponents, sometimes adding a StateComponent beside the main value. Buffer
 * nodes take a Vector3 array from a single edge and copy it into buffer elements. On invalid input
 * a node adds an error message and returns null instead of values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GraphProcessor;
using DORVILIN.Mechanics.Authorings;
using DORVILIN.Mechanics.Components;
using DORVILIN.Mechanics.Components.Network;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using float2 = Unity.Mathematics.float2;
using float3 = Unity.Mathematics.float3;

namespace DORVILIN.CodeCraft
{
	/// <summary>
	/// ComponentType reports T, so a data node's advertised type always matches its generic
	/// argument.
	/// </summary>
	public abstract class MechanicsDataNode< T > : ComponentSetNode< ComponentDataValue >, ICommandDataNode where T : unmanaged, IComponentData
	{
		public override Color color => Color.royalBlue;
		public override string EditorNodeTitleIconName => "ComponentNode";
		public Type ComponentType => typeof( T );
	}
	[ Serializable, NodeMenuItem( "Data/RotateAroundPoint" ) ]
	public sealed class RotateAroundPointDataNode : MechanicsDataNode< RotateAroundPoint >
	{
		[ Input, ShowAsDrawer ] public Vector3 CenterPoint;
		[ Input, ShowAsDrawer ] public Vector3 Axis = Vector3.up;
		[ Input, ShowAsDrawer ] public float Radius, Speed, Angle;
		protected override ComponentDataValue[] CreateComponents() => new ComponentDataValue[]{
			new ComponentValue< RotateAroundPoint >( new()
			{
				CenterPoint = CenterPoint, Axis = Axis, Radius = Radius, Speed = Speed, Angle = Angle
			} ) };
	}
	[ Serializable, NodeMenuItem( "Data/RotateToEuler" ) ]
	public sealed class RotateToEulerDataNode : MechanicsDataNode< RotateToEuler >
	{
		[ Input, ShowAsDrawer ] public Vector3 TargetEuler;
		/// <summary>
		/// The default tolerance is 0.001 on each axis.
		/// </summary>
		[ Input, ShowAsDrawer ] public Vector3 Threshold = new( 0.001f, 0.001f, 0.001f );
		[ Input, ShowAsDrawer ] public float Speed;
		protected override ComponentDataValue[] CreateComponents() => new ComponentDataValue[]{
			new StateComponent<CurrentEulerData>(),
			new ComponentValue< RotateToEuler >( new()
			{
				TargetEuler = TargetEuler, Threshold = Threshold, Speed = Speed
			} ) };
	}
	[ Serializable, NodeMenuItem( "Data/RotateToPosition" ) ]
	public sealed class RotateToPositionDataNode : MechanicsDataNode< RotateToPosition >
	{
		[ Input, ShowAsDrawer ] public Vector3 TargetPosition;
		[ Input, ShowAsDrawer ] public float RotationSpeed;
		public bool SmoothRotation;
		public bool StopOnCompletion = true;
		protected override ComponentDataValue[] CreateComponents() => new ComponentDataValue[]{
			new ComponentValue< RotateToPosition >( new()
			{
				TargetPos = TargetPosition,
				RotationSpeed = RotationSpeed,
				SmoothRotation = SmoothRotation,
				ShoodStopOnRotationComplete = StopOnCompletion
			} ) };
	}
	[ Serializable, NodeMenuItem( "Data/MoveAlongVector" ) ]
	public sealed class MoveAlongVectorDataNode : MechanicsDataNode< MoveAlongVectorData >
	{
		[ Input, ShowAsDrawer ] public Vector3 Direction;
		[ Input, ShowAsDrawer ] public float Speed;
		[ Input, ShowAsDrawer ] public float MaxDistance;
		protected override ComponentDataValue[] CreateComponents() => new ComponentDataValue[]{
			new ComponentValue< MoveAlongVectorData >( new()
			{ Direction = Direction, Speed = Speed, MaxDistance = MaxDistance } ) };
	}
	[ Serializable, NodeMenuItem( "Data/WaypointFollower" ) ]
	public sealed class WaypointFollowerDataNode : MechanicsDataNode< WaypointFollower >
	{
		[ Input, ShowAsDrawer ] public float MovementSpeed, WaypointReachedDistance;
		public bool StopOnEnd;
		protected override ComponentDataValue[] CreateComponents() => new ComponentDataValue[]{
			new StateComponent<WaypointIndex>(),
			new ComponentValue< WaypointFollower >( new()
			{
				MovementSpeed = MovementSpeed,
				WaypointReachedDistance = WaypointReachedDistance,
				ShoodStopOnEnd = StopOnEnd
			} ) };
	}
	[ Serializable, NodeMenuItem( "Data/WaypointBuffer" ) ]
	public sealed class WaypointBufferDataNode : ComponentSetNode< BufferDataValue >, ICommandDataNode
	{
		/// <summary>
		/// Not serialized, so the array exists only after PullWaypoints has filled it.
		/// </summary>
		[ NonSerialized ]
		[ Input( allowMultiple = false ) ]
		public Vector3[] Waypoints = Array.Empty< Vector3 >();
		public Type ComponentType => typeof( WaypointBuffer );

		[ CustomPortInput( nameof( Waypoints ), typeof( Vector3[] ), allowMultiple = true ) ]
		public void PullWaypoints( List< SerializableEdge > edges )
		{
			// Only the first edge is read; a missing or wrongly typed buffer becomes an empty
			// array.
			var waypoints = edges.Count == 0 ? null : edges[ 0 ].passThroughBuffer as Vector3[];
			Waypoints = waypoints == null ? Array.Empty< Vector3 >() : ( Vector3[] )waypoints.Clone();
		}
		protected override BufferDataValue[] CreateComponents()
		{
			// Exactly one edge is required, and a missing port also fails. Clearing Waypoints
			// drops any stale pulled data.
			if( GetPort( nameof( Waypoints ), null )?.GetEdges().Count != 1 )
			{
				Waypoints = Array.Empty< Vector3 >();
				AddMessage( "Connect a Vector3 array to Waypoints.", NodeMessageType.Error );
				return null;
			}
			// Unlike the physics buffer, an empty waypoint list is an error here.
			if( Waypoints == null || Waypoints.Length == 0 )
			{
				AddMessage( "Specify at least one waypoint.", NodeMessageType.Error );
				return null;
			}
			var buffer = new WaypointBuffer[ Waypoints.Length ];
			// Elements keep the input order, for example three points give three elements whose
			// indices match.
			for( int i = 0; i < buffer.Length; i++ ) buffer[ i ].Position = Waypoints[ i ];
			return new BufferDataValue[]{ new BufferValue<WaypointBuffer>( buffer ) };
		}
	}
	[ Serializable, NodeMenuItem( "Data/Network/MaterialChangerCounter" ) ]
	public sealed class MaterialChangerCounterDataNode : MechanicsDataNode< MaterialSwitcherCounter >
	{
		[ Input( "Index" ), ShowAsDrawer ]
		[ Tooltip("1-based material/texture index; 0 keeps the original material." ) ]
		public uint Count;
		/// <summary>
		/// No range check ties Count to MaxCount here.
		/// </summary>
		[ Input, ShowAsDrawer ] public uint MaxCount;
		protected override ComponentDataValue[] CreateComponents() => new ComponentDataValue[]{
			new ComponentValue< MaterialSwitcherCounter >( new()
			{ count = Count, maxCount = MaxCount } ) };
	}
	[ Serializable, NodeMenuItem( "Hybrid/Physics/Moving Platform" ) ]
	public sealed class MovingPlatformAuthoringNode : AuthoringAdapterNode< Unity.Physics.Authoring.PhysicsBodyAuthoring >
	{
		protected override bool ValidateSettings()
		{
			// The target must be a physics CraftObject whose source uses Predicted ghost mode.
			if( !Target.IsPhysics || Target.Source.Mode != Core.Components.Network.GhostType.Predicted )
				return Fail( "MovingPlatform requires an IsPhysics CraftObject with Predicted ghost mode." );
			// The shape must exist and be enabled, and its collision response must be neither
			// RaiseTriggerEvents nor the raw value 254.
			return ( TargetObject.TryGetComponent( out Unity.Physics.Authoring.PhysicsShapeAuthoring shape ) &&
					shape.enabled && shape.CollisionResponse != Unity.Physics.CollisionResponsePolicy.RaiseTriggerEvents &&
					( int )shape.CollisionResponse != 254 ) ||
				Fail( "MovingPlatform requires an enabled solid PhysicsShapeAuthoring." );
		}
		/// <summary>
		/// Only the motion type is compared and written, so other PhysicsBodyAuthoring settings are
		/// left untouched.
		/// </summary>
		protected override bool Matches( Unity.Physics.Authoring.PhysicsBodyAuthoring authoring )
			=> authoring.MotionType == Unity.Physics.Authoring.BodyMotionType.Kinematic;
		protected override void CopyTo( Unity.Physics.Authoring.PhysicsBodyAuthoring authoring )
			=> authoring.MotionType = Unity.Physics.Authoring.BodyMotionType.Kinematic;
		protected override void Craft( GraphBaker baker )
		{
			var entity = baker.GetEntity( Target.InstanceID );
			var ctx = new Core.Components.ActionOverrideEvent( Core.Components.ActionType.Initialization, 0, Target.InstanceID );
			// A MovingPlatformTag is added in both worlds under an Initialization context with
			// index 0.
			baker.AddComponent< Core.Components.MovingPlatformTag >( entity, in ctx, DORVILINComponentWorld.Both );
		}
	}
	[ Serializable, NodeMenuItem( "Data/Physics/Waypoint Follower" ) ]
	public sealed class PhysicsWaypointFollowerNode : MechanicsDataNode< PhysicsWaypointFollower >
	{
		[ Input, ShowAsDrawer ] public float Speed = 2;
		/// <summary>
		/// ReachedDistance has no input port and is set only in the inspector.
		/// </summary>
		public float ReachedDistance = 0.01f;
		public bool Loop;
		protected override ComponentDataValue[] CreateComponents()
		{
			// isfinite rejects NaN and infinity. Zero is allowed, so Speed 0 passes but Speed -1
			// fails.
			if( !math.isfinite( Speed ) || Speed < 0 || !math.isfinite( ReachedDistance ) || ReachedDistance < 0 )
			{
				AddMessage( "Speed and reached distance must be finite and non-negative.", NodeMessageType.Error );
				return null;
			}
			return new ComponentDataValue[]{ new ComponentValue< PhysicsWaypointFollower >( new()
			{ Speed = Speed, ReachedDistance = ReachedDistance, Loop = Loop } ) };
		}
	}
	[ Serializable, NodeMenuItem( "Data/Physics/Waypoint Buffer" ) ]
	public sealed class PhysicsWaypointBufferNode : ComponentSetNode< BufferDataValue >, ICommandDataNode
	{
		[ NonSerialized ]
		[ Input( allowMultiple = false ) ]
		public Vector3[] Points = Array.Empty< Vector3 >();
		public Type ComponentType => typeof( PhysicsWaypointElement );

		[ CustomPortInput( nameof( Points ), typeof( Vector3[] ), allowMultiple = true ) ]
		public void PullPoints( List< SerializableEdge > edges )
		{
			var points = edges.Count == 0 ? null : edges[ 0 ].passThroughBuffer as Vector3[];
			Points = points == null ? Array.Empty< Vector3 >() : ( Vector3[] )points.Clone();
		}
		protected override BufferDataValue[] CreateComponents()
		{
			// The same single-edge rule as the waypoint buffer applies. Zero points are accepted
			// here and produce an empty buffer.
			if( GetPort( nameof( Points ), null )?.GetEdges().Count != 1 )
			{
				Points = Array.Empty< Vector3 >();
				AddMessage( "Connect a Vector3 array to Points.", NodeMessageType.Error );
				return null;
			}
			var buffer = new PhysicsWaypointElement[ Points?.Length ?? 0 ];
			for( int i = 0; i < buffer.Length; i++ )
			{
				var point = Points[ i ];
				// One non-finite coordinate rejects the whole buffer rather than skipping that
				// point.
				if( !math.isfinite( point.x ) || !math.isfinite( point.y ) || !math.isfinite( point.z ) )
				{
					AddMessage( "Waypoint positions must be finite world coordinates.", NodeMessageType.Error );
					return null;
				}
				buffer[ i ] = new PhysicsWaypointElement{ Position = point };
			}
			return new BufferDataValue[]{ new BufferValue<PhysicsWaypointElement>( buffer ) };
		}
	}
	[ Serializable, NodeMenuItem( "Data/PickUp" ) ]
	public sealed class PickUpDataNode : MechanicsDataNode< PickUpSettings >
	{
		[ Input( name = "Bounds" ) ] public CraftInstance Source;
		[ Input, ShowAsDrawer ] public float SurfaceOffset = 0.005f;

		/// <summary>
		/// Scans the edges leaving the Value port and raises a warning if any AddComponentNode
		/// consumer targets only one world. The first such consumer is enough.
		/// </summary>
		protected override bool Process()
		{
			bool missingServerCreation = false;
			foreach( var edge in GetPort( "Value", null ).GetEdges() )
				if( edge.inputNode is AddComponentNode add && add.World != DORVILINComponentWorld.Both )
				{
					missingServerCreation = true;
					break;
				}
			AddStateMessage( "PickUp needs AddComponent in Both worlds for server pickup and client previews.",
				missingServerCreation, NodeMessageType.Warning );
			return base.Process();
		}

		protected override ComponentDataValue[] CreateComponents()
		{
			// Both the Bounds input and its CraftObj must be set.
			if( Source?.CraftObj == null )
			{
				AddMessage( "Connect Bounds to the CraftObject being picked up.", NodeMessageType.Error );
				return null;
			}
			if( !math.isfinite( SurfaceOffset ) || SurfaceOffset < 0 )
			{
				AddMessage( "Surface offset must be finite and non-negative.", NodeMessageType.Error );
				return null;
			}
			// Bounds are computed before AddPhysics, so the object is changed only after every
			// check has passed.
			if( !TryGetBounds( Source.CraftObj.transform, out var bounds ) )
			{
				AddMessage( "PickUp requires a renderer on the object or its children.", NodeMessageType.Error );
				return null;
			}
			Source.CraftObj.AddPhysics();
			// Along with the settings, the entity gets GrabbableTag and RaycastData state
			// components with no values set. The bounds are in the root's local space.
			return new ComponentDataValue[]{
				new StateComponent<GrabbableTag>(),
				new StateComponent<Core.Components.RaycastData>(),
				new ComponentValue<PickUpSettings>( new()
				{
					BoundsCenter = bounds.center,
					BoundsExtents = bounds.extents,
					SurfaceOffset = SurfaceOffset
				} )
			};
		}
		/// <summary>
		/// Builds one box in the root's local space around every renderer under the root, including
		/// inactive ones. Each renderer's eight local corners are moved into root space and
		/// enclosed. Returns false, with default bounds, when no renderer exists.
		/// </summary>
		static bool TryGetBounds( Transform root, out Bounds bounds )
		{
			bounds = default;
			bool found = false;
			foreach( var renderer in root.GetComponentsInChildren<Renderer>( true ) )
			{
				var local = renderer.localBounds;
				// Maps renderer-local points to world space, then into the root's local space.
				var toRoot = root.worldToLocalMatrix * renderer.localToWorldMatrix;
				for( int i = 0; i < 8; i++ )
				{
					// Bits 0, 1 and 2 of i pick the sign on x, y and z. For example, i = 5 (binary
					// 101) gives (+1, -1, +1).
					var signs = new Vector3( ( i & 1 ) == 0 ? -1 : 1, ( i & 2 ) == 0 ? -1 : 1, ( i & 4 ) == 0 ? -1 : 1 );
					var point = toRoot.MultiplyPoint3x4( local.center + Vector3.Scale( local.extents, signs ) );
					// The first corner starts a zero-size box, so the origin never leaks into the
					// result.
					if( !found ) bounds = new( point, Vector3.zero );
					else bounds.Encapsulate( point );
					found = true;
				}
			}
			return found;
		}
	}
	[ Serializable, NodeMenuItem( "Hybrid/Players/Respawn Point" ) ]
	public sealed class RespawnPointAuthoringNode : AuthoringAdapterNode< RespawnPointAuthoring >
	{
		/// <summary>
		/// Counts connected Respawn Point nodes across the graph. With two connected, each of them
		/// fails.
		/// </summary>
		protected override bool ValidateSettings()
			=> graph.nodes.Count( n => n is RespawnPointAuthoringNode && n.IsConnected ) <= 1 ||
				Fail( "Use one Respawn Point node per room." );
		/// <summary>
		/// Any RespawnPointAuthoring matches and nothing is copied, so this adapter carries no
		/// settings of its own.
		/// </summary>
		protected override bool Matches( RespawnPointAuthoring authoring ) => true;
		protected override void CopyTo( RespawnPointAuthoring authoring ) { }
	}
}
