using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PunktirSCommon;
using PunktirSProt;
using Stubs;
using Xunit;

namespace PunktirS.Tests
{
    /// <summary>
    /// Checks the condition up to 100 times, 50 ms apart (about 5 s), then asserts it once more so
    /// a failure shows AWhat.
    /// </summary>
    internal static class TWait
    {
        public static void Until(Func<bool> ACondition, string AWhat)
        {
            for (var i = 0; i < 100 && !ACondition(); i++)
                Thread.Sleep(50);
            Assert.True(ACondition(), AWhat);
        }
    }

    public class TPunktirSProtDrvTests
    {
        private const int Sensor = 6, LIP = 32, Perimeter = 13;

        /// <summary>
        /// The log entries are "E sdn msg distance coreDistance", "S sdn state" and "C sdn". The
        /// list is locked because the driver adds entries while the test reads them.
        /// </summary>
        private class TEvents : IEvents
        {
            private readonly List<string> FLog = new List<string>();

            public void OnEvent(int ADevSDN, int AMsgID, DateTime ADateTime, double ADistance = -1, double ACoreDistance = -1,
                int APerimeterState = -1) => Add($"E {ADevSDN} {AMsgID} {ADistance} {ACoreDistance}");

            public void OnState(int ADevSDN, int AState) => Add($"S {ADevSDN} {AState}");

            public void ClearPerimeterState(int ADevSDN) => Add($"C {ADevSDN}");

            private void Add(string AEntry)
            {
                lock (FLog)
                    FLog.Add(AEntry);
            }

            /// <summary>
            /// Returns a copy taken under the lock, starting at the AMark-th entry.
            /// </summary>
            public List<string> Since(int AMark)
            {
                lock (FLog)
                    return FLog.Skip(AMark).ToList();
            }

            /// <summary>
            /// The current log length, used as the start for later checks.
            /// </summary>
            public int Mark() => Since(0).Count;

            public void WaitFor(int AMark, params string[] AEntries) =>
                TWait.Until(() => AEntries.All(Since(AMark).Contains), string.Join(", ", AEntries) + " in " + string.Join(", ", Since(AMark)));
        }

        // A CUP (SDN 100) with sensors 101 (address 1, 10 m) and 102 (address 2, 30 m) in perimeter 200,
        // and a LIP input 110 at address 3 whose second-line address is 7; its stand-in answers on AIP.
        private sealed class TRig : IDisposable
        {
            public readonly TEvents Events = new TEvents();
            public readonly TPunktirSProtDrv Drv;
            public readonly TCUPStandIn CUP;

            public TRig(string AIP, bool AIsArmed, string ACUPKey = "K", bool AWriteLog = false)
            {
                CUP = new TCUPStandIn(AIP, TCommunicate.Port, "K", "L", "P");
                CUP.SetState(Sensor, 1, (int)TState.Normal);
                CUP.SetState(Sensor, 2, (int)TState.Normal);
                CUP.SetState(LIP, 7, (int)TState.Alarm);
                Drv = new TPunktirSProtDrv(Events);
                Drv.AddPanel(100, "L", "P", "1", AIP, false, "", AWriteLog, ACUPKey, false, 0, 100, true);
                // Sensor 102 is added first, but the event distances (101 at 10, 102 at 10 + 30 =
                // 40) place 101 first, which follows the index argument.
                Drv.AddElement(100, Sensor, 102, 2, true, -1);
                Drv.AddElement(100, Sensor, 101, 1, true, -1);
                Drv.AddElement(100, LIP, 110, 3, true, 7);
                Drv.AddElementToPerimeter(200, 102, 2, AIsArmed, 30);
                Drv.AddElementToPerimeter(200, 101, 1, AIsArmed, 10);
            }

            public void Dispose()
            {
                Drv.Wait();
                CUP.Dispose();
            }
        }

        [Fact]
        public void PollingBringsStatesAndPerimeterEvents()
        {
            using (var lRig = new TRig("127.0.0.11", true))
            {
                lRig.Drv.Restore();
                // Polling reports every element. The armed perimeter reports message 3.
                lRig.Events.WaitFor(0, "S 100 1", "S 101 1", "S 102 1", "S 110 4", "E 200 3 -1 -1");

                var lMark = lRig.Events.Mark();
                lRig.CUP.SetState(Sensor, 1, (int)TState.Malfunction);
                lRig.CUP.SetState(Sensor, 2, (int)TState.Malfunction);
                // In the distance pairs, 10 m is 10/40 = 0.25 of the 40 m perimeter, and 102 ends
                // at 40 m, which is 1.
                lRig.Events.WaitFor(lMark, "S 101 5", "E 200 7 10 0.25", "E 200 7 40 1", "S 200 5");

                lMark = lRig.Events.Mark();
                lRig.CUP.SetState(Sensor, 1, (int)TState.Normal);
                lRig.Events.WaitFor(lMark, "E 200 12 10 0.25");
                // Clearing sensor 1 alone gives event 12. No re-arm event 3 follows while sensor 2
                // is still faulty.
                Assert.DoesNotContain(lRig.Events.Since(lMark), e => e.StartsWith("E 200 3 "));

                lMark = lRig.Events.Mark();
                lRig.CUP.SetState(Sensor, 2, (int)TState.Normal);
                lRig.Events.WaitFor(lMark, "E 200 12 40 1", "E 200 3 40 1");
                var lEvents = lRig.Events.Since(lMark);
                // Once both sensors are normal, event 12 must come before event 3.
                Assert.True(lEvents.IndexOf("E 200 12 40 1") < lEvents.IndexOf("E 200 3 40 1"));
            }
        }

