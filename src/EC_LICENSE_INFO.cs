using System.Runtime.InteropServices;

namespace VALVANIA.EC
{
    /// <summary>
    /// The licence's OEM name and the device the engine caches on.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct EC_LICENSE_INFO
    {
        public string OEMName;
        public string CacheDevice;
    }
}
