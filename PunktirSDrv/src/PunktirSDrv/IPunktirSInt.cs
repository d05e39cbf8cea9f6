namespace PunktirSDrv
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// COM-интерфейс по умолчанию класса TPunktirSInt
    /// </summary>
    [ComVisible(true)]
    [Guid("5B0E8C2A-3F4D-4E7B-9A61-2C8D7F1E4B93")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IPunktirSInt
    {
    }
}
