/*
 * Sequential pair of 32-bit halves, low then high, for native interop.
 */
using System.Runtime.InteropServices;

namespace VALVANIA.EC
{
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct FILETIME
    {
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
}
