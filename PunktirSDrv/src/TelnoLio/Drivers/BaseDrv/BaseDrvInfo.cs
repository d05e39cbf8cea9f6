namespace TelnoLio.Drivers.BaseDrv
{
    using System;
    using System.Collections.Generic;
    using Jaldevan.Bastion.Com;

    /// <summary>
    /// Базовое описание драйвера для ядра
    /// </summary>
    public class BaseDrvInfo : IBDriverInfo
    {
        public string DriverName { get; protected set; }

        public int DRIVERID { get; protected set; }

        /// <summary>
        /// CLSID класса драйвера
        /// </summary>
        public Guid DriverClassCLSID { get; protected set; }

        /// <summary>
        /// Текущая версия
        /// </summary>
        public string VERSION { get; protected set; }

        /// <summary>
        /// История версий
        /// </summary>
        public List<string> VersionHistoryList { get; } = new List<string>();
    }
}
