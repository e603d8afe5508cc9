// Stand-in for the cache engine's API: the engine is a driver that can't run here. It reads
// name=value lines (TotalReadSize, TotalCacheReadSize in bytes, OEMName, CacheDevice) afresh on
// each call from the file that EC_ENGINE_FILE names; no file means the engine is not running.
using System;
using System.Collections.Generic;
using System.IO;

namespace VALVANIA.EC
{
    public class ExpressCache
    {
        private const uint ERROR_NOT_READY = 21;

        private Dictionary<string, string> read()
        {
            string strFile = Environment.GetEnvironmentVariable("EC_ENGINE_FILE");
            if (String.IsNullOrEmpty(strFile) || !File.Exists(strFile))
                return null;
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(strFile))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
            return values;
        }

        private static string value(Dictionary<string, string> values, string name, string strDefault)
        {
            string strValue;
            return values.TryGetValue(name, out strValue) ? strValue : strDefault;
        }

        public uint GetStats(ref EC_STATS stats)
        {
            Dictionary<string, string> values = read();
            if (values == null)
                return ERROR_NOT_READY;
            stats.TotalReadSize = UInt64.Parse(value(values, "TotalReadSize", "0"));
            stats.TotalCacheReadSize = UInt64.Parse(value(values, "TotalCacheReadSize", "0"));
            return 0;
        }

        public uint GetLicenseInfo(ref EC_LICENSE_INFO info)
        {
            Dictionary<string, string> values = read();
            if (values == null)
                return ERROR_NOT_READY;
            info.OEMName = value(values, "OEMName", "");
            info.CacheDevice = value(values, "CacheDevice", "");
            return 0;
        }
    }
}
