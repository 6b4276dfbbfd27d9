/*
 * Enableable tag component: systems can switch it on or off per entity without adding or removing
 * it.
 */
using Unity.Entities;

namespace DORVILIN.NetCode
{
    public struct LeftClickStateTag : IComponentData, IEnableableComponent { }
}
