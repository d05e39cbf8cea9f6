/*
 * Base for the driver-class object that the core creates. It holds the core reference and the
 * driver's identity, and keeps one list of local (server) instances and one of network
 * (workstation) drivers; subclasses fill these through AddLocalDriver and AddNetDriver. Subclasses
 * also implement the abstract callbacks. DoneDriverClass calls Wait and then DestroyDone on each
 * local instance, then empties both lists, while network drivers are only dropped from their list.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using System.Collections.Generic;
    using Jaldevan.Bastion.Com;

    /// <summary>
    /// Базовый класс драйвера: ядро и экземпляры драйвера
    /// </summary>
    public abstract class BaseDrvClass : IBaseDrvClass
    {
        /// <summary>
        /// Local instances in the order they were added. LocalDrv indexes straight into this list,
        /// so an index outside 0..LocalDrvCount-1 throws ArgumentOutOfRangeException.
        /// </summary>
        private readonly List<IBCustomDevice> FLocalDrivers = new List<IBCustomDevice>();
        /// <summary>
        /// Network drivers are only held here and cleared in DoneDriverClass; nothing in this class
        /// calls them.
        /// </summary>
        private readonly List<IBNetDriver> FNetDrivers = new List<IBNetDriver>();

        /// <summary>
        /// Ядро, передаётся ядром при создании класса
        /// </summary>
        public IBCore Core { get; set; }

        public string DriverName { get; protected set; }

        public int DRIVERID { get; protected set; }

        public string RibbonName { get; protected set; }

        public uint DriverCID { get; set; }

        public int LicDevType { get; set; }

        public int LicDevType2 { get; set; }

        public int LocalDrvCount => FLocalDrivers.Count;

        public IBCustomDevice LocalDrv(int index)
        {
            return FLocalDrivers[index];
        }

        protected void AddLocalDriver(IBCustomDevice ADriver)
        {
            FLocalDrivers.Add(ADriver);
        }

        protected void AddNetDriver(IBNetDriver ADriver)
        {
            FNetDrivers.Add(ADriver);
        }

        /// <summary>
        /// Останавливает и уничтожает локальные драйверы
        /// </summary>
        public virtual void DoneDriverClass()
        {
            // Wait is called before DestroyDone for each instance. If either call throws, the loop
            // ends there and the Clear calls below are not reached.
            foreach (var LDriver in FLocalDrivers)
            {
                LDriver.Wait();
                LDriver.DestroyDone();
            }
            // The lists are cleared after the loop rather than item by item, because changing a
            // List inside its own foreach throws; afterwards LocalDrvCount is 0.
            FLocalDrivers.Clear();
            FNetDrivers.Clear();
        }

        public abstract IBNetDriver CreateClient(int aPort, int aSocket);

        public abstract object CreateInst(int aPort, int aSocket);

        public abstract string GetNetActionListName(int aPort, int aSocket);

        public abstract void InitDriverClass();

        public abstract void DrvWindows(int AAction);

        public abstract string GetHelpFileName();

        public abstract void OnDrvServerConnectionLost(int aPort, int aSocket);

        public abstract void OnDrvServerConnectionRestore(int aPort, int aSocket);

        public abstract void OnDBConnectionLost();

        public abstract void OnDBConnectionRestore();

        public abstract void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload);

        public abstract void ReceiveNetString(string aStr, int aId);

        public abstract void UpdateLicenseObject(int AObjectID, bool aFlag);
    }
}
