/*
 * Graph nodes here turn component and buffer data into entity commands for a GraphBaker. Each
 * ComponentCommandNode subclass fixes one opcode. Its Value port either pulls an array from a
 * single connected source, which can supply a set chosen for that opcode, or stays unconnected so
 * the inspector TypeId is used instead. TryPrepareCommands checks the codec, target and world,
 * then checks each value against the registry, the opcode and the target's physics flag, producing
 * (type, value) pairs. Emit writes one such pair to the baker. ComponentValue subclasses hold
 * typed data and accept only their own opcodes.
 */
using System;
using System.Linq;
using GraphProcessor;
using DORVILIN.Mechanics.Components;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    /// <summary>
    /// Base for every component and buffer command node; subclasses differ only in Opcode, colour
    /// and, for Set Enabled, the Enabled flag.
    /// </summary>
    public abstract class ComponentCommandNode : BaseDORVILINNode
    {
        /// <summary>
        /// Passed unchanged into every emitted command; TryPrepareCommands rejects values below
        /// Server or above Both.
        /// </summary>
        public DORVILINComponentWorld World = DORVILINComponentWorld.Client;
        [Input] public ConditionalLink Exec;
        [Output(allowMultiple = false)] public ConditionalLink Next;
        [Input] public CraftInstance Target;
        /// <summary>
        /// Not saved with the graph: PullValue refills it on each pull, and it is null when the
        /// port has zero or several edges.
        /// </summary>
        [NonSerialized, Input(allowMultiple = false)] public ComponentValue[] Value;
        /// <summary>
        /// Used only when nothing is connected to Value; it is looked up in CommandComponentTypes
        /// by id.
        /// </summary>
        [HideInInspector] public uint TypeId;
        public abstract GraphOpcode Opcode { get; }
        /// <summary>
        /// A missing port makes the null-conditional yield null, and null &gt; 0 is false, so an
        /// absent port counts as unconnected.
        /// </summary>
        public bool HasValueConnection =>
            GetPort(nameof(Value), null)?.GetEdges().Count > 0;

        /// <summary>
        /// Base nodes send false into the type-only instruction built by Emit; only
        /// SetComponentEnabledNode overrides it.
        /// </summary>
        public virtual bool Enabled => false;

        /// <summary>
        /// With exactly one edge, the edge's pass-through array is taken. If that edge comes from
        /// another node's Value output and that node is an ICommandComponentSource, the source is
        /// asked for the opcode-specific set instead. The result is a shallow copy: the entries are
        /// shared, but later changes to the source's array slots do not reach this node.
        /// </summary>
        [CustomPortInput(nameof(Value), typeof(ComponentValue[]), true)]
        public void PullValue(System.Collections.Generic.List<GraphProcessor.SerializableEdge> edges)
        {
            var values = edges.Count == 1
                ? edges[0].passThroughBuffer as ComponentValue[]
                : null;
            if (edges.Count == 1 &&
                edges[0].outputFieldName == nameof(Value) &&
                edges[0].outputNode is ICommandComponentSource source)
                values = source.GetComponents(Opcode);
            Value = values == null ? null : (ComponentValue[])values.Clone();
        }
        /// <summary>
        /// Buffer opcodes need buffer types, Add/Set need non-buffer types, and SetEnabled needs
        /// enableable ones. Remove and Require fall to the default and take any type. For example,
        /// ClearBuffer given a plain component type returns false.
        /// </summary>
        public bool AcceptsType(CommandComponentType type)
        {
            switch (Opcode)
            {
                case GraphOpcode.AddBuffer:
                case GraphOpcode.ReplaceBuffer:
                case GraphOpcode.ClearBuffer:
                    return type.IsBuffer;
                case GraphOpcode.AddComponent:
                case GraphOpcode.SetComponent:
                    return !type.IsBuffer;
                case GraphOpcode.SetEnabled:
                    return type.IsEnableable;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Forwards the incoming link to Next and runs the full validation so that errors show on
        /// the node; the prepared commands are discarded here.
        /// </summary>
        protected override bool Process()
        {
            Next = Exec;
            return TryPrepareCommands(out _);
        }

        /// <summary>
        /// A connected port must carry exactly one non-null value, whose Type is looked up.
        /// Otherwise TypeId is looked up. Both failure paths report an error and return null.
        /// </summary>
        public CommandComponentType ResolveType()
        {
            if (HasValueConnection)
            {
                if (Value == null || Value.Length != 1 || Value[0] == null)
                {
                    Fail("Expected exactly one component value.");
                    return null;
                }
            }

            var type = HasValueConnection ? CommandComponentTypes.Find(Value[0].Type)
                                          : CommandComponentTypes.Find(TypeId);
            if (type == null)
            {
                Fail("Select a registered component or connect its data.");
            }
            return type;
        }

        /// <summary>
        /// The list is created first so that the out value is never null. If a later entry fails,
        /// entries already added stay in the list, but the method returns false.
        /// </summary>
        internal bool TryPrepareCommands(out System.Collections.Generic.List<(CommandComponentType, ComponentValue)> commands)
        {
            commands = new System.Collections.Generic.List<(CommandComponentType, ComponentValue)>();
            if (!DORVILIN.Serialization.Wire.Generated.ComponentCodecs.IsReady)
                return Fail("Wire codec is unavailable. Install a complete SDK with its exported codec.");
            if (Target == null || Target.InstanceID == 0)
                return Fail("Target must be connected to CraftObject.");
            // Any World value below Server or above Both fails here, including integers cast into
            // the enum.
            if (World < DORVILINComponentWorld.Server || World > DORVILINComponentWorld.Both)
                return Fail("Invalid command world.");

            // Manual path: one command with a null value, limited to user-selectable types.
            if (!HasValueConnection)
            {
                var manual = ResolveType();
                if (manual == null) return false;
                if (!manual.IsUserSelectable) return Fail("Core components must be supplied by a logic node.");
                if (!ValidateValue(manual, null)) return false;
                commands.Add((manual, null));
                return true;
            }
            if (Value == null || Value.Length == 0) return Fail("Connected component set is empty.");

            // Duplicates are detected by registered Id, so two values whose types resolve to the
            // same Id are rejected.
            var byType = new System.Collections.Generic.HashSet<uint>();
            foreach (var component in Value)
            {
                if (component == null) return Fail("Component set contains a null entry.");
                var type = CommandComponentTypes.Find(component.Type);
                if (type == null)
                    return Fail($"Component set contains an unregistered type: {component.Type}");
                if (!byType.Add(type.Id))
                    return Fail($"Component set contains a duplicate type: {component.Type}");
                // Together, the two checks below force HasData to equal the negation of stateOnly.
                // A data-less StateComponent of a non-state-only type fails, and so does a
                // ComponentValue of a state-only type.
                bool stateOnly = DORVILIN.Serialization.Wire.Generated.ComponentCodecs.IsStateOnly(type.Id);
                if (!component.HasData && !stateOnly)
                    return Fail($"A type without data must be registered as state-only: {component.Type}");
                if (stateOnly && component.HasData)
                    return Fail($"Use StateComponent<T> for state-only types: {component.Type}");
                // SetComponent skips state-only entries instead of failing, because ValidateValue
                // would reject them for this opcode.
                if (Opcode == GraphOpcode.SetComponent && stateOnly)
                    continue;
                if (!ValidateValue(type, component)) return false;
                commands.Add((type, component));
            }
            return true;
        }

        /// <summary>
        /// value is null on the manual path. Because of that, SetComponent and ReplaceBuffer always
        /// fail there with "Connect component data."
        /// </summary>
        private bool ValidateValue(CommandComponentType type, ComponentValue value)
        {
            if (!AcceptsType(type)) return Fail("Type does not match this command.");
            // Removing or requiring a component never triggers the transform/physics compatibility
            // checks; every other opcode does.
            if (Opcode != GraphOpcode.RemoveComponent && Opcode != GraphOpcode.RequireComponent)
            {
                if (Target.IsPhysics && typeof(ITransformMotionComponent).IsAssignableFrom(type.Type))
                    return Fail($"{type.Type.Name} writes transforms directly and cannot be used on IsPhysics targets.");
                if (typeof(IPhysicsMotionComponent).IsAssignableFrom(type.Type) && !Target.IsPhysics)
                    return Fail($"{type.Type.Name} requires an IsPhysics target with Predicted ghost mode.");
            }
            if (value != null && !value.HasData &&
                !DORVILIN.Serialization.Wire.Generated.ComponentCodecs.IsStateOnly(type.Id))
                return Fail("StateComponent requires a registered state-only type.");
            if ((Opcode == GraphOpcode.SetComponent ||
                 Opcode == GraphOpcode.ReplaceBuffer) && value == null)
                return Fail("Connect component data.");
            if (Opcode == GraphOpcode.SetComponent &&
                DORVILIN.Serialization.Wire.Generated.ComponentCodecs.IsStateOnly(type.Id))
                return Fail("State-only types have no data to set.");
            return true;
        }

        /// <summary>
        /// Posts an error on the node and returns false, so callers can write return Fail(...).
        /// </summary>
        private bool Fail(string message)
        {
            AddMessage(message, GraphProcessor.NodeMessageType.Error);
            return false;
        }

        /// <summary>
        /// Resolves the target entity from the baker by instance id and throws if CraftObject never
        /// registered it. Add, Set, AddBuffer and ReplaceBuffer with a value delegate to the
        /// value's own Emit. Every other case, such as Remove with a value or manual Add with null,
        /// emits a type-only instruction carrying Enabled and World.
        /// </summary>
        internal void Emit(GraphBaker baker,
                           DORVILIN.Core.Components.ActionOverrideEvent action,
                           CommandComponentType type,
                           ComponentValue value)
        {
            var entity = baker.GetEntity(Target.InstanceID);
            if (entity == Entity.Null)
                throw new InvalidOperationException("Command target was not registered by CraftObject.");

            bool hasPayload = Opcode == GraphOpcode.AddComponent ||
                              Opcode == GraphOpcode.SetComponent ||
                              Opcode == GraphOpcode.ReplaceBuffer ||
                              Opcode == GraphOpcode.AddBuffer;
            if (value != null && hasPayload)
                value.Emit(baker, entity, action, Opcode, World);
            else baker.AddCommand(entity, action, GraphInstruction.ForType(
                Opcode, type.Id, Enabled, World));
        }

        /// <summary>
        /// The port label is the connected data node's component type name, else the set's name,
        /// else "Value". The displayed type narrows to buffer or component data arrays by opcode,
        /// and a single edge is enforced.
        /// </summary>
        [CustomPortBehavior(nameof(Value))]
        public System.Collections.Generic.IEnumerable<GraphProcessor.PortData> ValuePort(
            System.Collections.Generic.List<GraphProcessor.SerializableEdge> edges)
        {
            var source = edges.Count == 1 ? edges[0].outputNode : null;
            yield return new GraphProcessor.PortData
            {
                displayName = (source as ICommandDataNode)?.ComponentType.Name ??
                              (source as ICommandComponentSetNode)?.ComponentSetName ?? nameof(Value),
                displayType = Opcode == GraphOpcode.AddBuffer ||
                              Opcode == GraphOpcode.ReplaceBuffer ||
                              Opcode == GraphOpcode.ClearBuffer
                    ? typeof(BufferDataValue[])
                    : Opcode == GraphOpcode.AddComponent ||
                      Opcode == GraphOpcode.SetComponent
                        ? typeof(ComponentDataValue[])
                        : typeof(ComponentValue[]),
                acceptMultipleEdges = false,
            };
        }
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Components/Add")]
    public sealed class AddComponentNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.AddComponent;
        public override Color color => Color.cornflowerBlue;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Components/Set")]
    public sealed class SetComponentNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.SetComponent;
        public override Color color => Color.blue;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Components/Remove")]
    public sealed class RemoveComponentNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.RemoveComponent;
        public override Color color => Color.darkBlue;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Components/Require")]
    public sealed class RequireComponentNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.RequireComponent;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Components/Set Enabled")]
    public sealed class SetComponentEnabledNode : ComponentCommandNode
    {
        /// <summary>
        /// Feeds Enabled, which Emit places in the SetEnabled instruction.
        /// </summary>
        public bool IsEnabled = true;
        public override bool Enabled => IsEnabled;
        public override GraphOpcode Opcode => GraphOpcode.SetEnabled;
        public override Color color => Color.steelBlue;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Buffers/Add")]
    public sealed class AddBufferNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.AddBuffer;
        public override Color color => Color.purple;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Buffers/Replace")]
    public sealed class ReplaceBufferNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.ReplaceBuffer;
        public override Color color => Color.mediumPurple;
    }

    [Serializable, GraphProcessor.NodeMenuItem("Commands/Buffers/Clear")]
    public sealed class ClearBufferNode : ComponentCommandNode
    {
        public override GraphOpcode Opcode => GraphOpcode.ClearBuffer;
        public override Color color => Color.rebeccaPurple;
    }

    /// <summary>
    /// Process fills Value from CreateComponents. Command nodes then call GetComponents with their
    /// opcode and receive either that array or a filtered copy.
    /// </summary>
    public abstract class ComponentSetNode<TValue> : BaseDORVILINNode, ICommandComponentSetNode,
        ICommandComponentSource where TValue : ComponentValue
    {
        [NonSerialized, Output] public TValue[] Value;
        protected abstract TValue[] CreateComponents();
        public virtual string ComponentSetName => name;
        public override string EditorNodeTitleIconName => "BufferNode";
        public override Color color => Color.darkMagenta;

        /// <summary>
        /// Opcodes outside the eight listed throw ArgumentOutOfRangeException.
        /// </summary>
        public ComponentValue[] GetComponents(GraphOpcode opcode) => opcode switch
        {
            GraphOpcode.AddComponent => CreateAddComponents(),
            GraphOpcode.SetComponent => CreateSetComponents(),
            GraphOpcode.RemoveComponent => CreateRemoveComponents(),
            GraphOpcode.SetEnabled => CreateEnabledComponents(),
            GraphOpcode.RequireComponent => CreateRequiredComponents(),
            GraphOpcode.AddBuffer => CreateAddBuffers(),
            GraphOpcode.ReplaceBuffer => CreateReplaceBuffers(),
            GraphOpcode.ClearBuffer => CreateClearBuffers(),
            _ => throw new ArgumentOutOfRangeException(nameof(opcode), opcode, null),
        };

        protected virtual ComponentValue[] CreateAddComponents() => Value;
        /// <summary>
        /// Drops data-less entries but keeps nulls, so TryPrepareCommands still reports a null
        /// entry.
        /// </summary>
        protected virtual ComponentValue[] CreateSetComponents() =>
            Value?.Where(value => value == null || value.HasData).ToArray();
        protected virtual ComponentValue[] CreateRemoveComponents() => Value;
        /// <summary>
        /// Keeps only entries whose type implements IEnableableComponent, plus nulls.
        /// </summary>
        protected virtual ComponentValue[] CreateEnabledComponents() =>
            Value?.Where(value => value == null ||
                typeof(IEnableableComponent).IsAssignableFrom(value.Type)).ToArray();
        protected virtual ComponentValue[] CreateRequiredComponents() => Value;
        protected virtual ComponentValue[] CreateAddBuffers() => Value;
        protected virtual ComponentValue[] CreateReplaceBuffers() => Value;
        protected virtual ComponentValue[] CreateClearBuffers() => Value;

        /// <summary>
        /// A null or empty set makes the node's processing report failure.
        /// </summary>
        protected override bool Process()
        {
            Value = CreateComponents();
            return Value != null && Value.Length != 0;
        }
    }

    public abstract class ComponentSetNode : ComponentSetNode<ComponentValue> { }

    /// <summary>
    /// Emits a single RotateAroundAxis value built from the two inputs. Axis defaults to up, and
    /// Speed defaults to 0.
    /// </summary>
    [Serializable, GraphProcessor.NodeMenuItem("Data/RotateAroundAxis")]
    public sealed class RotateAroundAxisDataNode :
        MechanicsDataNode<DORVILIN.Mechanics.Components.RotateAroundAxis>
    {
        [Input, ShowAsDrawer] public Vector3 Axis = Vector3.up;
        [Input, ShowAsDrawer] public float Speed;

        protected override ComponentDataValue[] CreateComponents() =>
            new ComponentDataValue[]
            {
                new ComponentValue<DORVILIN.Mechanics.Components.RotateAroundAxis>(
                    new DORVILIN.Mechanics.Components.RotateAroundAxis
                    {
                        Axis = Axis,
                        Speed = Speed,
                    }),
            };
    }

    /// <summary>
    /// Type is the key used for registry lookups. HasData false marks the value as a state-only
    /// marker with no payload.
    /// </summary>
    public abstract class ComponentValue
    {
        public abstract Type Type { get; }
        public abstract void Emit(GraphBaker baker,
                                  Entity target,
                                  in DORVILIN.Core.Components.ActionOverrideEvent action,
                                  GraphOpcode opcode,
                                  DORVILINComponentWorld world);
        public virtual bool HasData => true;
    }

    /// <summary>
    /// Marker bases used by ValuePort to show component-data or buffer-data arrays.
    /// </summary>
    public abstract class ComponentDataValue : ComponentValue { }
    public abstract class BufferDataValue : ComponentValue { }

    /// <summary>
    /// Carries no data, so only AddComponent is allowed. It emits a type-only instruction using the
    /// codec's id for T, with the enabled flag false.
    /// </summary>
    public sealed class StateComponent<T> : ComponentDataValue where T : unmanaged, IComponentData
    {
        public override Type Type => typeof(T);
        public override bool HasData => false;

        public override void Emit(GraphBaker baker, Entity target,
            in DORVILIN.Core.Components.ActionOverrideEvent action, GraphOpcode opcode,
            DORVILINComponentWorld world)
        {
            if (opcode != GraphOpcode.AddComponent)
                throw new InvalidOperationException("State component has no writable data.");
            baker.AddCommand(target, action, GraphInstruction.ForType(
                opcode, DORVILIN.Serialization.Wire.Generated.ComponentCodecs.GetTypeId<T>(),
                false, world));
        }
    }

    /// <summary>
    /// Writes Value through the baker's AddComponent or SetComponent; any other opcode throws.
    /// </summary>
    public sealed class ComponentValue<T> : ComponentDataValue where T : unmanaged, IComponentData
    {
        public T Value;
        public ComponentValue(T value) => Value = value;
        public override Type Type => typeof(T);

        public override void Emit(GraphBaker baker, Entity target,
            in DORVILIN.Core.Components.ActionOverrideEvent action, GraphOpcode opcode,
            DORVILINComponentWorld world)
        {
            switch (opcode)
            {
                case GraphOpcode.AddComponent: baker.AddComponent(target, action, Value, world); break;
                case GraphOpcode.SetComponent: baker.SetComponent(target, action, Value, world); break;
                default: throw new InvalidOperationException("Component value requires AddComponent or SetComponent.");
            }
        }
    }

    /// <summary>
    /// Writes the whole Values array through AddBuffer or ReplaceBuffer; any other opcode throws.
    /// </summary>
    public sealed class BufferValue<T> : BufferDataValue where T : unmanaged, IBufferElementData
    {
        public T[] Values;
        public BufferValue(T[] values) => Values = values;
        public override Type Type => typeof(T);

        public override void Emit(GraphBaker baker, Entity target,
            in DORVILIN.Core.Components.ActionOverrideEvent action, GraphOpcode opcode,
            DORVILINComponentWorld world)
        {
            switch (opcode)
            {
                case GraphOpcode.AddBuffer: baker.AddBuffer(target, action, Values, world); break;
                case GraphOpcode.ReplaceBuffer: baker.ReplaceBuffer(target, action, Values, world); break;
                default: throw new InvalidOperationException("Buffer value requires AddBuffer or ReplaceBuffer.");
            }
        }
    }

    /// <summary>
    /// Identifies a target by the CraftObject's instance id, captured when the instance is
    /// constructed. Source is not serialized, so IsPhysics reads false whenever Source is null.
    /// </summary>
    [Serializable]
    public class CraftInstance
    {
        public CraftObject CraftObj;
        public int InstanceID;
        [NonSerialized] public CodeCraftNode Source;
        public bool IsPhysics => Source != null && Source.IsPhysics;
        public CraftInstance(CraftObject marker)
        {
            CraftObj = marker;
            InstanceID = marker.GetInstanceID();
        }
    }
}
