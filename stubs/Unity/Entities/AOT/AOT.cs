// Stand-in for Unity's AOT.MonoPInvokeCallbackAttribute (marker only).
using System;
namespace AOT
{
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class MonoPInvokeCallbackAttribute : Attribute { public MonoPInvokeCallbackAttribute(Type type) { } }
}
