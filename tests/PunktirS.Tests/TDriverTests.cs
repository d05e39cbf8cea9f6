using System;
using System.IO;
using System.Linq;
using Jaldevan.Bastion.Com;
using PunktirSDrv;
using PunktirSProt;
using Stubs;
using Xunit;

namespace PunktirS.Tests
{
    public class TDriverTests
    {
        private const int Port = 7;
        private const TControlSource Operator = TControlSource.Operator;

        // The driver device on Port with one CUP: sensors 1 and 2, a LIP input at address 3 whose second
        // line is 7, an input and an output; and a perimeter holding sensor 2 (5 m), then sensor 1 (20 m).
        private sealed class TTree
        {
            public readonly TBCore Core = new TBCore();
            public readonly TBDevice Driver, CUP, Sensor1, Sensor2, LIP, Input, Output, Perimeter;

            public TTree(string AIP)
            {
                Driver = Core.AddDriverDevice(Port);
                CUP = Core.AddDevice(Driver, 5, 1);
                CUP.Params.WriteStr("IPAddress", AIP);
                CUP.Params.WriteStr("CUPKey", "K");
                CUP.Params.WriteStr("Login", "L");
                CUP.Params.WriteStr("Password", "P");
                CUP.Params.WriteStr("QueryTimeout", "100");
                // Type-43 groups under the CUP: address 4 holds sensors, 2 holds LIP inputs, 1
                // holds inputs and 3 holds outputs.
                var lSensors = Core.AddDevice(CUP, 43, 4);
                Sensor1 = Core.AddDevice(lSensors, 6, 1);
                Sensor2 = Core.AddDevice(lSensors, 6, 2);
                var lLIPs = Core.AddDevice(CUP, 43, 2);
                lLIPs.Params.WriteStr("LIPChangeAddrList", "3=7;");
                LIP = Core.AddDevice(lLIPs, 32, 3);
                LIP.Persistent.WriteBool("IsArmed", false);
                Input = Core.AddDevice(Core.AddDevice(CUP, 43, 1), 12, 1);
                Output = Core.AddDevice(Core.AddDevice(CUP, 43, 3), 10, 1);
                Perimeter = Core.AddDevice(Driver, 13, 1);
                Perimeter.Persistent.WriteBool("IsArmed", false);
                // IndexInGroup puts sensor 2 first in the perimeter, which makes its 5 m the first
                // stretch.
                Sensor1.Params.WriteStr("IndexInGroup", "2");
                Sensor1.Params.WriteStr("Distance", "20");
                Sensor2.Params.WriteStr("IndexInGroup", "1");
                Sensor2.Params.WriteStr("Distance", "5");
                Perimeter.AddGroupChild(10, Sensor1);
                Perimeter.AddGroupChild(10, Sensor2);
            }

            public PunktirSClass Start(out TPunktirSInt AInst)
            {
                // Core is assigned before InitDriverClass, and the instance for Port is taken only
                // after initialisation.
                var lClass = new PunktirSClass { Core = Core };
                lClass.InitDriverClass();
                AInst = (TPunktirSInt)lClass.CreateInst(Port, 0);
                return lClass;
            }

            /// <summary>
            /// Retries through TWait until every listed record is present; a failure message lists
            /// both the wanted records and all the recorded ones.
            /// </summary>
            public void WaitFor(params string[] ARecords) =>
                TWait.Until(() => ARecords.All(Core.Records.Contains), string.Join(", ", ARecords) + " in " + string.Join(", ", Core.Records));
        }

        /// <summary>
        /// Record text for a state change. Assertions compare records by the exact string.
        /// </summary>
        private static string State(TBDevice ADevice, int AState) => $"Состояние устройства {ADevice.SDN}: {AState}";

        private static string Message(TBDevice ADevice, int AMsgID) => $"Сообщение {AMsgID} устройства {ADevice.SDN}";

        [Fact]
        public void InfoDescribesDriver()
        {
            IBDriverInfo lInfo = new PunktirSInfo();
            Assert.Equal("Драйвер ОПС \"Пунктир-С\"", lInfo.DriverName);
            Assert.Equal(265, lInfo.DRIVERID);
            Assert.Equal("1.1.4", lInfo.VERSION);
            Assert.Equal(typeof(PunktirSClass).GUID, lInfo.DriverClassCLSID);
            // Exactly five version-history entries are expected.
            Assert.Equal(5, new PunktirSInfo().VersionHistoryList.Count);
        }

