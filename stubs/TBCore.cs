// Stand-in for the security-system core: one plain in-memory core with a device tree, named
// parameters, group members, the messages and device states it receives, a lock manager that
// refuses a port already locked, and a licence manager that refuses every licence request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jaldevan.Bastion.Com;
using TelnoLio.Bastion.IKDv2;
using TelnoLio.Bastion.IKDv2.Sources;

namespace Stubs
{
    public class TBParams : IBSpecificParams
    {
        private readonly Dictionary<string, string> FValues = new Dictionary<string, string>();
        private readonly List<KeyValuePair<string, TBParams>> FNodes = new List<KeyValuePair<string, TBParams>>();

        public string ReadStr(string AName, string ADefault) => FValues.TryGetValue(AName, out var lValue) ? lValue : ADefault;
        public void WriteStr(string AName, string AValue) => FValues[AName] = AValue;
        public int ReadInt(string AName, int ADefault) => int.TryParse(ReadStr(AName, ""), out var lValue) ? lValue : ADefault;
        public void WriteInt(string AName, int AValue) => WriteStr(AName, AValue.ToString());
        public bool ReadBool(string AName, bool ADefault) => bool.TryParse(ReadStr(AName, ""), out var lValue) ? lValue : ADefault;
        public void WriteBool(string AName, bool AValue) => WriteStr(AName, AValue.ToString());
        public void WriteDouble(string AName, double AValue) => WriteStr(AName, AValue.ToString(CultureInfo.InvariantCulture));

        public IBSpecificParamsList Nodes(string AName)
        {
            var lList = new TBParamsList();
            lList.AddRange(FNodes.Where(n => n.Key == AName).Select(n => n.Value));
            return lList;
        }

        public void Reset()
        {
            FValues.Clear();
            FNodes.Clear();
        }

        public TBParams AddNode(string AName)
        {
            var lNode = new TBParams();
            FNodes.Add(new KeyValuePair<string, TBParams>(AName, lNode));
            return lNode;
        }
    }

    public class TBParamsList : List<IBSpecificParams>, IBSpecificParamsList
    {
    }

    public class TBList : List<object>, IBUnknownList
    {
    }

    public class TBState : IBState
    {
        public int State;
        public TBParams Params;

        public override string ToString() => $"состояние {State}, distance {Params?.ReadStr("distance", "")}";
    }

    public class TBMessage : IBMessageRecord
    {
        public int SDN, MsgID;
        public DateTime Time { get; set; }
        public IBState State { get; set; }
        public int ExtInt { get; set; }
        public double ExtDouble { get; set; }

        public override string ToString() =>
            $"Сообщение {MsgID} устройства {SDN}" + (ExtDouble != 0 ? $", {ExtInt} ({ExtDouble})" : "") + (State != null ? $", {State}" : "");
    }

    public class TBDevice : IBSubDevice, IBSubDeviceExtendedState
    {
        private readonly TBCore FCore;
        private int FState;
        private readonly Dictionary<int, TBList> FGroups = new Dictionary<int, TBList>();
        public readonly TBList ChildList = new TBList();
        public readonly TBParams Params = new TBParams();
        public readonly TBParams Persistent = new TBParams();
        /// <summary>States added with AddStateWithParams since the last ClearState</summary>
        public readonly List<TBState> States = new List<TBState>();

        public TBDevice(TBCore ACore, TBDevice AParent, int ASDN, int ADevType, int AAddress)
        {
            FCore = ACore;
            ParentDevice = AParent;
            SDN = ASDN;
            DevType = ADevType;
            Address = AAddress;
        }

        public int SDN { get; }
        public int DevType { get; }
        public int Address { get; }
        public IBSubDevice ParentDevice { get; }
        public object Childs => ChildList;
        public object SpecificParams => Params;
        public object PersistentState => Persistent;

        public int State
        {
            get => FState;
            set
            {
                FState = value;
                FCore.Record($"Состояние устройства {SDN}: {value}");
            }
        }

        public object GetGroupChilds(int AGroupType) => FGroups.TryGetValue(AGroupType, out var lList) ? lList : new TBList();

        public void AddGroupChild(int AGroupType, TBDevice ADevice)
        {
            if (!FGroups.ContainsKey(AGroupType))
                FGroups[AGroupType] = new TBList();
            FGroups[AGroupType].Add(ADevice);
        }

        public void ClearState()
        {
            lock (States)
                States.Clear();
        }

        public object GetParamsForState() => new TBParams();

