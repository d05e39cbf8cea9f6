/*
 * Base for a network (workstation) driver. CreateInit records the port and casts AOwner to the
 * creating BaseDrvClass, ignoring ASocket. Subclasses supply device control and licence handling.
 */
namespace TelnoLio.Drivers.BaseDrv
{
    using Jaldevan.Bastion.Com;

    /// <summary>
    /// Базовый класс сетевого драйвера (рабочее место)
    /// </summary>
    public abstract class BaseDrvNet : IBNetDriver
    {
        public int Port { get; private set; }

        public BaseDrvClass OwnerClass { get; private set; }

        public void CreateInit(int APort, int ASocket, object AOwner)
        {
            Port = APort;
            OwnerClass = (BaseDrvClass)AOwner;
        }

        public abstract bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName,
            TControlSource AAsource, string AParamValue);

        public abstract void ReceiveLimit(int AModuleCID, int ACount);

        public abstract void UpdateLicenseObject(int AObjectID, bool aFlag);
    }
}
