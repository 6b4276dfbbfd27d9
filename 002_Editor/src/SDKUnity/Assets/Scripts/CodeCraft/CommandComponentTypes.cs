/*
 * Builds a cached, name-sorted list of the component types that the wire codec knows. The list
 * comes from scanning two assemblies for non-generic value types marked
 * DORVILINSerializableStruct. Each type's id is read by calling the generic
 * ComponentCodecs.GetTypeId through reflection, and types with id 0 are dropped. While the codec
 * is not ready, All returns an empty array without caching and logs an error once. The list is
 * built on the first access after the codec is ready, and Find searches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DORVILIN.Mechanics.Components;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Entities;
using UnityEngine;

namespace DORVILIN.CodeCraft
{
    public sealed class CommandComponentType
    {
        public readonly uint Id;
        public readonly Type Type;
        public readonly bool IsBuffer;
        public readonly bool IsEnableable;
        /// <summary>
        /// The ordinal prefix with its trailing dot admits sub-namespaces but not a namespace such
        /// as DORVILIN.Mechanics.ComponentsExtra.
        /// </summary>
        public bool IsUserSelectable => Type.Assembly == typeof(RotateAroundAxis).Assembly &&
            (Type.Namespace == "DORVILIN.Mechanics.Components" || Type.Namespace?.StartsWith("DORVILIN.Mechanics.Components.", StringComparison.Ordinal) == true);

        public CommandComponentType(uint id, Type type)
        {
            Id = id;
            Type = type;
            // Buffer and enableable flags come from the Entities marker interfaces the type
            // implements.
            IsBuffer = typeof(IBufferElementData).IsAssignableFrom(type);
            IsEnableable = typeof(IEnableableComponent).IsAssignableFrom(type);
        }
    }

    public static class CommandComponentTypes
    {
        static List<CommandComponentType> _types;
        static bool _reportedUnavailable;

        public static IReadOnlyList<CommandComponentType> All
        {
            get
            {
                if (!ComponentCodecs.IsReady)
                {
                    if (!_reportedUnavailable) Debug.LogError("Wire codec is unavailable. Install a complete SDK with its exported codec.");
                    _reportedUnavailable = true;
                    return Array.Empty<CommandComponentType>();
                }
                // Clearing the flag lets the error be logged again if the codec later becomes
                // unavailable.
                _reportedUnavailable = false;
                if (_types != null) return _types;
                _types = new List<CommandComponentType>();
                var method = typeof(ComponentCodecs).GetMethod(nameof(ComponentCodecs.GetTypeId));
                foreach (var type in new[] { typeof(RotateAroundAxis).Assembly, typeof(GraphProgram).Assembly }.SelectMany(a => a.GetTypes()).Where(t => t.IsValueType && !t.IsGenericType))
                {
                    if (!Attribute.IsDefined(type, typeof(DORVILINSerializableStructAttribute))) continue;
                    // GetTypeId is generic, so it is bound to each scanned type and invoked
                    // statically.
                    uint id = (uint)method.MakeGenericMethod(type).Invoke(null, null);
                    // An id of 0 means the codec has no entry for the type.
                    if (id != 0) _types.Add(new CommandComponentType(id, type));
                }
                // Ordinal full-name sorting gives an order that does not depend on reflection
                // order.
                _types.Sort((a, b) => string.CompareOrdinal(a.Type.FullName, b.Type.FullName));
                return _types;
            }
        }

        /// <summary>
        /// Linear search that builds the list on first use; it returns null when nothing matches or
        /// the codec is not ready.
        /// </summary>
        public static CommandComponentType Find(uint id) => All.FirstOrDefault(t => t.Id == id);
        public static CommandComponentType Find(Type type) => All.FirstOrDefault(t => t.Type == type);
    }
}
