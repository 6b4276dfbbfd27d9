/*
 * Method-only Unity property attribute that keeps the name passed to its constructor in a readonly
 * field.
 */
using System;
using UnityEngine;

/// <summary>
/// ButtonAttribute
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ButtonAttribute : PropertyAttribute
{
    public readonly string MethodName;

    public ButtonAttribute(string name)
    {
        MethodName = name;
    }
}