        [Fact]
        public void ClassMakesAndRegistersInstances()
        {
            var lClass = new TTree("127.0.0.20").Start(out var lInst);
            Assert.Equal(1, lClass.LocalDrvCount);
            Assert.Same(lInst, lClass.LocalDrv(0));
            Assert.Equal(Port, lInst.Port);
            // A client made for the same port is expected to point back to the class that created
            // it.
            Assert.Same(lClass, ((PunktirSNet)lClass.CreateClient(Port, 0)).OwnerClass);
            lClass.DoneDriverClass();
            // DoneDriverClass removes the registered instance.
            Assert.Equal(0, lClass.LocalDrvCount);
        }

        [Fact]
        public void ReloadedTreeWorksThroughCUP()
        {
            var lTree = new TTree("127.0.0.21");
            using (var lCUP = new TCUPStandIn("127.0.0.21", TCommunicate.Port, "K", "L", "P"))
            {
                // States are keyed by device type and address; (32, 7) is the second-line address
                // of the LIP.
                lCUP.SetState(6, 1, 1);
                lCUP.SetState(6, 2, 1);
                lCUP.SetState(32, 7, 4);
                lCUP.SetState(12, 1, 1);
                lCUP.SetState(10, 1, 5);
                var lClass = lTree.Start(out var lInst);
                // Reload reads the tree and Restore starts polling. Message 4 on the perimeter
                // goes with its IsArmed being false.
                lInst.Reload();
                lInst.Restore();
                lTree.WaitFor(State(lTree.CUP, 1), State(lTree.Sensor1, 1), State(lTree.Sensor2, 1), State(lTree.LIP, 4),
                    State(lTree.Input, 1), State(lTree.Output, 5), Message(lTree.Perimeter, 4));

                // Command 1 on type 13 is expected to arm the perimeter, which is confirmed by
                // message 3 and the stored IsArmed flag.
                lInst.ControlDevice(lTree.Perimeter.SDN, 13, 1, "Оператор", Operator, "");
                lTree.WaitFor(Message(lTree.Perimeter, 3));
                Assert.True(lTree.Perimeter.Persistent.ReadBool("IsArmed", false));

                lCUP.SetState(6, 2, 5);
                TWait.Until(() => lTree.Core.Messages.Any(m => m.MsgID == 7), "event 7");
                var lMessage = lTree.Core.Messages.Single(m => m.MsgID == 7);
                // Sensor 2 is first at 5 m out of 5 + 20 = 25 m. The expected ExtInt 5 and
                // distance "0.2" match 5 m and 5/25.
                Assert.Equal((lTree.Perimeter.SDN, 5, 5.0), (lMessage.SDN, lMessage.ExtInt, lMessage.ExtDouble));
                var lState = (TBState)lMessage.State;
                Assert.Equal((5, "0.2"), (lState.State, lState.Params.ReadStr("distance", "")));
                Assert.Contains(lState, lTree.Perimeter.States);
                lClass.DoneDriverClass();
            }
        }

        [Fact]
        public void ReloadConvertsOldParamsOnce()
        {
            var lTree = new TTree("127.0.0.22");
            // Adds a legacy parameter as a Params node that holds a Name/Value pair.
            void Old(TBDevice ADevice, string AName, string AValue)
            {
                var lNode = ADevice.Params.AddNode("Params");
                lNode.WriteStr("Name", AName);
                lNode.WriteStr("Value", AValue);
            }
            Old(lTree.CUP, "Логин", "Оператор");
            Old(lTree.CUP, "Неизвестный", "1");
            // The same legacy name becomes OutputType on an output and SensorType on a sensor.
            Old(lTree.Output, "Тип", "2");
            Old(lTree.Sensor1, "Тип", "3");
            lTree.Start(out var lInst);
            lInst.Reload();

            Assert.Equal("Оператор", lTree.CUP.Params.ReadStr("Login", ""));
            Assert.Equal("2", lTree.Output.Params.ReadStr("OutputType", ""));
            Assert.Equal("3", lTree.Sensor1.Params.ReadStr("SensorType", ""));
            // After conversion DBDataVersion is 1, and every legacy Params node is left with an
            // empty Name, including the unknown one.
            Assert.Equal(1, lTree.Driver.Params.ReadInt("DBDataVersion", 0));
            var lNodes = lTree.CUP.Params.Nodes("Params");
            Assert.All(Enumerable.Range(0, lNodes.Count), i => Assert.Equal("", lNodes[i].ReadStr("Name", "")));

            // A second Reload with a new legacy login does not convert again, so the first login
            // is kept.
            Old(lTree.CUP, "Логин", "Другой");
            lInst.Reload();
            Assert.Equal("Оператор", lTree.CUP.Params.ReadStr("Login", ""));
        }

