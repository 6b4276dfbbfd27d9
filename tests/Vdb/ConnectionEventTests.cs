using System.Collections.Generic;
using Havok.Vdb;
using Xunit;

namespace DORVILIN.Tests.Vdb
{
    public class ConnectionEventTests
    {
        [Fact]
        public unsafe void OnlyTheApplicationConnectionRaisesClientAndObjectHandlerEvents()
        {
            using (var client = new Client())
            {
                var events = new List<string>();
                client.Connecting.Event += (sender, info) => events.Add("connecting " + info.Name);
                client.Connected.Event += (sender, info) => { Assert.Same(client, sender); Assert.Equal(ConnectionType.Network, info.Type); events.Add("connected " + info.Name); };
                client.Disconnected.Event += (sender, info) => events.Add("disconnected " + info.Name);
                // The process and setup handlers react to the object handler's signal beside the test's own receiver.
                Assert.NotNull(client.ProcessHandler);
                Assert.NotNull(client.SetupHandler);
                client.ObjectHandler.OnCanTweakObjectsChanged += (sender, canTweak) => { Assert.Same(client.ObjectHandler, sender); events.Add("can tweak " + canTweak); };
                hkVdbConnection* connection = hkMemHeap.New<hkVdbConnection>();
                connection->m_type = (int)ConnectionType.Network;
                // The name is stored as UTF-8 on the native heap, the form the native connection
                // holds.
                connection->m_name = hkMemHeap.Utf8("localhost:25001");

                // A remote-use connection raises no Client events at all.
                client.m_client->connect(hkVdbConnectionUse.Enum.USE_REMOTE, connection);
                Assert.Empty(events);

                client.m_client->connect(hkVdbConnectionUse.Enum.APPLICATION, connection);
                // Connecting APPLICATION to null drops the application connection, and the
                // disconnect event still reports the previous connection's name.
                client.m_client->connect(hkVdbConnectionUse.Enum.APPLICATION, null);
                // The object handler signals "can tweak False" between connected and disconnected.
                Assert.Equal(new[] { "connecting localhost:25001", "connected localhost:25001", "can tweak False", "disconnected localhost:25001" }, events);

                // Disposed, the Client has taken its receivers off its native client (kept alive here by a reference of the test's own):
                // a connection opened there reaches none of them.
                client.m_client->addReference();
                client.Dispose();
                client.m_client->connect(hkVdbConnectionUse.Enum.APPLICATION, connection);
                // Still four: nothing was added after Dispose.
                Assert.Equal(4, events.Count);
                client.m_client->removeReference();
            }
        }
    }
}
