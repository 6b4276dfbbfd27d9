/*
 * Holds a read-only lookup of GhostInstance components that a system creates once in
 * OnSystemCreate and must refresh through OnSystemUpdate on each update before reading it.
 */
using Unity.Collections;
using Unity.Entities;
using Unity.NetCode;

namespace DORVILIN.Systems
{
    public struct FirstPersonCharacterUpdateContext
    {
        [ReadOnly]
        public ComponentLookup<GhostInstance> GhostLookup;

        public void OnSystemCreate(ref SystemState state)
        {
            GhostLookup = state.GetComponentLookup<GhostInstance>(true);
        }

        public void OnSystemUpdate(ref SystemState state)
        {
            GhostLookup.Update(ref state);
        }
    }
}
