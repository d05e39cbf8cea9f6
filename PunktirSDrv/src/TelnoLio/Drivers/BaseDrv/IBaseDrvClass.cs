namespace TelnoLio.Drivers.BaseDrv
{
    using Jaldevan.Bastion.Com;

    /// <summary>
    /// Базовый интерфейс класса драйвера
    /// </summary>
    public interface IBaseDrvClass
    {
        /// <summary>
        /// CID унасследованного драйвера 
        /// </summary>
        uint DriverCID { get; set; }

        /// <summary>
        /// Тип лицензии родителя
        /// </summary>
        int LicDevType { get; set; }

        /// <summary>
        /// Тип лицензии 2 родителя
        /// </summary>
        int LicDevType2 { get; set; }

        /// <summary>
        /// Локальных драйверов с конфигурацией
        /// </summary>
        int LocalDrvCount { get; }

        /// <summary>
        /// Локальный драйвер
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        IBCustomDevice LocalDrv(int index);
    }
}
