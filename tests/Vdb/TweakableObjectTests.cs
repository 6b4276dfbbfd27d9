using Havok.Vdb.Convert.Object;
using Xunit;

namespace Vdb.Tests
{
    public class TweakableObjectTests
    {
        [Fact]
        public unsafe void LiveObjectFollowsTheTweakerAndRawPropertiesShowInternalMembers()
        {
            hkVdbTweaker* tweaker = hkMemHeap.New<hkVdbTweaker>();
            tweaker->m_ids = (ulong*)hkMemHeap.alloc(sizeof(ulong));
            tweaker->m_objects = (hkReflect.RecordVar**)hkMemHeap.alloc(sizeof(void*));
            tweaker->m_ids[0] = 7;
            tweaker->m_objects[0] = VdbTestData.CreateBody(3.0f, 7, "wheel", 0.5f);
            tweaker->m_numObjects = 1;

            var obj = new NativeTweakableObject(7, tweaker);
            Assert.True(obj.IsAlive);
            Assert.Equal("Body", obj.TypeName);
            Assert.False(obj.Properties.ContainsKey("debugName"));
            Assert.Equal("wheel", obj.RawProperties["debugName"].Value);
            Assert.Equal(3.0f, obj.Properties["mass"].Value);

            tweaker->m_numObjects = 0;
            tweaker->m_frame++;
            Assert.False(obj.IsAlive);
            Assert.Empty(obj.Properties);
        }
    }
}
