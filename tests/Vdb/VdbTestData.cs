using hkReflect;

namespace Vdb.Tests
{
    // Builds reflected records in the native stand-in: a "Body" {mass: float, id: int, debugName: string
    // (internal, raw view only), shape: Shape {radius: float}}.
    internal static unsafe class VdbTestData
    {
        internal static RecordVar* CreateBody(float mass, long id, string debugName, float radius)
        {
            Type* floatType = Type.create("float", Kind.Float, 4);
            Type* intType = Type.create("int", Kind.Int, 8);
            Type* stringType = Type.create("char*", Kind.String, 8);
            Type* shapeType = Type.createRecord("Shape", new[] { "radius" }, new Type*[] { floatType }, new[] { 0 });
            Type* bodyType = Type.createRecord("Body",
                new[] { "mass", "id", "debugName", "shape" },
                new Type*[] { floatType, intType, stringType, shapeType },
                new[] { 0, 0, Field.INTERNAL, 0 });

            RecordVar* body = RecordVar.create(bodyType);
            byte* data = (byte*)body->m_addr;
            *(float*)(data + 0) = mass;
            *(long*)(data + 4) = id;
            *(sbyte**)(data + 12) = hkMemHeap.Utf8(debugName);
            *(float*)(data + 20) = radius;
            return body;
        }
    }
}