        [Fact]
        public void ArmAndDisarmCommands()
        {
            using (var lRig = new TRig("127.0.0.12", false))
            {
                // No sensor has a state yet: the perimeter command is dropped
                lRig.Drv.Command(100, 200, Perimeter, (int)TCommandType.Arm, DateTime.Now);
                // Only the perimeter state clear is logged.
                Assert.Equal(new[] { "C 200" }, lRig.Events.Since(0));

                lRig.Drv.Command(100, 110, LIP, (int)TCommandType.Arm, DateTime.Now);
                lRig.Drv.Command(100, 110, LIP, (int)TCommandType.Disarm, DateTime.Now);
                // A command for unknown panel 999 logs nothing, while the two LIP commands log 3
                // and 4 at once, without waiting.
                lRig.Drv.Command(999, 110, LIP, (int)TCommandType.Arm, DateTime.Now);
                Assert.Equal(new[] { "C 200", "E 110 3 -1 -1", "E 110 4 -1 -1" }, lRig.Events.Since(0));

                lRig.CUP.SetState(Sensor, 2, (int)TState.Malfunction);
                lRig.Drv.Restore();
                // With sensor 2 faulty, polling reports the disarmed perimeter as message 4.
                lRig.Events.WaitFor(0, "S 102 5", "E 200 4 -1 -1");

                var lMark = lRig.Events.Mark();
                lRig.Drv.Command(100, 200, Perimeter, (int)TCommandType.Arm, DateTime.Now);
                // Arming with a faulty sensor logs this sequence at once. The filter drops sensor
                // and panel state entries (S 100 to S 109) that polling may interleave.
                Assert.Equal(new[] { "C 200", "E 200 7 40 1", "S 200 5", "E 102 7 -1 -1", "E 200 5 -1 -1" },
                    lRig.Events.Since(lMark).Where(e => !e.StartsWith("S 10")));
                lMark = lRig.Events.Mark();
                lRig.Drv.Command(100, 200, Perimeter, (int)TCommandType.Disarm, DateTime.Now);
                lRig.Events.WaitFor(lMark, "E 200 4 -1 -1");

                lRig.CUP.SetState(Sensor, 2, (int)TState.Normal);
                lRig.Events.WaitFor(lMark, "S 102 1");
                lMark = lRig.Events.Mark();
                // Once sensor 2 is normal again, arming gives message 3.
                lRig.Drv.Command(100, 200, Perimeter, (int)TCommandType.Arm, DateTime.Now);
                lRig.Events.WaitFor(lMark, "E 200 3 -1 -1");
            }
        }

        [Fact]
        public void LostLinkAndLicence()
        {
            using (var lRig = new TRig("127.0.0.13", true))
            {
                // With a limit of 1, polling reports normally. Setting 0 puts every element, the
                // perimeter included, in state 33.
                lRig.Drv.SetLimit(1);
                lRig.Drv.Restore();
                lRig.Events.WaitFor(0, "S 100 1", "S 101 1");

                var lMark = lRig.Events.Mark();
                lRig.Drv.SetLimit(0);
                lRig.Events.WaitFor(lMark, "S 100 33", "S 101 33", "S 102 33", "S 110 33", "S 200 33");

                lMark = lRig.Events.Mark();
                lRig.Drv.SetLimit(1);
                lRig.Events.WaitFor(lMark, "S 100 1", "S 101 1");

                lMark = lRig.Events.Mark();
                lRig.CUP.Dispose();
                lRig.Events.WaitFor(lMark, "S 100 33", "S 101 33", "S 200 33");
            }
        }

        [Fact]
        public void SetDateReachesCUP()
        {
            using (var lRig = new TRig("127.0.0.14", true))
            {
                lRig.Drv.Restore();
                lRig.Events.WaitFor(0, "S 100 1");
                // LastTime stays null until a request carries a TIME field.
                Assert.Null(lRig.CUP.LastTime);
                lRig.Drv.SetDate();
                TWait.Until(() => lRig.CUP.LastTime != null, "the CUP's clock set");
                // The time sent must lie within the last 10 s.
                Assert.InRange(lRig.CUP.LastTime.Value, DateTime.Now.AddSeconds(-10), DateTime.Now);
            }
        }

        [Fact]
        public void WriteLogKeepsExchangeAndWrongKeyIsRefused()
        {
            // The log name carries the panel IP; rotated logs get an eight-digit counter.
            var lLogFile = Path.Combine(AppContext.BaseDirectory, "PunktirS (127.0.0.15).log");
            Func<int, string> lRotated = n => Path.Combine(AppContext.BaseDirectory, $"PunktirS (127.0.0.15)_{n:00000000}.log");
            // File _3 is removed so that it is the first free name after the existing _2.
            File.Delete(lRotated(3));
            // An oversized log beside a rotated one whose predecessor is gone: rotation takes the next free name
            File.WriteAllBytes(lLogFile, new byte[20 * 1048576 + 1]);
            File.WriteAllText(lRotated(2), "");
            using (var lRig = new TRig("127.0.0.15", true, "X", true))
            {
                lRig.Drv.Restore();
                TWait.Until(() => File.Exists(lLogFile) && File.ReadAllText(lLogFile).Contains("Ответ: ERR неверный ключ CUPKey"), "the log");
                // The request line starts with key, login, password and the IP.
                Assert.Contains("Запрос: X;L;P;127.0.0.15", File.ReadAllText(lLogFile));
                // The new log must be small, which shows the old one was moved.
                Assert.True(new FileInfo(lLogFile).Length < 1048576, "the log rotated");
                Assert.Equal(20 * 1048576 + 1, new FileInfo(lRotated(3)).Length);
                // A refused key gives the CUP state 33, never 1.
                lRig.Events.WaitFor(0, "S 100 33");
                Assert.DoesNotContain("S 100 1", lRig.Events.Since(0));
            }
        }
    }
}
