namespace PunktirSDrv
{
    /// <summary>
    /// Типы групп устройств
    /// </summary>
    public enum TGroupType
    {
        /// <summary>
        /// Тип - КСП
        /// </summary>
        CUP,

        /// <summary>
        /// Тип - КСПы
        /// </summary>
        CUPs,

        /// <summary>
        /// Тип - модулей
        /// </summary>
        Modules,

        /// <summary>
        /// Тип - модуль
        /// </summary>
        Module,

        /// <summary>
        /// Тип - датчка
        /// </summary>
        Sensor,

        /// <summary>
        /// Тип - датчики
        /// </summary>
        Sensors,

        /// <summary>
        /// Тип - вход
        /// </summary>
        Input,

        /// <summary>
        /// Тип - входы 
        /// </summary>
        Inputs,

        /// <summary>
        /// Тип - выход
        /// </summary>
        Output,

        /// <summary>
        /// Тип - выходы
        /// </summary>
        Outputs,

        /// <summary>
        /// Тип - периметр
        /// </summary>
        Perimeter,

        /// <summary>
        /// Тип - периметры
        /// </summary>
        Perimeters
    }

    /// <summary>
    /// Константы для операций с драйвером
    /// </summary>
    public static class TMessageConst
    {
        /// <summary>
        /// Отсутствие библиотеки интерфейса констант
        /// </summary>
        public const string NoProt = "Не найдена библиотека PunktirSProt.dll. Попробуйте переустановить драйвер.";

        /// <summary>
        /// Библиотека конфигурации не найдена
        /// </summary>
        public const string NoConfig = "Не найдена библиотека DriverConfig.dll. Попробуйте переустановить драйвер.";

        /// <summary>
        /// Критическая ошибка драйвера 
        /// </summary>
        public const string CritError = "Критическая ошибка драйвера. Попробуйте заново настроить конфигурацию.";

        /// <summary>
        /// Некорректный ЛИП МВ-С для второй линии
        /// </summary>
        public const string LIPError = "Неверное определение адреса МВ-С для второй линии.";
    }
}
