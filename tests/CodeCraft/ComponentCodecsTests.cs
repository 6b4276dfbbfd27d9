/*
 * Checks the wire codecs for command components. Every command component type that is not
 * state-only is filled with non-default field values by reflection. It is then serialized, its
 * record validated and deserialized, and the result must equal the input. A second test uses
 * RotateAroundAxis to show that records of the wrong size, version, offset or type id are refused
 * with distinct CodecResult values.
 */
using System;
using System.Linq;
using System.Reflection;
using DORVILIN.CodeCraft;
using DORVILIN.Serialization.Wire;
using DORVILIN.Serialization.Wire.Generated;
using Unity.Collections;
using Unity.Mathematics;
using Xunit;

namespace DORVILIN.Tests.CodeCraft
{
    public class ComponentCodecsTests
    {
        // A value with every plain field set, so a dropped or misplaced field shows.
        static object Sample(Type type)
        {
            // Fields of any other type keep their defaults. Each listed type gets a value that is
            // not its default, such as -7 for int or 1.25 for float, so a field that is dropped
            // comes back unequal.
            var value = Activator.CreateInstance(type);
            foreach (var f in type.GetFields())
            {
                object v = f.FieldType == typeof(float) ? 1.25f : f.FieldType == typeof(float3) ? new float3(1, -2, 3.5f)
                    : f.FieldType == typeof(float2) ? new float2(4, 5) : f.FieldType == typeof(int) ? -7 : f.FieldType == typeof(uint) ? 9u
                    : f.FieldType == typeof(bool) ? true : f.FieldType.IsEnum ? Enum.ToObject(f.FieldType, 1)
                    : f.FieldType == typeof(FixedString32Bytes) ? new FixedString32Bytes("crate") : f.FieldType == typeof(FixedString128Bytes) ? new FixedString128Bytes("hint") : null;
                if (v != null) f.SetValue(value, v);
            }
            return value;
        }

        [Fact]
        public void EachKnownComponentRoundTripsThroughTheWire()
        {
            // State-only types have no round trip here. At least 15 types must remain, so an empty
            // or shrunken list cannot pass unnoticed.
            var kinds = CommandComponentTypes.All.Where(t => !ComponentCodecs.IsStateOnly(t.Id)).ToArray();
            Assert.True(kinds.Length >= 15);
            foreach (var kind in kinds)
                typeof(ComponentCodecsTests).GetMethod(nameof(RoundTrip), BindingFlags.NonPublic | BindingFlags.Static).MakeGenericMethod(kind.Type).Invoke(null, new object[] { kind });
        }

        static unsafe void RoundTrip<T>(CommandComponentType kind) where T : unmanaged
        {
            uint version = ComponentCodecs.CurrentVersion(kind.Id);
            Assert.Equal(CodecResult.Ok, ComponentCodecs.GetLayout(kind.Id, version, out int wire, out int native, out bool buffer));
            // The layout's native size must equal sizeof(T), and its buffer flag must match the
            // type's, before any bytes are trusted.
            Assert.Equal((sizeof(T), kind.IsBuffer), (native, buffer));
            var sample = (T)Sample(typeof(T));
            var back = default(T);
            // The buffer is exactly the wire size, so a codec writing past it would fail.
            var bytes = new byte[wire];
            fixed (byte* b = bytes)
            {
                Assert.Equal(CodecResult.Ok, ComponentCodecs.Serialize(&sample, 1, b, wire));
                // The record describes one element at the default offset, filling the same header
                // fields a sender would.
                var record = new WireRecord { TypeId = kind.Id, Version = version, ByteLength = wire, ElementCount = 1 };
                Assert.Equal(CodecResult.Ok, ComponentCodecs.ValidateRecord(in record, b, wire));
                Assert.Equal(CodecResult.Ok, ComponentCodecs.DeserializeRecord(in record, b, wire, &back, native));
            }
            Assert.Equal(sample, back);
        }

        [Fact]
        public unsafe void RecordOfWrongSizeVersionOrPlaceIsRefused()
        {
            var value = new DORVILIN.Mechanics.Components.RotateAroundAxis { Axis = new float3(0, 1, 0), Speed = 2 };
            uint id = ComponentCodecs.GetTypeId<DORVILIN.Mechanics.Components.RotateAroundAxis>();
            ComponentCodecs.GetLayout(id, 1, out int wire, out _, out _);
            var bytes = new byte[wire + 4];
            fixed (byte* b = bytes)
            {
                Assert.Equal(CodecResult.Ok, ComponentCodecs.Serialize(&value, 1, b, wire));
                // One byte less room than the layout needs is refused as LayoutMismatch.
                Assert.Equal(CodecResult.LayoutMismatch, ComponentCodecs.Serialize(&value, 1, b, wire - 1));
                WireRecord Record(uint version, int length, int offset = 0) => new WireRecord { TypeId = id, Version = version, ByteLength = length, Offset = offset, ElementCount = 1 };
                // The buffer is wire plus 4 bytes, so the offset case below fails only because of
                // the record itself.
                Assert.Equal(CodecResult.LayoutMismatch, ComponentCodecs.ValidateRecord(Record(1, wire - 1), b, bytes.Length));
                Assert.Equal(CodecResult.VersionUnsupported, ComponentCodecs.ValidateRecord(Record(2, wire), b, bytes.Length));
                // An offset of 8 with length wire ends at wire plus 8, 4 bytes past the buffer of
                // wire plus 4, so it is refused as LayoutMismatch.
                Assert.Equal(CodecResult.LayoutMismatch, ComponentCodecs.ValidateRecord(Record(1, wire, 8), b, bytes.Length));
                Assert.Equal(CodecResult.ComponentUnknown, ComponentCodecs.ValidateRecord(new WireRecord { TypeId = 12345, Version = 1, ByteLength = wire, ElementCount = 1 }, b, bytes.Length));
                var back = default(DORVILIN.Mechanics.Components.RotateAroundAxis);
                // The same bytes fail for version 2 and decode for version 1, so the version alone
                // decides.
                Assert.Equal(CodecResult.VersionUnsupported, ComponentCodecs.Deserialize(2, b, wire, &back, 1));
                Assert.Equal(CodecResult.Ok, ComponentCodecs.Deserialize(1, b, wire, &back, 1));
                Assert.Equal(value, back);
            }
        }
    }
}
