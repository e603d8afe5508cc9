using System;
using System.Runtime.InteropServices;

namespace VALVANIA.EC
{
    /// <summary>
    /// The cache engine's read counters, in bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct EC_STATS
    {
        public UInt64 TotalReadSize;
        public UInt64 TotalCacheReadSize;
    }
}