        [Fact]
        public void ConfigDialogTakesPortLock()
        {
            var lTree = new TTree("127.0.0.23");
            var lClass = lTree.Start(out var lInst);
            var lNet = lClass.CreateClient(Port, 0);
            // Before the lock, both the instance and a network client accept the all-zero control
            // call.
            Assert.True(lInst.ControlDevice(0, 0, 0, "Оператор", Operator, ""));
            Assert.True(lNet.ControlDevice(0, 0, 0, "Оператор", Operator, ""));

            // The core takes the port lock, as a config dialog would, so both control calls are
            // expected to fail.
            Assert.True(lTree.Core.LockDevices(Port, out _, out _));
            var lError = new StringWriter();
            // Standard error is captured to check the lock message and is restored in finally,
            // even when an assertion throws.
            var lStdErr = Console.Error;
            Console.SetError(lError);
            try
            {
                Assert.False(lInst.ControlDevice(0, 0, 0, "Оператор", Operator, ""));
                Assert.False(lNet.ControlDevice(0, 0, 0, "Оператор", Operator, ""));
            }
            finally
            {
                Console.SetError(lStdErr);
            }
            Assert.Contains("Устройства порта 7 уже заблокированы", lError.ToString());
        }

        [Fact]
        public void LicenceRefusalStopsPolling()
        {
            var lTree = new TTree("127.0.0.24");
            // A second CUP at address 2 is added, so the licence list should hold two SDNs.
            var lCUP2 = lTree.Core.AddDevice(lTree.Driver, 5, 2);
            using (var lCUP = new TCUPStandIn("127.0.0.24", TCommunicate.Port, "K", "L", "P"))
            {
                lCUP.SetState(6, 1, 1);
                var lClass = lTree.Start(out var lInst);
                lInst.Reload();
                lTree.Core.AskLicense(lInst);
                Assert.Equal(new[] { (uint)lTree.CUP.SDN, (uint)lCUP2.SDN }, lTree.Core.Entities[lInst.LicenseEntitiesListID]);
                lInst.Restore();
                lTree.WaitFor(State(lTree.CUP, 33), State(lTree.Sensor1, 33), State(lTree.Perimeter, 33));
                Assert.DoesNotContain(State(lTree.CUP, 1), lTree.Core.Records);
                lClass.DoneDriverClass();
            }
        }

        [Fact]
        public void LIPCommandAndEventsKeepArmedFlag()
        {
            var lTree = new TTree("127.0.0.25");
            lTree.Start(out var lInst);
            lInst.Reload();
            lInst.ControlDevice(lTree.LIP.SDN, 32, 1, "Оператор", Operator, "");
            Assert.Equal(new[] { Message(lTree.LIP, 3) }, lTree.Core.Records);
            Assert.True(lTree.LIP.Persistent.ReadBool("IsArmed", false));

            // Events 4 and 7 clear IsArmed, and event 6 sets it again.
            lInst.OnEvent(lTree.LIP.SDN, 4, DateTime.Now);
            Assert.False(lTree.LIP.Persistent.ReadBool("IsArmed", true));
            lInst.OnEvent(lTree.LIP.SDN, 7, DateTime.Now);
            Assert.False(lTree.LIP.Persistent.ReadBool("IsArmed", true));
            lInst.OnEvent(lTree.LIP.SDN, 6, DateTime.Now);
            Assert.True(lTree.LIP.Persistent.ReadBool("IsArmed", false));
        }
    }
}