        public IBState AddStateWithParams(int AState, DateTime ATime, object AParams)
        {
            var lState = new TBState { State = AState, Params = (TBParams)AParams };
            lock (States)
                States.Add(lState);
            return lState;
        }
    }

    public class TBCore : IBCore, IBCore3, IBDeviceManager, IBEventManager, IBLicenseManager, IBLockManager
    {
        private readonly Dictionary<int, TBDevice> FDevices = new Dictionary<int, TBDevice>();
        private readonly Dictionary<int, TBDevice> FDriverDevices = new Dictionary<int, TBDevice>();
        private readonly Dictionary<uint, IBCustomDevice> FModules = new Dictionary<uint, IBCustomDevice>();
        private readonly Dictionary<int, int> FLocks = new Dictionary<int, int>();
        private readonly List<string> FRecords = new List<string>();
        private readonly List<TBMessage> FMessages = new List<TBMessage>();
        /// <summary>The licence entities of each list</summary>
        public readonly Dictionary<uint, List<uint>> Entities = new Dictionary<uint, List<uint>>();
        private int FNextSDN = 1, FNextProcessId = 1;
        private uint FNextListId = 1;

        public IBDeviceManager DeviceManager => this;
        public IBEventManager EventManager => this;
        public IBLicenseManager LicenseManager => this;
        public IBLockManager LockManager => this;

        public TBDevice AddDriverDevice(int APort) => FDriverDevices[APort] = AddDevice(null, 0, APort);

        public TBDevice AddDevice(TBDevice AParent, int ADevType, int AAddress)
        {
            var lDevice = new TBDevice(this, AParent, FNextSDN++, ADevType, AAddress);
            FDevices[lDevice.SDN] = lDevice;
            AParent?.ChildList.Add(lDevice);
            return lDevice;
        }

        /// <summary>Every message and device state received, in order</summary>
        public List<string> Records
        {
            get { lock (FRecords) return FRecords.ToList(); }
        }

        public List<TBMessage> Messages
        {
            get { lock (FRecords) return FMessages.ToList(); }
        }

        public void Record(string AText)
        {
            lock (FRecords)
                FRecords.Add(AText);
        }

        /// <summary>The core's licence request: hands the instance a new entities list</summary>
        public void AskLicense(IBCustomDevice ADevice)
        {
            var lListId = FNextListId++;
            FModules[lListId] = ADevice;
            ADevice.UpdateLicenseLimit(lListId);
        }

        public IBSubDevice GetDriverDevice(int APort) => FDriverDevices.TryGetValue(APort, out var lDevice) ? lDevice : null;

        public IBSubDevice GetSubDeviceBySdn(int ASDN) => FDevices.TryGetValue(ASDN, out var lDevice) ? lDevice : null;

        public void SaveSubDevice(IBSubDevice ADevice)
        {
            // The tree lives in memory only: nothing to write.
        }

        public IBMessageRecord CreateMessage(int ASDN, int AMsgID) => new TBMessage { SDN = ASDN, MsgID = AMsgID };

        public void ProcessMessage(IBMessageRecord AMessage)
        {
            lock (FRecords)
            {
                FMessages.Add((TBMessage)AMessage);
                FRecords.Add(AMessage.ToString());
            }
        }

        public void ClearEntitiesList(uint AEntitiesListId) => Entities[AEntitiesListId] = new List<uint>();

        public void AddEntitiyToList(uint AEntitiesListId, uint AEntity) => Entities[AEntitiesListId].Add(AEntity);

        public void GetLicense(uint AEntitiesListId)
        {
            Record($"Лицензия для {Entities[AEntitiesListId].Count} ЦП-С: отказ");
            if (FModules.TryGetValue(AEntitiesListId, out var lDevice))
                lDevice.ReceiveLimit(AEntitiesListId, 0);
        }

        public void UnRegisterModule(uint AEntitiesListId) => FModules.Remove(AEntitiesListId);

        public bool LockDevices(int APort, out int AProcessId, out string AErrorMessage)
        {
            lock (FLocks)
            {
                AProcessId = 0;
                AErrorMessage = "";
                if (FLocks.ContainsValue(APort))
                {
                    AErrorMessage = $"Устройства порта {APort} уже заблокированы";
                    return false;
                }
                AProcessId = FNextProcessId++;
                FLocks[AProcessId] = APort;
                return true;
            }
        }

        public void Unlock(int AProcessId)
        {
            lock (FLocks)
                FLocks.Remove(AProcessId);
        }
    }
}
