/*
 * Declares two sequential, byte-packed structures that mirror fixed binary records: a header of 8
 * bytes and offset units of 24 bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace ModManager
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ShpHeader
    {
        public UInt16 zero;
        public UInt16 cx;
        public UInt16 cy;
        public UInt16 imgCount;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ShpOffsetUnit
    {
        public UInt16 x;
        public UInt16 y;
        public UInt16 cx;
        public UInt16 cy;
        /// <summary>
        /// Pack = 1 leaves no padding, so this field starts at byte 8.
        /// </summary>
        public int compression;
        public int unk;
        public int zero;
        public int offset;
    }
}
