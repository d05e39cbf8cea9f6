/*
 * COM-visible descriptor that gives the host this driver's name and ID and points it at
 * PunktirSClass through that class's GUID. It reports the last entry of
 * TParameters.DriverVersionList as the current version and the whole list as history.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using TelnoLio.Drivers.BaseDrv;

namespace PunktirSDrv
{
    [Guid("D6F7B498-4E44-4D73-AA3A-BC76F1734EC7")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(Jaldevan.Bastion.Com.IBDriverInfo))]
    public sealed class PunktirSInfo : BaseDrvInfo
    {
        public PunktirSInfo()
        {
            DriverName = TParameters.DriverName;
            DRIVERID = TParameters.DriverID;
            DriverClassCLSID = typeof(PunktirSClass).GUID;
            VERSION = TParameters.DriverVersionList.Last();
            VersionHistoryList.AddRange(TParameters.DriverVersionList);
        }
    }
}
