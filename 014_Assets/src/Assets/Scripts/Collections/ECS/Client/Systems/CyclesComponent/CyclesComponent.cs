/*
 * Declares an attribute that may be applied only to struct types.
 */
using System;
using Unity.Entities;

[AttributeUsage(AttributeTargets.Struct)]
public class CyclesComponentAttribute : Attribute { }
