/*
 * Method-only Unity property attribute whose method name is fixed by the constructor, while the
 * Label and LabelMemberName strings stay null unless set through their initializers.
 */
using System;
using UnityEngine;

namespace DORVILIN.Editor.Attributes
{
    /// <summary>
    /// NamedButtonAttribute
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class NamedButtonAttribute : PropertyAttribute
    {
        public string MethodName { get; }

        public string Label { get; set; }
        public string LabelMemberName { get; set; }

        public NamedButtonAttribute(string methodName)
        {
            MethodName = methodName;
        }
    }
}
