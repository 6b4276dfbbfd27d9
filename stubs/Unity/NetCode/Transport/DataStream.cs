// Stand-in for Unity's Unity.Collections.DataStreamWriter/DataStreamReader/StreamCompressionModel (bit-exact managed bit stream with a bucketed prefix-code compression model).
using System;

namespace Unity.Collections
{
    public struct StreamCompressionModel
    {
        internal static readonly byte[] BucketSizes = { 0, 0, 1, 2, 3, 4, 6, 8, 10, 12, 15, 18, 21, 24, 27, 32 };
        internal static readonly uint[] BucketOffsets;
        internal static readonly byte[] CodeLengths = { 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 8, 8 };
        internal static readonly uint[] Codes = new uint[16];
        static StreamCompressionModel()
        {
            BucketOffsets = new uint[16];
            ulong off = 0;
            for (int i = 0; i < 16; i++) { BucketOffsets[i] = (uint)off; off += 1ul << BucketSizes[i]; }
            uint code = 0; int len = CodeLengths[0];
            for (int i = 0; i < 16; i++) { code <<= CodeLengths[i] - len; len = CodeLengths[i]; Codes[i] = code++; }
        }
        /// <summary>
        /// The packed read and write methods never read their model argument and always use the
        /// static tables above. The real methods take their tables from the model passed in.
        /// </summary>
        public static StreamCompressionModel Default => default;
        internal static int Bucket(uint value)
        {
            int b = 15;
            while (b > 0 && BucketOffsets[b] > value) b--;
            return b;
        }
    }

    public struct DataStreamWriter
    {
        byte[] m_Buffer;
        int m_Bits;
        bool m_Failed;

        internal DataStreamWriter(byte[] buffer) { m_Buffer = buffer; m_Bits = 0; m_Failed = false; }

        public int Length => (m_Bits + 7) >> 3;
        public bool HasFailedWrites => m_Failed;
        internal byte[] Buffer => m_Buffer;
        internal byte[] ToBytes() { var r = new byte[Length]; Array.Copy(m_Buffer, r, r.Length); return r; }

        public void Flush() => m_Bits = (m_Bits + 7) & ~7;

        public bool WriteRawBits(uint value, int numbits)
        {
            if (numbits < 0 || numbits > 32 || m_Bits + numbits > m_Buffer.Length * 8) { m_Failed = true; return false; }
            for (int i = 0; i < numbits; i++, m_Bits++)
            {
                int bi = m_Bits >> 3, sh = m_Bits & 7;
                if (((value >> i) & 1) != 0) m_Buffer[bi] |= (byte)(1 << sh);
                else m_Buffer[bi] &= (byte)~(1 << sh);
            }
            return true;
        }

        bool WriteBytes(ulong value, int count)
        {
            Flush();
            if (m_Bits / 8 + count > m_Buffer.Length) { m_Failed = true; return false; }
            for (int i = 0; i < count; i++) m_Buffer[(m_Bits >> 3) + i] = (byte)(value >> (8 * i));
            m_Bits += count * 8;
            return true;
        }
        internal bool WriteBytes(ReadOnlySpan<byte> data)
        {
            Flush();
            if (m_Bits / 8 + data.Length > m_Buffer.Length) { m_Failed = true; return false; }
            data.CopyTo(m_Buffer.AsSpan(m_Bits >> 3));
            m_Bits += data.Length * 8;
            return true;
        }

        public bool WriteByte(byte value) => WriteBytes(value, 1);
        public bool WriteUShort(ushort value) => WriteBytes(value, 2);
        public bool WriteInt(int value) => WriteBytes((uint)value, 4);
        public bool WriteUInt(uint value) => WriteBytes(value, 4);
        public bool WriteULong(ulong value) => WriteBytes(value, 8);
        public bool WriteFloat(float value) => WriteBytes(BitConverter.SingleToUInt32Bits(value), 4);

