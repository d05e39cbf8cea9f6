/*
 * Network-side driver object whose ControlDevice opens the driver's configuration dialog when the
 * driver device receives the configuration command.
 */
using DriverConfig;
using System;
using Jaldevan.Bastion.Com;
using System.Runtime.InteropServices;
using TelnoLio.Drivers.BaseDrv;

namespace PunktirSDrv
{
    [Guid("AAAA753C-AF1C-4250-9AC1-49C3DE6C0D77")]
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IPunktirSNet))]
    public class PunktirSNet : BaseDrvNet, IPunktirSNet
    {
        public override void ReceiveLimit(int AModuleCID, int ACount)
        {
        }

        public override void UpdateLicenseObject(int AObjectID, bool aFlag)
        {
        }

        public override bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName,
            TControlSource ASource, string AParamValue)
        {
            // Only cmdConfig aimed at the driver device is acted on. Every other combination falls
            // through to return false and sends nothing to a device.
            if (AActionCode == TParameters.cmdConfig)
            {
                if (ADevType == BastionCommonConst.TBastionDevTypes.tpDriverDevice)
                {
                    try
                    {
                        // On a core that implements IBCore3, this port's devices are locked while
                        // the dialog is shown. The finally block unlocks them whether Show returns
                        // or throws, and a failed lock logs the core's message and returns false.
                        if (OwnerClass.Core is TelnoLio.Bastion.IKDv2.Sources.IBCore3 core3)
                        {
                            if (core3.LockManager.LockDevices(Port, out var processId, out var errorMessage))
                            {
                                try
                                {
                                    {
                                        if (OwnerClass is IPunktirSClass punktir)
                                            return punktir.PunktirSConfig.Show(OwnerClass.Core, TParameters.DriverID);
                                        else
                                            return false;
                                    }
                                }
                                finally
                                {
                                    core3.LockManager.Unlock(processId);
                                }
                            }

                            BastionCommonConst.TLogCommonFunc.ErrorMes(errorMessage);
                        }
                        else
                        {
                            // Without IBCore3 the dialog is shown without locking, and true is
                            // returned even when the owner is not an IPunktirSClass.
                            if (OwnerClass is IPunktirSClass punktir)
                                punktir.PunktirSConfig.Show(OwnerClass.Core, TParameters.DriverID);
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        // Any exception, including one from a null configuration object, is logged
                        // with the NoConfig prefix, and the method returns false.
                        BastionCommonConst.TLogCommonFunc.ErrorMes(
                            $"{TMessageConst.NoConfig}: {e.Message}");
                    }
                }
            }

            return false;
        }
    }
}
