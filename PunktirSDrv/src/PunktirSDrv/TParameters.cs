/*
 * Holds the driver's fixed identity values and a one-time migration of stored device parameters.
 * ConvertDBToNewFormat checks a DBDataVersion marker on the driver device. It then has
 * RecurseUpdateData rewrite each descendant's old named parameters into keyed values, sets the
 * marker to 1 and saves the driver device. TPunktirSInt.Reload calls it on every reload, and once
 * the marker is set, later calls return at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using TelnoLio.Addons.NDebug.Common;
using TelnoLio.Bastion.IKDv2;
using Jaldevan.Bastion.Com;
using BastionCommonConst;

namespace PunktirSDrv
{
    public static class TParameters
    {
        public const string DriverName = "Драйвер ОПС \"Пунктир-С\"";
        public const int DriverID = 265;
        public const uint DriverCID = 50;
        public const int LicensedDevType = 5; //CUPs
        public const string RibbonName = "Драйвер ОПС \"Пунктир-С\"";
        /// <summary>
        /// Read-only and ordered oldest first. PunktirSInfo reports the last entry, 1.1.4, as the
        /// current version.
        /// </summary>
        public static readonly IList<string> DriverVersionList = new ReadOnlyCollection<string>(new List<string>
        {
            "1.0.1",
            "1.0.2",
            "1.0.4",
            "1.0.6",
            "1.1.4"
        });
        /// <summary>
        /// Action code that both ControlDevice methods treat as the request to open the
        /// configuration dialog.
        /// </summary>
        public const int cmdConfig = 0;

        public static void ConvertDBToNewFormat(IBDeviceManager ADeviceManager, int APort)
        {
            var driverDevice = ADeviceManager.GetDriverDevice(APort);
            if (driverDevice == null)
                return;

            try
            {
                //Выполняем конвертацию, только если число не задано, либо = 0
                if ((((IBSpecificParams)driverDevice.SpecificParams).ReadInt("DBDataVersion", 0)) > 0)
                    return;

                // The marker is written only after the whole tree converts. An exception leaves it
                // unset, is logged in red, and the next call tries again.
                RecurseUpdateData((IBUnknownList)driverDevice.Childs);

                ((IBSpecificParams)driverDevice.SpecificParams).WriteInt("DBDataVersion", 1);

                ADeviceManager.SaveSubDevice(driverDevice);

                NDebugCommon.OutputDebugEvent(NDebugColor.Green, "Punktir-S successfully converted to new format");
            }
            catch (System.Exception E)
            {
                NDebugCommon.OutputDebugEvent(NDebugColor.Red, "Failed to convert Punktir-S to new format: " + E.Message);
            }
        }

        /// <summary>
        /// Walks the tree depth first. For each device it moves values from the "Params" node list
        /// into top-level keys of its SpecificParams, then descends into that device's Childs.
        /// </summary>
        private static void RecurseUpdateData(IBUnknownList ADevice)
        {
            for (int i = 0; i < ADevice.Count; i++)
            {
                IBSpecificParams sparams = ((IBSubDevice)ADevice[i]).SpecificParams as IBSpecificParams;
                IBSpecificParamsList params_list = sparams.Nodes("Params");

                // Nodes are visited from last to first, so if two nodes carry the same Name, the
                // one with the lower index is written last and its value is kept.
                for (int j = params_list.Count - 1; j >= 0; j--)
                {
                    string value = params_list[j].ReadStr("Value", "");

                    // Each known display name maps to one new key, and the Value string is copied
                    // unchanged. A missing Name or Value reads as an empty string, and unknown
                    // names are not copied.
                    switch (params_list[j].ReadStr("Name", ""))
                    {
                        case "Название": { sparams.WriteStr("Name", value); break; }
                        case "Тип устройства": { sparams.WriteStr("DevType", value); break; }
                        case "Адрес": { sparams.WriteStr("Address", value); break; }
                        case "Тип оборудования": { sparams.WriteStr("HardwareType", value); break; }
                        case "IP-адрес": { sparams.WriteStr("IPAddress", value); break; }
                        case "Работа драйвера через Пунктир БС-С": { sparams.WriteStr("BSS", value); break; }
                        case "IP-адрес Пунктира БС-С": { sparams.WriteStr("IPAddressBSS", value); break; }
                        case "Период опроса ЦП-С, мс": { sparams.WriteStr("QueryTimeout", value); break; }
                        case "Ключ CUPKey": { sparams.WriteStr("CUPKey", value); break; }
                        case "Логин": { sparams.WriteStr("Login", value); break; }
                        case "Пароль": { sparams.WriteStr("Password", value); break; }
                        case "Кольцевая топология": { sparams.WriteStr("Circle", value); break; }
                        case "Ведомый контроллер": { sparams.WriteStr("SlaveCUP", value); break; }
                        case "Запись лога обмена (при неисправностях!)": { sparams.WriteStr("WriteLog", value); break; }
                        case "Действие": { sparams.WriteStr("Action", value); break; }
                        case "Маска": { sparams.WriteStr("Mask", value); break; }
                        // The same display name goes to OutputType for tpOut devices and to
                        // SensorType for every other device type.
                        case "Тип":
                            {
                                //OPU
                                if (((IBSubDevice)ADevice[i]).DevType == TBastionDevTypes.tpOut)
                                    sparams.WriteStr("OutputType", value);
                                else
                                    sparams.WriteStr("SensorType", value);
                                break;
                            }
                        case "Таймаут": { sparams.WriteStr("Timeout", value); break; }
                        case "Дистанция от предыдущего датчика, м.": { sparams.WriteStr("Distance", value); break; }
                        case "DMin": { sparams.WriteStr("DMin", value); break; }
                        case "DMax": { sparams.WriteStr("DMax", value); break; }
                        case "Max": { sparams.WriteStr("Max", value); break; }
                        case "CP1": { sparams.WriteStr("CP1", value); break; }
                        case "CP2": { sparams.WriteStr("CP2", value); break; }
                        case "CP3": { sparams.WriteStr("CP3", value); break; }
                        case "CP4": { sparams.WriteStr("CP4", value); break; }
                        case "IndexInGroup": { sparams.WriteStr(TDrvCommonConst.IndexInGroup, value); break; }
                    }

                    // Every node is reset after it is read, including nodes whose name matched no
                    // case.
                    params_list[j].Reset();
                }

                RecurseUpdateData((IBUnknownList)((IBSubDevice)ADevice[i]).Childs);
            }
        }

    }
}
