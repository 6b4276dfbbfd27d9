// Stand-in for the NodeGraphProcessor fork (GraphProcessor): graphs of nodes whose [Input]/[Output] fields become ports joined by edges.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace GraphProcessor
{
    public enum NodeMessageType { Error, Warning }
    public enum NodeMessageImportance { High }

    [AttributeUsage(AttributeTargets.Field)]
    public class InputAttribute : Attribute
    {
        public string name;
        public bool allowMultiple = false;
        public InputAttribute(string name = null, bool allowMultiple = false) { this.name = name; this.allowMultiple = allowMultiple; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class OutputAttribute : Attribute
    {
        public string name;
        public bool allowMultiple = true;
        public OutputAttribute(string name = null, bool allowMultiple = true) { this.name = name; this.allowMultiple = allowMultiple; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class ShowAsDrawer : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class NodeMenuItemAttribute : Attribute
    {
        /// <summary>
        /// The menu title is dropped here, unlike NodeGraphProcessor's attribute, which keeps it in
        /// its menuTitle field for the node creation menu.
        /// </summary>
        public NodeMenuItemAttribute(string menuTitle = null) { }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CustomPortBehaviorAttribute : Attribute
    {
        public string fieldName;
        public CustomPortBehaviorAttribute(string fieldName) { this.fieldName = fieldName; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class CustomPortIOAttribute : Attribute
    {
        public string fieldName;
        public bool allowMultiple, input;
        public CustomPortIOAttribute(string fieldName, bool input) { this.fieldName = fieldName; this.input = input; }
    }

    public class CustomPortInputAttribute : CustomPortIOAttribute
    {
        /// <summary>
        /// inputType and allowCast are ignored in this stub, unlike the GraphProcessor attribute,
        /// which stores both alongside the field name.
        /// </summary>
        public CustomPortInputAttribute(string fieldName, Type inputType, bool allowCast = true) : base(fieldName, true) { }
    }

    public class CustomPortOutputAttribute : CustomPortIOAttribute
    {
        public CustomPortOutputAttribute(string fieldName, Type outputType, bool allowCast = true) : base(fieldName, false) { }
    }

    public class PortData
    {
        public string identifier, displayName;
        public Type displayType;
        public bool acceptMultipleEdges;
    }

    public class NodePort
    {
        public string fieldName;
        public BaseNode owner;
        public FieldInfo fieldInfo;
        public PortData portData;
        internal MethodInfo customIO;
        readonly List<SerializableEdge> edges = new List<SerializableEdge>();

        public List<SerializableEdge> GetEdges() => edges;
        internal void Add(SerializableEdge e) { if (!edges.Contains(e)) edges.Add(e); }

        internal void PullData()
        {
            if (customIO != null) { customIO.Invoke(owner, new object[] { edges }); return; }
            if (edges.Count == 0) return;
            var v = edges[0].passThroughBuffer;
            if (v == null ? !fieldInfo.FieldType.IsValueType : fieldInfo.FieldType.IsInstanceOfType(v)) fieldInfo.SetValue(owner, v);
        }

        internal void PushData()
        {
            if (customIO != null) { customIO.Invoke(owner, new object[] { edges }); return; }
            var v = fieldInfo.GetValue(owner);
            foreach (var e in edges) e.passThroughBuffer = v;
        }
    }

    public class NodePortContainer : List<NodePort>
    {
        public void PullDatas() { foreach (var p in this) p.PullData(); }
        public void PushDatas() { foreach (var p in this) p.PushData(); }
    }

    [Serializable]
    public abstract class BaseNode
    {
        public string GUID = Guid.NewGuid().ToString();
        [NonSerialized] public BaseGraph graph;
        [NonSerialized] public readonly NodePortContainer inputPorts = new NodePortContainer(), outputPorts = new NodePortContainer();
        [NonSerialized] readonly List<(string message, NodeMessageType type)> messages = new List<(string, NodeMessageType)>();

        public virtual string name => GetType().Name;
        public virtual Color color => Color.clear;
        public bool IsConnected => inputPorts.Concat(outputPorts).Any(p => p.GetEdges().Count > 0);

        public virtual void OnViewInitialized() { }
        protected virtual bool Process() => true;

        // Pulls each input port from its edges, runs Process, then pushes each output port onto its edges.
        public bool OnProcess()
        {
            inputPorts.PullDatas();
            bool ok = Process();
            outputPorts.PushDatas();
            return ok;
        }

        public void Initialize(BaseGraph graph)
        {
            this.graph = graph;
            inputPorts.Clear();
            outputPorts.Clear();
            var methods = GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var f in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                var ia = f.GetCustomAttribute<InputAttribute>();
                var oa = f.GetCustomAttribute<OutputAttribute>();
                if (ia == null && oa == null) continue;
                bool input = ia != null;
                var io = methods.FirstOrDefault(m => m.GetCustomAttribute<CustomPortIOAttribute>() is { } a && a.fieldName == f.Name && a.input == input);
                var behavior = methods.FirstOrDefault(m => m.GetCustomAttribute<CustomPortBehaviorAttribute>()?.fieldName == f.Name);
                var datas = behavior != null
                    ? ((IEnumerable<PortData>)behavior.Invoke(this, new object[] { new List<SerializableEdge>() })).ToList()
                    : new List<PortData> { new PortData { displayName = (input ? ia.name : oa.name) ?? f.Name, displayType = f.FieldType, acceptMultipleEdges = input ? ia.allowMultiple : oa.allowMultiple } };
                NodePortContainer ports = input ? inputPorts : outputPorts;
                foreach (var d in datas) ports.Add(new NodePort { fieldName = f.Name, owner = this, fieldInfo = f, portData = d, customIO = io });
            }
        }

        public NodePort GetPort(string fieldName, string identifier = null)
            => inputPorts.Concat(outputPorts).FirstOrDefault(p => p.fieldName == fieldName && (p.portData.identifier ?? "") == (identifier ?? ""));

        public void AddMessage(string message, NodeMessageType messageType, NodeMessageImportance importance = NodeMessageImportance.High)
        {
            if (!messages.Contains((message, messageType))) messages.Add((message, messageType));
        }

        public void RemoveMessageContains(string message) => messages.RemoveAll(m => m.message.Contains(message));
        public void ClearMessages() => messages.Clear();
    }

    [Serializable]
    public class SerializableEdge
    {
        public string GUID = Guid.NewGuid().ToString();
        public string inputNodeGUID, outputNodeGUID, inputFieldName, outputFieldName, inputPortIdentifier, outputPortIdentifier;
        [NonSerialized] public BaseNode inputNode, outputNode;
        [NonSerialized] public NodePort inputPort, outputPort;
        [NonSerialized] public object passThroughBuffer;

        public void OnBeforeSerialize()
        {
            if (inputNode != null) inputNodeGUID = inputNode.GUID;
            if (outputNode != null) outputNodeGUID = outputNode.GUID;
        }

        public void Deserialize(BaseGraph graph)
        {
            if (inputNodeGUID == null || outputNodeGUID == null) return;
            if (!graph.nodesPerGUID.TryGetValue(inputNodeGUID, out inputNode) | !graph.nodesPerGUID.TryGetValue(outputNodeGUID, out outputNode)) return;
            inputPort = inputNode.GetPort(inputFieldName, inputPortIdentifier);
            outputPort = outputNode.GetPort(outputFieldName, outputPortIdentifier);
        }
    }

    public class BaseGraph : ScriptableObject
    {
        [SerializeReference] public List<BaseNode> nodes = new List<BaseNode>();
        public List<SerializableEdge> edges = new List<SerializableEdge>();
        [NonSerialized] public Dictionary<string, BaseNode> nodesPerGUID = new Dictionary<string, BaseNode>();
        [NonSerialized] public Dictionary<string, SerializableEdge> edgesPerGUID = new Dictionary<string, SerializableEdge>();
        public GameObject linkedSceneObject;

        // Rebuilds the lookups, gives each node its ports and hangs every edge on its two ports.
        public void Deserialize()
        {
            foreach (var n in nodes)
            {
                if (n == null) continue;
                nodesPerGUID[n.GUID] = n;
                if (n.graph != this || n.inputPorts.Count == 0 && n.outputPorts.Count == 0) n.Initialize(this);
            }
            foreach (var e in edges)
            {
                if (e == null) continue;
                if (e.inputPort == null || e.outputPort == null) e.Deserialize(this);
                edgesPerGUID[e.GUID] = e;
                if (e.inputPort == null || e.outputPort == null) continue;
                e.inputPort.Add(e);
                e.outputPort.Add(e);
            }
        }
    }
}
