using System;

namespace LorsaRix.JalreZoCloudServices
{
    public class TimezoneMap
    {
        /// <summary>
        /// Never null: a name that is not a Windows zone falls back to the local zone (already an
        /// IANA name off Windows), then to "Etc/UTC".
        /// </summary>
        public string WindowsToIana(string windowsZoneName, string territory)
        {
            if (TimeZoneInfo.TryConvertWindowsIdToIanaId(windowsZoneName ?? "", territory, out string iana)
                || TimeZoneInfo.TryConvertWindowsIdToIanaId(TimeZoneInfo.Local.Id, territory, out iana))
            {
                return iana;
            }
            return TimeZoneInfo.Local.HasIanaId ? TimeZoneInfo.Local.Id : "Etc/UTC";
        }
    }
}
