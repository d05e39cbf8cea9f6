/*
 * Exposes the driver's configuration object to COM clients through an IUnknown-based interface.
 */
namespace PunktirSDrv
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM clients bind by this GUID, so changing it breaks them.
    /// </summary>
    [ComVisible(true)]
    [Guid("A2624E8F-F1C5-49D0-866A-EFDF827CC280")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPunktirSClass
    {
        DriverConfig.IDriverConfig PunktirSConfig { get; }
    }
}
