/*
 * An RPC carrying a sender's network id and a short command text.
 */
using Unity.Collections;
using Unity.NetCode;

namespace DORVILIN.Components
{
    public struct PlayerCommandRpc : IRpcCommand
    {
        public int SenderNetworkId;
        public FixedString128Bytes Text;
    }
}
