/*
 * COM-visible driver class that the host uses as factory and owner for this driver's instances.
 * The constructor copies identity values from TParameters. CreateClient builds a network-side
 * PunktirSNet and CreateInst builds a local TPunktirSInt; each registers the new object with the
 * base class, then initialises it with this object as owner. InitDriverClass creates the
 * configuration object that both instance types reach through IPunktirSClass.PunktirSConfig to
 * show configuration, and DoneDriverClass drops it.
 */
using System;
using System.Runtime.InteropServices;
using DriverConfig;
using TelnoLio.Drivers.BaseDrv;
using Jaldevan.Bastion.Com;

namespace PunktirSDrv
{
    [Guid("827090E4-CBB5-4EA4-973E-A096CF1C56AB")]
    [ComVisible(true)]
    public sealed class PunktirSClass : BaseDrvClass, IPunktirSClass
    {
        private IDriverConfig FPunktirSConfig;

        public PunktirSClass()
        {
            DriverName = TParameters.DriverName;
            DRIVERID = TParameters.DriverID;
            RibbonName = TParameters.RibbonName;
            DriverCID = TParameters.DriverCID;
            LicDevType = TParameters.LicensedDevType;
        }

        IDriverConfig IPunktirSClass.PunktirSConfig => FPunktirSConfig;

        public override IBNetDriver CreateClient(int aPort, int aSocket)
        {
            // Registration happens before CreateInit, so the new driver is already in the base
            // class's list while it initialises.
            IBNetDriver LDriver = new PunktirSNet();
            AddNetDriver(LDriver);
            LDriver.CreateInit(aPort, aSocket, this);
            return LDriver;
        }

        public override object CreateInst(int aPort, int aSocket)
        {
            IBCustomDevice LDriver = new TPunktirSInt();
            AddLocalDriver(LDriver);
            LDriver.CreateInit(aPort, aSocket, this);
            return LDriver;
        }

        public override string GetNetActionListName(int aPort, int aSocket)
        {
            // The same action list name is returned for every port and socket.
            return TParameters.DriverName;
        }

        public override void InitDriverClass()
        {
            try
            {
                // If this throws, the error is only logged and FPunktirSConfig stays null. A later
                // configuration request then throws inside ControlDevice and is logged there.
                FPunktirSConfig = new TDriverConfig();
            }
            catch (Exception e)
            {
                BastionCommonConst.TLogCommonFunc.ErrorMes("Ошибка в InitDriverClass: " + e.Message);
            }
        }

        public override void DoneDriverClass()
        {
            FPunktirSConfig = null;
            base.DoneDriverClass();
        }

        public override void DrvWindows(int AAction)
        {
        }

        public override string GetHelpFileName()
        {
            return "";
        }

        public override void OnDrvServerConnectionLost(int aPort, int aSocket)
        {
        }

        public override void OnDrvServerConnectionRestore(int aPort, int aSocket)
        {
        }

        public override void OnDBConnectionLost()
        {
        }

        public override void OnDBConnectionRestore()
        {
        }

        public override void OnUpdateDrvList(ushort aDrvOperation, bool aNoReload)
        {
        }

        public override void ReceiveNetString(string aStr, int aId)
        {
        }

        public override void UpdateLicenseObject(int AObjectID, bool aFlag)
        {
        }
    }
}
