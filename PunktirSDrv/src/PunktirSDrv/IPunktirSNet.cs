namespace PunktirSDrv
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM-интерфейс по умолчанию класса PunktirSNet
    /// </summary>
    [ComVisible(true)]
    [Guid("E4A71D36-8B2C-4F95-A0D3-6B9E1C57F248")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPunktirSNet
    {
    }
}
