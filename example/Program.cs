// The host's part: what the configuration dialog library does with the import extension, and
// what the core does with the driver, on the stand-ins of stubs/.
using System;
using System.IO;
using System.Threading;
using DriverConfig;
using Jaldevan.Bastion.Com;
using PunktirSCommon;
using PunktirSConfigExt;
using PunktirSDrv;
using PunktirSProt;
using Stubs;

namespace Example
{
    /// <summary>
    /// Prints each progress report that the import extension makes.
    /// </summary>
    internal class TProgress : IExtConfigAsyncCallback
    {
        public void SetProgress(int APosition, int AMax)
        {
            Console.WriteLine($"Прогресс: {APosition} из {AMax}");
        }
    }

    internal static class Program
    {
        private static int Main(string[] AArgs)
        {
            // "import FILE" runs Import, and "driver [IP]" runs Driver with loopback as the
            // default address. Anything else prints usage and exits with 2.
            if (AArgs.Length == 2 && AArgs[0] == "import")
                return Import(File.ReadAllText(AArgs[1]));
            if (AArgs.Length >= 1 && AArgs[0] == "driver")
                return Driver(AArgs.Length > 1 ? AArgs[1] : "127.0.0.1");
            Console.Error.WriteLine("Использование: import FILE | driver [IP]");
            return 2;
        }

        private static int Import(string AText)
        {
            // Result blocks until the import finishes; an exception inside surfaces wrapped in
            // AggregateException. The process exits with 0 when Item1 is true, otherwise 1.
            var lResult = new TConfigParse().ConfigImport(AText, new TProgress(), CancellationToken.None).Result;
            Console.WriteLine(lResult.Item1);
            Console.WriteLine(lResult.Item2);
            return lResult.Item1 ? 0 : 1;
        }
    
        private static int Driver(string AIPAddress)
        {
            // Port number of the driver device; the same value is passed to CreateInst and
            // CreateClient below.
            const int Port = 1;
            var lCore = new TBCore();
            var lDriver = lCore.AddDriverDevice(Port);
            // Builds the tree: a driver device, under it a type 5 unit with connection parameters,
            // under that a type 43 node at address 4 holding two type 6 sensors. Each sensor is
            // also a member of group 10 of a type 13 perimeter. A second type 43 node at address 2
            // holds a type 32 device.
            var lCUP = lCore.AddDevice(lDriver, 5, 1);
            lCUP.Params.WriteStr("IPAddress", AIPAddress);
            lCUP.Params.WriteStr("CUPKey", "1234");
            lCUP.Params.WriteStr("Login", "admin");
            lCUP.Params.WriteStr("Password", "admin");
            var lSensors = lCore.AddDevice(lCUP, 43, 4);
            var lPerimeter = lCore.AddDevice(lDriver, 13, 1);
            for (var i = 1; i <= 2; i++)
            {
                var lSensor = lCore.AddDevice(lSensors, 6, i);
                lSensor.Params.WriteStr("IndexInGroup", i.ToString());
                lSensor.Params.WriteStr("Distance", "50");
                lPerimeter.AddGroupChild(10, lSensor);
            }
            lCore.AddDevice(lCore.AddDevice(lCUP, 43, 2), 32, 1);

            // Listens with the same address, port, key, login and password that were written to
            // the unit's parameters above.
            using (var lStandIn = new TCUPStandIn(AIPAddress, TCommunicate.Port, "1234", "admin", "admin"))
            {
                lStandIn.SetState(6, 1, (int)TState.Normal);
                lStandIn.SetState(6, 2, (int)TState.Normal);
                lStandIn.SetState(32, 1, (int)TState.Normal);

                IBDriverInfo lInfo = new PunktirSInfo();
                Console.WriteLine($"{lInfo.DriverName}, ID {lInfo.DRIVERID}, версия {lInfo.VERSION}");
                // Core must be set before InitDriverClass and CreateInst, since instances read it
                // through OwnerClass.Core.
                var lClass = new PunktirSClass { Core = lCore };
                lClass.InitDriverClass();
                var lInst = (IBCustomDevice)lClass.CreateInst(Port, 0);
                lClass.CreateClient(Port, 0);
                // TBCore.AskLicense hands the instance a new entities list id through
                // UpdateLicenseLimit, between Reload and Restore.
                lInst.Reload();
                lCore.AskLicense(lInst);
                lInst.Restore();
                Console.WriteLine("Диалог настройки: " + lInst.ControlDevice(0, 0, TParameters.cmdConfig, "Оператор", TControlSource.Operator, ""));
                lInst.ControlDevice(lPerimeter.SDN, 13, (int)TCommandType.Arm, "Оператор", TControlSource.Operator, "");
                // Gives the polling thread and the timer time to run before the records are
                // printed.
                Thread.Sleep(1000);
                foreach (var lRecord in lCore.Records)
                    Console.WriteLine(lRecord);
                // Called inside the using block, so Wait and DestroyDone run on the instance
                // before lStandIn is disposed.
                lClass.DoneDriverClass();
            }
            return 0;
        }
    }
}
