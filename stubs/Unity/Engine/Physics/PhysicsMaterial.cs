// Stand-in for Unity's PhysicsMaterial asset (held by reference; no simulation reads it).
namespace UnityEngine
{
    public class PhysicsMaterial : Object { }
}
