using System.Linq;
using Havok.Vdb;
using Havok.Vdb.Convert.Object;
using Xunit;

namespace Vdb.Tests
{
    public class ReflectedObjectTests
    {
        [Fact]
        public unsafe void PropertiesHideInternalMembersThatRawPropertiesShow()
        {
            hkReflect.RecordVar* body = VdbTestData.CreateBody(2.5f, 42, "crate", 0.75f);
            NativeReadOnlyObject obj = PooledObject.Create(body);

            Assert.Equal("Body", obj.TypeName);
            Assert.Equal(new[] { "mass", "id", "shape" }, obj.Properties.Select(p => p.Key));
            Assert.Equal(new[] { "mass", "id", "debugName", "shape" }, obj.RawProperties.Keys);
            Assert.False(obj.Properties.ContainsKey("debugName"));
            Assert.Equal("crate", obj.RawProperties["debugName"].Value);
            Assert.Equal(42L, obj.Properties["id"].Value);

            var shape = (Object)obj.Properties["shape"].Value;
            Assert.Equal("Shape", shape.TypeName);
            Assert.Equal(0.75f, shape.Properties["radius"].Value);
        }

        [Fact]
        public unsafe void MarkDisposedEmptiesOnlyTheObjectsOfThatNativeObject()
        {
            hkReflect.RecordVar* first = VdbTestData.CreateBody(1.0f, 1, "a", 1.0f);
            hkReflect.RecordVar* second = VdbTestData.CreateBody(2.0f, 2, "b", 2.0f);
            NativeDisposableReadOnlyObject firstView = NativeDisposableReadOnlyObject.Create(first);
            NativeDisposableReadOnlyObject secondView = NativeDisposableReadOnlyObject.Create(second);
            var registry = new DisposedObjectRegistry();
            registry.RegisterObject(firstView);
            registry.RegisterObject(secondView);

            registry.MarkDisposed(first->m_addr);

            Assert.True(firstView.Disposed);
            Assert.Equal("[Unknown]", firstView.TypeName);
            Assert.Empty(firstView.Properties);
            Assert.False(secondView.Disposed);
            Assert.Equal(2.0f, secondView.Properties["mass"].Value);
        }
    }
}
