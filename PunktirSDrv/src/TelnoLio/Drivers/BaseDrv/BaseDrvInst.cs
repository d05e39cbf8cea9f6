/*
 * Base for a local (server) driver instance. CreateInit binds the instance to a port and to the
 * BaseDrvClass that created it, and Core is read through that owner. Subclasses implement the
 * lifecycle, control and licence callbacks. GetChildDeviceList walks the core's device tree to
 * collect the descendants of one device type.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using System;
    using System.Collections.Generic;
    using Jaldevan.Bastion.Com;
    using TelnoLio.Bastion.IKDv2;

    /// <summary>
    /// Базовый класс локального драйвера (сервер)
    /// </summary>
    public abstract class BaseDrvInst : IBaseDrvInst, IBCustomDevice
    {
        public int Port { get; private set; }

        public BaseDrvClass OwnerClass { get; private set; }

        /// <summary>
        /// Read through OwnerClass on every access, so it throws NullReferenceException until
        /// CreateInit has run, and it returns null until the owner's Core has been assigned.
        /// </summary>
        protected IBCore Core => OwnerClass.Core;

        /// <summary>
        /// Список лицензируемых объектов драйвера
        /// </summary>
        public uint LicenseEntitiesListID { get; set; }

        public string DriverName { get; protected set; }

        public string RibbonName { get; protected set; }

        /// <summary>
        /// ASocket is not used. AOwner must be a BaseDrvClass, otherwise the cast throws
        /// InvalidCastException.
        /// </summary>
        public void CreateInit(int APort, int ASocket, object AOwner)
        {
            Port = APort;
            OwnerClass = (BaseDrvClass)AOwner;
        }

        /// <summary>
        /// Устройства типа ADevType среди потомков ADevice до глубины ADepth, в порядке дерева;
        /// null - у устройства нет списка потомков
        /// </summary>
        protected List<IBSubDevice> GetChildDeviceList(IBSubDevice ADevice, int ADevType, int ADepth)
        {
            // Childs is typed object, so the "as" cast gives null when it is not an IBUnknownList,
            // and the method then returns null instead of an empty list.
            var LChilds = ADevice.Childs as IBUnknownList;
            if (LChilds == null)
                return null;
            var LResult = new List<IBSubDevice>();
            for (var i = 0; i < LChilds.Count; i++)
            {
                var LChild = LChilds[i] as IBSubDevice;
                if (LChild.DevType == ADevType)
                    LResult.Add(LChild);
                // Each matching child is added before the matches found beneath it, which gives
                // pre-order. Example: a device has children A (type 6) and B (type 43), and B has
                // children C and D (type 6); depth 2 for type 6 yields A, C, D, and depth 1 yields
                // only A. A child without a list adds nothing, through the empty-list fallback.
                if (ADepth > 1)
                    LResult.AddRange(GetChildDeviceList(LChild, ADevType, ADepth - 1) ?? new List<IBSubDevice>());
            }
            return LResult;
        }

        public abstract void Synchronize();

        public abstract bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName,
            TControlSource ASource, string AParamValue);

        public abstract void DestroyDone();

        public abstract void Reload();

        public abstract void OnUpdateDrvList(ushort ADrvOperation, bool ANoReload);

        public abstract void OnReloadGlobals();

        public abstract void Wait();

        public abstract void Restore();

        public abstract void SetDate(DateTime aDate);

        public abstract void UpdateLicenseLimit(uint AEntitiesListId);

        public abstract void ReceiveLimit(uint AEntitiesListId, int ACount);
    }
}
