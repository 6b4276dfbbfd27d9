using System.Collections.Generic;
using Havok.Vdb;
using Xunit;

namespace DORVILIN.Tests.Vdb
{
    public class ConnectionEventTests
    {
        [Fact]
        public unsafe void OnlyTheApplicationConnectionRaisesClientEvents()
        {
            using (var client = new Client())
            {
                var connected = new List<ConnectionInfo>();
                client.Connected.Event += (sender, info) => { Assert.Same(client, sender); connected.Add(info); };
                hkVdbConnection* connection = hkMemHeap.New<hkVdbConnection>();
                connection->m_type = (int)ConnectionType.Network;
                connection->m_name = hkMemHeap.Utf8("127.0.0.1:25001");

                Module1.RaiseConnected(client.m_signaler, client.m_client, hkVdbConnectionUse.Enum.USE_REMOTE, connection);
                Assert.Empty(connected);

                Module1.RaiseConnected(client.m_signaler, client.m_client, hkVdbConnectionUse.Enum.APPLICATION, connection);
                ConnectionInfo info = Assert.Single(connected);
                Assert.Equal(ConnectionType.Network, info.Type);
                Assert.Equal("127.0.0.1:25001", info.Name);
            }
        }
    }
}
