/*
 * Marker attributes that only store the string or byte passed to their constructor in read-only
 * properties and do no work themselves. The struct attributes tag components as tweenable and set
 * names for generated output. The method attributes give each single or group easing function a
 * byte index.
 */
using System;

namespace TweenDotsGen
{
    /// <summary>
    /// Attribute which make IComponentData be tweenable and generate additional methods
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public class TweenGenAttribute : Attribute { } 
    
    /// <summary>
    /// Attribute for setting replacer of attributes outputs
    /// </summary>
    [AttributeUsage(AttributeTargets.Struct)]
    public class TweenReplaceAttributesAttribute : Attribute
    {
        /// <summary>
        /// The string is stored as given, and nothing here checks its content.
        /// </summary>
        public string Value { get; }

        public TweenReplaceAttributesAttribute(string value)
        {
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Struct)]
    public class TweenSetNonDefaultSystemGroupAttribute : Attribute
    {
        public string Value { get; }
        public TweenSetNonDefaultSystemGroupAttribute(string value)
        {
            Value = value;
        }
    }


    [AttributeUsage(AttributeTargets.Struct)]
    public class TweenSetOwnTweenComponentAttribute : Attribute
    {
        public string Value { get; }
        public string ValueNamespace { get; }
        public bool ValueIsInsideClass {  get; }
        /// <summary>
        /// The namespace defaults to empty and ValueIsInsideClass defaults to false, so one string
        /// argument is enough.
        /// </summary>
        public TweenSetOwnTweenComponentAttribute(string value, string valueNamespace = "", bool valueIsInsideClass = false)
        {
            Value = value;
            ValueNamespace = valueNamespace;
            ValueIsInsideClass = valueIsInsideClass;
        }
    }


    /// <summary>
    /// Allowed at most once per method and not inherited, so an easing method carries at most one
    /// index.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class TweenSingleEasingGenAttribute : Attribute
    {
        /// <summary>
        /// The index is a byte, so at most 256 distinct single easing indexes can exist.
        /// </summary>
        public byte Value { get; }

        public TweenSingleEasingGenAttribute(byte value)
        {
            this.Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
    public sealed class TweenGroupEasingGenAttribute : Attribute
    {
        public byte Value { get; }
        public TweenGroupEasingGenAttribute(byte value)
        {
            this.Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Struct, Inherited = false, AllowMultiple = false)]
    public class CustomValueToTweenAttribute : Attribute//It does nothing but notify that struct must have this method
    {
    }
}
