/*
 * Reads license details from the object passed to getOEMName and keeps its OEM name and cache
 * device in public fields for other code to read.
 */
using System;

namespace VALVANIA.EC.UI
{
    class ActivationHelper
    {
        public String OEMName;
        public String CacheDevice;

        public DebugPrint debugPrint;

        public ActivationHelper()
        {
            debugPrint = new DebugPrint();
        }

        /// <summary>
        /// Returns true only when GetLicenseInfo returns 0. On any other code, both fields keep
        /// their previous values.
        /// </summary>
        public Boolean getOEMName(ExpressCache ec)
        {
            EC_LICENSE_INFO info = new EC_LICENSE_INFO();
            uint hr = ec.GetLicenseInfo(ref info);
            if (hr == 0)
            {
                OEMName = info.OEMName;
                CacheDevice = info.CacheDevice;
                debugPrint.print("getActivationPAC: OEMName: " + OEMName);
                debugPrint.print("getActivationPAC: CacheDevice: " + CacheDevice);
                return true;
            }
            return false;
        }

        public enum ActivationInfo { need_activation, is_activated, has_expired, no_license, failed };
    }
}
