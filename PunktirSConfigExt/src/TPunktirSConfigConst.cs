/*
 * Constants shared by the parser: numeric device types written as DevType attributes, default
 * names used when a pin has no description, and the IDs written on Param elements.
 */
using System;

namespace PunktirSConfigExt
{
    public static class TDevTypeConst
    {
        public const int ControlModule = 24;

        /// <summary>
        /// The parser assigns these to sensors, inputs, LIP inputs and outputs respectively.
        /// </summary>
        public const int AlarmInput = 6;
        public const int Zone = 12;
        public const int ZoneLIP = 32;
        public const int Out = 10;
    }

    public static class TNamesConst
    {
        public const string Module = "Модуль";
        public const string Sensor = "Вибродатчик";
        public const string Input = "Вход";
        public const string InputLIP = "Вход МВ-С (LIP)";
        public const string Output = "Выход";
    }

    public static class TParamConst
    {
        public const string ModuleAddr = "Address";
        public const string Protocol = "Protocol";
        public const string LCPType = "SensorType";
        public const string LCPDMin = "DMin";
        public const string LCPDMax = "DMax";
        public const string LCPMax = "Max";
        public const string LCPCP1 = "CP1";
        public const string LCPCP2 = "CP2";
        public const string LCPCP3 = "CP3";
        public const string LCPCP4 = "CP4";
        public const string Timeout = "Timeout";

        public const string Type = "OutputType";
        public const string Operation = "Action";
        public const string Mask = "Mask";

        /// <summary>
        /// ID of the LIP group parameter that holds the "FAddr=position;" pairs.
        /// </summary>
        public const string LIPChangeAddrList = "LIPChangeAddrList";
    }
}
