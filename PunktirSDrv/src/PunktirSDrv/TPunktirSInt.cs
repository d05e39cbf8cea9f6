/*
 * Local driver instance that connects the host's device tree to a TPunktirSProtDrv protocol
 * driver. Reload pauses and clears the protocol driver and migrates stored parameters. It then
 * feeds the protocol driver every panel, the panel's elements, and each perimeter's ordered
 * members, all read from the tree. ControlDevice either opens the configuration dialog or forwards
 * a device command to the protocol driver. OnEvent, OnState and ClearPerimeterState write device
 * states and push messages into the core's event manager. UpdateLicenseLimit registers the
 * licensed panels, and ReceiveLimit passes the granted count on.
 */
using Jaldevan.Bastion.Com;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PunktirSDrv
{
    using PunktirSProt;
    using TelnoLio.Drivers.BaseDrv;
    using BastionCommonConst;

    [System.Runtime.InteropServices.Guid("3C6DE704-058F-4916-A63E-5D83564C9ABE")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ComDefaultInterface(typeof(IPunktirSInt))]
    public class TPunktirSInt : BaseDrvInst, IPunktirSInt, IEvents
    {
        /// <summary>
        /// Created in the constructor, which passes it this instance, and set to null in
        /// DestroyDone. Most entry points check it for null before use.
        /// </summary>
        private TPunktirSProtDrv FProtDrv;

        public override void Synchronize()
        {
        }

        public override bool ControlDevice(int ADevice, int ADevType, int AActionCode, string AUserName,
            Jaldevan.Bastion.Com.TControlSource ASource, string AParamValue)
        {
            // The configuration path repeats PunktirSNet.ControlDevice: lock the port's devices on
            // an IBCore3 core, show the dialog, and unlock in finally. A failed lock or any
            // exception is logged before false is returned.
            if (AActionCode == TParameters.cmdConfig)
            {
                if (ADevType == TBastionDevTypes.tpDriverDevice)
                {
                    try
                    {
                        if (OwnerClass.Core is TelnoLio.Bastion.IKDv2.Sources.IBCore3 core3)
                        {
                            if (core3.LockManager.LockDevices(Port, out var processId, out var errorMessage))
                            {
                                try
                                {
                                    {
                                        if (OwnerClass is IPunktirSClass punktir)
                                            return
                                                punktir.PunktirSConfig.Show(OwnerClass.Core,
                                                    TParameters.DriverID);
                                        else
                                            return false;
                                    }
                                }
                                finally
                                {
                                    core3.LockManager.Unlock(processId);
                                }
                            }

                            TLogCommonFunc.ErrorMes(errorMessage);
                        }
                        else
                        {
                            if (OwnerClass is IPunktirSClass punktir)
                                punktir.PunktirSConfig.Show(OwnerClass.Core, TParameters.DriverID);
                            return true;
                        }
                    }
                    catch (Exception e)
                    {
                        TLogCommonFunc.ErrorMes(
                            $"{TMessageConst.NoConfig}: {e.Message}");
                    }
                }
            }
            else
            {
                // Any other action code is sent to the protocol driver together with the owning
                // panel's SDN and the current time. The method still returns false, and an unknown
                // SDN sends nothing.
                var LSubDevice = OwnerClass.Core.DeviceManager.GetSubDeviceBySdn(ADevice);
                if (LSubDevice != null)
                    FProtDrv.Command(GetCUPSDN(LSubDevice), ADevice, ADevType, AActionCode, DateTime.Now);
            }

            return false;
        }

        /// <summary>
        /// Looks at most two levels up: a parent of type tpCU is used directly, otherwise the
        /// grandparent is taken whatever its type. A device whose parent is a group under a panel
        /// thus yields the panel's SDN. A null device or a missing ancestor yields 0.
        /// </summary>
        private int GetCUPSDN(IBSubDevice ABSubDevice)
        {
            if (ABSubDevice != null)
            {
                var parent = ABSubDevice.ParentDevice;
                if (parent != null && parent.DevType != TBastionDevTypes.tpCU)
                    parent = parent.ParentDevice;
                if (parent != null)
                    return parent.SDN;
            }

            return 0;
        }

        /// <summary>
        /// Returns the second-line address from the first pair whose first item equals
        /// ALIPFirstLine. When no pair matches it returns -1, the same value Reload passes for
        /// devices without a second line.
        /// </summary>
        private int GetLIPSecondLineAddr(List<Tuple<int, int>> ALIPChangeAddrList, int ALIPFirstLine)
        {
            foreach (var t in ALIPChangeAddrList)
                if (t.Item1 == ALIPFirstLine)
                    return t.Item2;
            return -1;
        }

        public TPunktirSInt()
        {
            DriverName = TParameters.DriverName;
            RibbonName = TParameters.RibbonName;
            FProtDrv = new TPunktirSProtDrv(this);
        }

        public override void DestroyDone()
        {
            FProtDrv = null;
            // Releases the license entity list that UpdateLicenseLimit registered.
            Core.LicenseManager.UnRegisterModule(LicenseEntitiesListID);
        }

        public override void Reload()
        {
            if (FProtDrv != null)
            {
                try
                {
                    // The protocol driver is paused and emptied before the tree is read. Migration
                    // runs next, so the keys read below, such as BSS, Login and CUPKey, already
                    // exist.
                    FProtDrv.Wait();
                    FProtDrv.ClearAll();
                    TParameters.ConvertDBToNewFormat(OwnerClass.Core.DeviceManager, Port);
                    var LDriverDevice = OwnerClass.Core.DeviceManager.GetDriverDevice(Port);
                    if (LDriverDevice != null)
                    {
                        var LCPList = GetChildDeviceList(LDriverDevice, TBastionDevTypes.tpCU, 2);
                        // A null list at any stage returns from Reload at once, skipping the
                        // remaining panels and every perimeter.
                        if (LCPList == null) return;
                        for (var icp = 0; icp < LCPList.Count; icp++)
                        {
                            var cp = LCPList[icp];
                            var config = cp.SpecificParams as TelnoLio.Bastion.IKDv2.IBSpecificParams;
                            // TryParse leaves false or 0 when the text does not parse, so an
                            // unreadable ShowWarnings value becomes false even though its default
                            // for a missing key is true.
                            bool.TryParse(config.ReadStr("BSS", "false"), out var bss);
                            bool.TryParse(config.ReadStr("WriteLog", "false"), out var writeLog);
                            bool.TryParse(config.ReadStr("Circle", "false"), out var circle);
                            int.TryParse(config.ReadStr("SlaveCUP", "0"), out var slaveCup);
                            int.TryParse(config.ReadStr("QueryTimeout", "0"), out var queryTimeout);
                            bool.TryParse(config.ReadStr("ShowWarnings", "true"), out var showWarnings);
                            // The panel is added before its elements because every AddElement call
                            // names it by cp.SDN. Elements then go in as alarm inputs, zones,
                            // address devices and outputs, in that order.
                            FProtDrv.AddPanel(cp.SDN, config.ReadStr("Login", ""),
                                config.ReadStr("Password", ""), config.ReadStr("HardwareType", "1"),
                                config.ReadStr("IPAddress", ""), bss, config.ReadStr("IPAddressBSS", ""),
                                writeLog, config.ReadStr("CUPKey", ""), circle, slaveCup, queryTimeout, showWarnings);

                            // Alarm inputs, zones and outputs are added as armed, with -1 for no
                            // second-line address. Only address devices read real values for
                            // these.
                            var elements = GetChildDeviceList(cp, TBastionDevTypes.tpAlarmInput, 2);
                            if (elements == null) return;
                            for (var ielement = 0; ielement < elements.Count; ielement++)
                                FProtDrv.AddElement(cp.SDN, elements[ielement].DevType,
                                    elements[ielement].SDN, elements[ielement].Address, true, -1);

                            elements = GetChildDeviceList(cp, TBastionDevTypes.tpZone, 2);
                            if (elements == null) return;
                            for (var ielement = 0; ielement < elements.Count; ielement++)
                                FProtDrv.AddElement(cp.SDN, elements[ielement].DevType,
                                    elements[ielement].SDN, elements[ielement].Address, true, -1);

                            //Формирование словаря список адресов второй линии
                            var LIPChangeAddrList = new List<Tuple<int, int>>();
                            var ChildList = cp.Childs as TelnoLio.Bastion.IKDv2.IBUnknownList;
                            try
                            {
                                for (var i = 0; i < ChildList.Count; i++)
                                {
                                    var childItem = ChildList[i] as IBSubDevice;
                                    // Only the first direct child that is a group with Address 2
                                    // is read, and the loop stops there even when its list is
                                    // empty.
                                    if (childItem.DevType == TBastionDevTypes.tpGroup && childItem.Address == 2)
                                    {
                                        var addrlist = (childItem.SpecificParams as 
                                                TelnoLio.Bastion.IKDv2.IBSpecificParams).ReadStr(
                                            "LIPChangeAddrList", "");
                                        if (addrlist == "") break;
                                        // The list holds first=second pairs separated by
                                        // semicolons: "5=17;6=18;" gives (5,17) and (6,18). Blank
                                        // entries are skipped and exact repeats are kept once. A
                                        // malformed pair throws and is logged as a warning, and
                                        // the pairs parsed before it are kept.
                                        foreach (var pair in addrlist.Split(';').Where(s => !string.IsNullOrWhiteSpace(s)).Distinct().ToList())
                                            LIPChangeAddrList.Add(new Tuple<int, int>(Int32.Parse(pair.Split('=')[0]),
                                                Int32.Parse(pair.Split('=')[1])));
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                TLogCommonFunc.WarningMes(TMessageConst.LIPError + ": " + e.Message);
                            }


                            // Address devices take their armed flag from the persisted IsArmed
                            // value, which is true if unset. Their second-line address comes from
                            // the list built above, looked up by their own Address.
                            elements = GetChildDeviceList(cp, TBastionDevTypes.tpAddressDevice, 2);
                            if (elements == null) return;
                            for (var ielement = 0; ielement < elements.Count; ielement++)
                                FProtDrv.AddElement(cp.SDN, elements[ielement].DevType,
                                    elements[ielement].SDN, elements[ielement].Address,
                                    ((elements[ielement] as IBSubDeviceExtendedState).PersistentState as
                                        TelnoLio.Bastion.IKDv2.IBSpecificParams).ReadBool(
                                        "IsArmed", true), GetLIPSecondLineAddr(LIPChangeAddrList, elements[ielement].Address));

                            elements = GetChildDeviceList(cp, TBastionDevTypes.tpOut, 2);
                            if (elements == null) return;
                            for (var ielement = 0; ielement < elements.Count; ielement++)
                                FProtDrv.AddElement(cp.SDN, elements[ielement].DevType,
                                    elements[ielement].SDN, elements[ielement].Address, true, -1);
                        }

                        var perimeters = GetChildDeviceList(LDriverDevice, TBastionDevTypes.tpPart, 2);
                        if (perimeters == null) return;
                        for (var iperimeter = 0; iperimeter < perimeters.Count; iperimeter++)
                        {
                            // Each perimeter's state is cleared before its members are added
                            // again.
                            var perimeter = perimeters[iperimeter];
                            (perimeter as IBSubDeviceExtendedState).ClearState();
                            var members = perimeter.GetGroupChilds((int)TGroupType.Perimeter) as TelnoLio.Bastion.IKDv2.IBUnknownList;
                            // Members are ordered by IndexInGroup, read as an integer with 0 when
                            // unset. SortedList rejects a repeated key, so two members with the
                            // same index, or both without one, throw, and the outer catch ends the
                            // reload.
                            var lSortedChilds = new SortedList();
                            for (var j = 0; j < members.Count; j++)
                            {
                                lSortedChilds.Add(int.Parse(((members[j] as IBSubDevice).SpecificParams as TelnoLio.Bastion.IKDv2.IBSpecificParams).ReadStr(
                                            TDrvCommonConst.IndexInGroup, "0")), members[j]);
                            }

                            for (var j = 0; j < lSortedChilds.Count; j++)
                            {
                                var memberParams = (lSortedChilds.GetByIndex(j) as IBSubDevice).SpecificParams as TelnoLio.Bastion.IKDv2.IBSpecificParams;
                                float.TryParse(memberParams.ReadStr("Distance",
                                    "0"), out var pDistance);
                                // Positions are 1-based in sorted order, so indexes 4, 7 and 9
                                // become 1, 2 and 3. Every member gets the perimeter's own IsArmed
                                // flag. A Distance that fails to parse under the current culture
                                // becomes 0.
                                FProtDrv.AddElementToPerimeter(perimeter.SDN,
                                    (lSortedChilds.GetByIndex(j) as IBSubDevice).SDN,
                                    j + 1, (((perimeter as IBSubDeviceExtendedState).PersistentState as TelnoLio.Bastion.IKDv2.IBSpecificParams).ReadBool("IsArmed", true)), pDistance);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    TLogCommonFunc.ErrorMes(
                        $"{TMessageConst.CritError}: {e.Message}");
                }
            }
        }

        public override void OnUpdateDrvList(ushort ADrvOperation, bool ANoReload)
        {
        }

        public override void OnReloadGlobals()
        {
        }

        
        public override void Wait()
        {
            if (FProtDrv != null)
                FProtDrv.Wait();
        }

        public override void Restore()
        {
            if (FProtDrv != null)
                FProtDrv.Restore();
        }

        public override void SetDate(DateTime aDate)
        {
            // The aDate argument is not passed on; FProtDrv.SetDate is called with no arguments.
            if (FProtDrv != null)
                FProtDrv.SetDate();
        }

        /// <summary>
        /// Stores the list ID, then refills that list with the SDN of each device of
        /// LicensedDevType under the driver device and asks for a license. The result arrives later
        /// in ReceiveLimit.
        /// </summary>
        public override void UpdateLicenseLimit(uint AEntitiesListId)
        {
            LicenseEntitiesListID = AEntitiesListId;
            var licenceManager = OwnerClass.Core.LicenseManager;
            if (licenceManager != null)
            {
                licenceManager.ClearEntitiesList(LicenseEntitiesListID);
                var driverDevice = OwnerClass.Core.DeviceManager.GetDriverDevice(Port);
                if (driverDevice != null)
                {
                    var CPs = GetChildDeviceList(driverDevice, TParameters.LicensedDevType, 2);
                    if (CPs != null)
                        for (var i = 0; i < CPs.Count; i++)
                            licenceManager.AddEntitiyToList(LicenseEntitiesListID, (uint) CPs[i].SDN);

                    licenceManager.GetLicense(LicenseEntitiesListID);
                }
            }
        }

        public override void ReceiveLimit(uint AEntitiesListId, int ACount)
        {
            // Counts for any other entity list are ignored.
            if (AEntitiesListId == LicenseEntitiesListID && FProtDrv != null)
                FProtDrv.SetLimit(ACount);
        }

        #region IEvents

        public void OnEvent(int ADevSDN, int AMsgID, DateTime ADateTime, double ADistance = -1.0D,
            double ACoreDistance = -1.0D, int APerimeterState = -1)
        {
            var LSubDevice = OwnerClass.Core.DeviceManager.GetSubDeviceBySdn(ADevSDN);
            if (LSubDevice != null)
            {
                // Message IDs 3 and 6 persist IsArmed as true, and 4 persists it as false. Reload
                // reads this flag back for address devices and perimeters.
                if(AMsgID == 3 || AMsgID == 4 || AMsgID == 6)
                    (((LSubDevice as IBSubDeviceExtendedState).PersistentState) as
                        TelnoLio.Bastion.IKDv2.IBSpecificParams).WriteBool("IsArmed", (AMsgID == 6 || AMsgID == 3));

                // Perimeter messages that carry a distance also get a new state: ACoreDistance is
                // stored as "distance" in its params under APerimeterState, while ADistance goes
                // on the message itself.
                if (LSubDevice.DevType == TBastionDevTypes.tpPart && AMsgID >= 0 && ADistance > -1.0D)
                {
                    var state = (LSubDevice as IBSubDeviceExtendedState).GetParamsForState() as
                        TelnoLio.Bastion.IKDv2.IBSpecificParams;
                    state.WriteDouble("distance", ACoreDistance);
                    var PerimeterState = (LSubDevice as IBSubDeviceExtendedState).AddStateWithParams(
                        APerimeterState, DateTime.Now, state);
                    SendMessageOnCore(ADevSDN, AMsgID, ADateTime, ADistance, PerimeterState);
                }
                else
                    SendMessageOnCore(ADevSDN, AMsgID, ADateTime, ADistance);
            }
        }

        public void OnState(int ADevSDN, int AState)
        {
            var LSubDevice = OwnerClass.Core.DeviceManager.GetSubDeviceBySdn(ADevSDN);
            // Negative states are ignored, and unknown SDNs change nothing.
            if (LSubDevice != null && AState >= 0)
                LSubDevice.State = AState;
        }

        public void ClearPerimeterState(int ADevSDN)
        {
            var LSubDevice = OwnerClass.Core.DeviceManager.GetSubDeviceBySdn(ADevSDN);
            if (LSubDevice != null)
                (LSubDevice as IBSubDeviceExtendedState).ClearState();
        }

        /// <summary>
        /// The message time is the time passed in by the caller, not the time of processing.
        /// </summary>
        private void SendMessageOnCore(int ASDN, int AMsgID, DateTime ADateTime, double ADistance = -1.0D,
            IBState PerimeterState = null)
        {
            var msgRecord = OwnerClass.Core.EventManager.CreateMessage(ASDN, AMsgID);
            msgRecord.Time = ADateTime;
            if (PerimeterState != null)
                msgRecord.State = PerimeterState;
            if (ADistance >= 0)
            {
                // ExtInt gets the distance rounded by Math.Round's default to-even rule, so 12.5
                // gives 12 and 13.5 gives 14, while ExtDouble keeps the exact value. A negative
                // distance leaves both unset.
                msgRecord.ExtInt = (int) Math.Round(ADistance);
                msgRecord.ExtDouble = ADistance;
            }

            OwnerClass.Core.EventManager.ProcessMessage(msgRecord);
        }

        #endregion
    }
}