        void WriteCode(int bucket)
        {
            uint code = StreamCompressionModel.Codes[bucket]; int len = StreamCompressionModel.CodeLengths[bucket];
            for (int i = len - 1; i >= 0; i--) WriteRawBits((code >> i) & 1, 1);
        }
        public bool WritePackedUInt(uint value, in StreamCompressionModel model)
        {
            int b = StreamCompressionModel.Bucket(value);
            WriteCode(b);
            int size = StreamCompressionModel.BucketSizes[b];
            if (size > 0) WriteRawBits(value - StreamCompressionModel.BucketOffsets[b], size);
            return !m_Failed;
        }
        public bool WritePackedInt(int value, in StreamCompressionModel model) => WritePackedUInt((uint)((value >> 31) ^ (value << 1)), model);
        public bool WritePackedIntDelta(int value, int baseline, in StreamCompressionModel model) => WritePackedInt(unchecked(value - baseline), model);
        public bool WritePackedUIntDelta(uint value, uint baseline, in StreamCompressionModel model) => WritePackedInt(unchecked((int)(value - baseline)), model);
        public bool WritePackedFloatDelta(float value, float baseline, in StreamCompressionModel model)
        {
            uint v = BitConverter.SingleToUInt32Bits(value), b = BitConverter.SingleToUInt32Bits(baseline);
            if (v == b) return WriteRawBits(0, 1);
            WriteRawBits(1, 1);
            return WriteRawBits(v, 32);
        }
    }

    public struct DataStreamReader
    {
        byte[] m_Buffer;
        int m_Bits, m_Length;
        bool m_Failed;

        internal DataStreamReader(byte[] buffer, int length = -1) { m_Buffer = buffer; m_Length = length < 0 ? buffer.Length : length; m_Bits = 0; m_Failed = false; }

        public int Length => m_Length;
        public int GetBytesRead() => (m_Bits + 7) >> 3;
        public bool HasFailedReads => m_Failed;

        public uint ReadRawBits(int numbits)
        {
            if (numbits < 0 || numbits > 32 || m_Bits + numbits > m_Length * 8) { m_Failed = true; return 0; }
            uint r = 0;
            for (int i = 0; i < numbits; i++, m_Bits++)
                if ((m_Buffer[m_Bits >> 3] & (1 << (m_Bits & 7))) != 0) r |= 1u << i;
            return r;
        }
        ulong ReadBytes(int count)
        {
            m_Bits = (m_Bits + 7) & ~7;
            if (m_Bits / 8 + count > m_Length) { m_Failed = true; return 0; }
            ulong r = 0;
            for (int i = 0; i < count; i++) r |= (ulong)m_Buffer[(m_Bits >> 3) + i] << (8 * i);
            m_Bits += count * 8;
            return r;
        }
        internal bool ReadBytes(Span<byte> dst)
        {
            m_Bits = (m_Bits + 7) & ~7;
            if (m_Bits / 8 + dst.Length > m_Length) { m_Failed = true; dst.Clear(); return false; }
            m_Buffer.AsSpan(m_Bits >> 3, dst.Length).CopyTo(dst);
            m_Bits += dst.Length * 8;
            return true;
        }

        public byte ReadByte() => (byte)ReadBytes(1);
        public ushort ReadUShort() => (ushort)ReadBytes(2);
        public int ReadInt() => (int)ReadBytes(4);
        public uint ReadUInt() => (uint)ReadBytes(4);
        public ulong ReadULong() => ReadBytes(8);
        public float ReadFloat() => BitConverter.UInt32BitsToSingle((uint)ReadBytes(4));

