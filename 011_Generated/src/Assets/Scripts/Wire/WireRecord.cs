/*
 * Defines the codec result codes, the placement record of a component payload inside a storage
 * block, and byte-level helpers for wire fields. WirePrimitives writes and reads unsigned values
 * one byte at a time, least significant first, so alignment never matters. Floats travel as their
 * raw 32-bit pattern. Fixed strings are copied as raw structs, and their two-byte length header
 * can be checked beforehand.
 */
using System;
using System.Runtime.CompilerServices;

namespace DORVILIN.Serialization.Wire
{
    public enum CodecResult
    {
        /// <summary>
        /// Success, Ok and None share the value 0, so a comparison against any of them tests for
        /// success.
        /// </summary>
        Success = 0, Ok = Success, None = Success,
        Consumed, StateOnly, InvalidValue, InvalidRecord, InvalidCommand, InvalidInstruction, InvalidOpcode, InvalidArgument,
        LayoutMismatch, ContractMismatch, ComponentKindMismatch, EntityVersionMismatch,
        ComponentUnknown, UnknownType, UnsupportedType, UnsupportedOpcode, UnsupportedVersion, VersionUnsupported,
        ScanFailed, NotInitialized, MissingComponent, MissingComponentType
    }

    /// <summary>A versioned component payload inside a wire storage block.</summary>
    public struct WireRecord
    {
        public uint TypeId, Version;
        public int Offset, ByteLength, ElementCount;

        /// <summary>
        /// Widening to long keeps the sum from overflowing: Offset int.MaxValue with ByteLength 1
        /// is rejected instead of wrapping negative.
        /// </summary>
        public bool IsInside(int storageLength)
            => Offset >= 0 && ByteLength >= 0 && (long)Offset + ByteLength <= storageLength;
    }

    /// <summary>Little-endian, unaligned reads and writes of wire fields.</summary>
    public static unsafe class WirePrimitives
    {
        public static CodecResult Validate(void* source, int sourceLength, void* destination, int destinationLength,
            int count, int sourceElementSize, int destinationElementSize, bool buffer)
        {
            // A non-buffer layout needs exactly one element. The source length must equal count
            // times its element size, while the destination only needs at least that much room: 3
            // elements of 4 bytes need a 12-byte source.
            if (count < 0 || !buffer && count != 1 || sourceLength < 0 || destinationLength < 0
                || (long)count * sourceElementSize != sourceLength || (long)count * destinationElementSize > destinationLength
                || source == null && sourceLength != 0 || destination == null && destinationLength != 0)
                return CodecResult.LayoutMismatch;
            return CodecResult.Ok;
        }

        public static void Write(byte* destination, uint value, int byteCount)
        {
            // Only the low byteCount bytes are written: with byteCount 2, the value 0x1234 writes
            // 34 then 12, and any higher bytes are dropped.
            for (int i = 0; i < byteCount; i++) destination[i] = (byte)(value >> (i * 8));
        }

        public static uint Read(byte* source, int byteCount)
        {
            uint value = 0;
            for (int i = 0; i < byteCount; i++) value |= (uint)source[i] << (i * 8);
            return value;
        }

        public static void WriteFloat(byte* destination, float value) => Write(destination, BitConverter.SingleToUInt32Bits(value), 4);
        public static float ReadFloat(byte* source) => BitConverter.UInt32BitsToSingle(Read(source, 4));

        /// <summary>True when the ushort length header fits the string's capacity and its bytes are UTF-8.</summary>
        public static bool IsValidFixedString(byte* source, int sizeBytes)
        {
            // The header must leave 3 bytes of the capacity free, so a 32-byte string holds at
            // most 29 text bytes. Only the bytes after the 2-byte header are checked as UTF-8.
            int length = (int)Read(source, 2);
            return length <= sizeBytes - 3 && System.Text.Unicode.Utf8.IsValid(new ReadOnlySpan<byte>(source + 2, length));
        }

        public static void WriteFixedString<T>(byte* destination, T value) where T : unmanaged => Unsafe.WriteUnaligned(destination, value);
        public static T ReadFixedString<T>(byte* source) where T : unmanaged => Unsafe.ReadUnaligned<T>(source);
    }
}
