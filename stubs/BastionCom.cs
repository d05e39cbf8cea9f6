// Stand-in for the security-system core's COM types (Jaldevan.Bastion.Com) and its driver kit
// (TelnoLio.Bastion.IKDv2): the interfaces, with only the members that the driver calls and
// that the core calls on the driver. TBCore.cs implements them in memory.
using System;

namespace Jaldevan.Bastion.Com
{
    public enum TControlSource
    {
        Operator
    }

    public interface IBDriverInfo
    {
        string DriverName { get; }
        int DRIVERID { get; }
        Guid DriverClassCLSID { get; }
        string VERSION { get; }
    }

    public interface IBCustomDevice
    {
        void CreateInit(int APort, int ASocket, object AOwner);
        void Reload();
        void Restore();
        void Wait();
        void SetDate(DateTime ADate);
        bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName, TControlSource ASource,
            string AParamValue);
        void UpdateLicenseLimit(uint AEntitiesListId);
        void ReceiveLimit(uint AEntitiesListId, int ACount);
        void DestroyDone();
    }

    public interface IBNetDriver
    {
        void CreateInit(int APort, int ASocket, object AOwner);
        bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName, TControlSource ASource,
            string AParamValue);
    }

    public interface IBCore
    {
        IBDeviceManager DeviceManager { get; }
        IBEventManager EventManager { get; }
        IBLicenseManager LicenseManager { get; }
    }

    public interface IBDeviceManager
    {
        IBSubDevice GetDriverDevice(int APort);
        IBSubDevice GetSubDeviceBySdn(int ASDN);
        void SaveSubDevice(IBSubDevice ADevice);
    }

    public interface IBSubDevice
    {
        int SDN { get; }
        int DevType { get; }
        int Address { get; }
        IBSubDevice ParentDevice { get; }
        /// <summary>IBUnknownList of IBSubDevice</summary>
        object Childs { get; }
        /// <summary>IBSpecificParams</summary>
        object SpecificParams { get; }
        int State { get; set; }
        /// <summary>IBUnknownList of the members of this device's group of that type</summary>
        object GetGroupChilds(int AGroupType);
    }

    public interface IBState
    {
    }

    public interface IBSubDeviceExtendedState
    {
        /// <summary>IBSpecificParams kept with the device</summary>
        object PersistentState { get; }
        void ClearState();
        /// <summary>new IBSpecificParams for AddStateWithParams</summary>
        object GetParamsForState();
        IBState AddStateWithParams(int AState, DateTime ATime, object AParams);
    }

    public interface IBMessageRecord
    {
        DateTime Time { get; set; }
        IBState State { get; set; }
        int ExtInt { get; set; }
        double ExtDouble { get; set; }
    }

    public interface IBEventManager
    {
        IBMessageRecord CreateMessage(int ASDN, int AMsgID);
        void ProcessMessage(IBMessageRecord AMessage);
    }

    public interface IBLicenseManager
    {
        void ClearEntitiesList(uint AEntitiesListId);
        void AddEntitiyToList(uint AEntitiesListId, uint AEntity);
        /// <summary>Answered through IBCustomDevice.ReceiveLimit of the instance that owns the list</summary>
        void GetLicense(uint AEntitiesListId);
        void UnRegisterModule(uint AEntitiesListId);
    }
}

namespace TelnoLio.Bastion.IKDv2
{
    public interface IBSpecificParams
    {
        string ReadStr(string AName, string ADefault);
        void WriteStr(string AName, string AValue);
        int ReadInt(string AName, int ADefault);
        void WriteInt(string AName, int AValue);
        bool ReadBool(string AName, bool ADefault);
        void WriteBool(string AName, bool AValue);
        void WriteDouble(string AName, double AValue);
        /// <summary>The child nodes of that name</summary>
        IBSpecificParamsList Nodes(string AName);
        void Reset();
    }

    public interface IBSpecificParamsList
    {
        int Count { get; }
        IBSpecificParams this[int AIndex] { get; }
    }

    public interface IBUnknownList
    {
        int Count { get; }
        object this[int AIndex] { get; }
    }
}

namespace TelnoLio.Bastion.IKDv2.Sources
{
    public interface IBLockManager
    {
        bool LockDevices(int APort, out int AProcessId, out string AErrorMessage);
        void Unlock(int AProcessId);
    }

    public interface IBCore3
    {
        IBLockManager LockManager { get; }
    }
}