        public uint ReadPackedUInt(in StreamCompressionModel model)
        {
            uint code = 0; int len = 0, b = -1;
            while (b < 0 && len < 8 && !m_Failed)
            {
                code = (code << 1) | ReadRawBits(1); len++;
                for (int i = 0; i < 16; i++)
                    if (StreamCompressionModel.CodeLengths[i] == len && StreamCompressionModel.Codes[i] == code) { b = i; break; }
            }
            if (b < 0) { m_Failed = true; return 0; }
            int size = StreamCompressionModel.BucketSizes[b];
            return StreamCompressionModel.BucketOffsets[b] + (size > 0 ? ReadRawBits(size) : 0);
        }
        public int ReadPackedInt(in StreamCompressionModel model) { uint v = ReadPackedUInt(model); return (int)(v >> 1) ^ -(int)(v & 1); }
        public int ReadPackedIntDelta(int baseline, in StreamCompressionModel model) => unchecked(baseline + ReadPackedInt(model));
        public uint ReadPackedUIntDelta(uint baseline, in StreamCompressionModel model) => unchecked(baseline + (uint)ReadPackedInt(model));
        public float ReadPackedFloatDelta(float baseline, in StreamCompressionModel model)
            => ReadRawBits(1) == 0 ? baseline : BitConverter.UInt32BitsToSingle(ReadRawBits(32));
    }
}

namespace Unity.Collections
{
    public static unsafe class DataStreamFixedStringExtensions
    {
        static bool Write<T>(ref DataStreamWriter w, T s) where T : unmanaged, IUTF8Bytes
        {
            byte* p = (byte*)&s; int n = *(ushort*)p;
            w.WriteUShort((ushort)n);
            return w.WriteBytes(new ReadOnlySpan<byte>(p + 2, n));
        }
        static T Read<T>(ref DataStreamReader r) where T : unmanaged, IUTF8Bytes
        {
            T s = default; byte* p = (byte*)&s; int n = r.ReadUShort();
            if (n > sizeof(T) - 3) { n = 0; }
            *(ushort*)p = (ushort)n; r.ReadBytes(new Span<byte>(p + 2, n));
            return s;
        }
        static bool WriteDelta<T>(ref DataStreamWriter w, T s, T b, in StreamCompressionModel m) where T : unmanaged, IUTF8Bytes
        {
            byte* p = (byte*)&s, q = (byte*)&b; int n = *(ushort*)p, bn = *(ushort*)q;
            w.WritePackedUIntDelta((uint)n, (uint)bn, m);
            for (int i = 0; i < n; i++) w.WritePackedUIntDelta(p[2 + i], i < bn ? q[2 + i] : 0u, m);
            return !w.HasFailedWrites;
        }
        static T ReadDelta<T>(ref DataStreamReader r, T b, in StreamCompressionModel m) where T : unmanaged, IUTF8Bytes
        {
            T s = default; byte* p = (byte*)&s, q = (byte*)&b; int bn = *(ushort*)q;
            int n = (int)r.ReadPackedUIntDelta((uint)bn, m);
            if (n < 0 || n > sizeof(T) - 3) return default;
            *(ushort*)p = (ushort)n;
            for (int i = 0; i < n; i++) p[2 + i] = (byte)r.ReadPackedUIntDelta(i < bn ? q[2 + i] : 0u, m);
            return s;
        }
        public static bool WriteFixedString64(ref this DataStreamWriter w, FixedString64Bytes s) => Write(ref w, s);
        public static bool WriteFixedString512(ref this DataStreamWriter w, FixedString512Bytes s) => Write(ref w, s);
        public static FixedString64Bytes ReadFixedString64(ref this DataStreamReader r) => Read<FixedString64Bytes>(ref r);
        public static FixedString512Bytes ReadFixedString512(ref this DataStreamReader r) => Read<FixedString512Bytes>(ref r);
        public static bool WritePackedFixedString32Delta(ref this DataStreamWriter w, FixedString32Bytes s, FixedString32Bytes b, in StreamCompressionModel m) => WriteDelta(ref w, s, b, m);
        public static FixedString32Bytes ReadPackedFixedString32Delta(ref this DataStreamReader r, FixedString32Bytes b, in StreamCompressionModel m) => ReadDelta(ref r, b, m);
    }
}
