/*
 * Checks that TConfigParse.ConfigImport turns an XML configuration file into a device tree, and
 * that failures come back as a false flag with a message. LMConfig builds a line-controller block
 * of 16-value records, and File wraps one or more blocks with fixed inputs and outputs and the
 * given LIP pins. Import runs the asynchronous import to completion, optionally with a callback
 * that cancels. Group, Param and Addresses read nodes, parameters and addresses back out of the
 * resulting XML, and each Single there fails the test if a node is missing or repeated.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using DriverConfig;
using PunktirSConfigExt;
using Xunit;

namespace PunktirS.Tests
{
    public class TConfigParseTests
    {
        /// <summary>
        /// Cancels FCancel on every progress report, so an import given such a callback sees its
        /// token cancelled once it reports progress; with FCancel null SetProgress does nothing.
        /// </summary>
        private class TCallback : IExtConfigAsyncCallback
        {
            public CancellationTokenSource FCancel;

            public void SetProgress(int APosition, int AMax)
            {
                FCancel?.Cancel();
            }
        }

        // One line config: ARecordCount sensor records, type 2 at the given record numbers, CP1 at
        // offset 4 set to ACP1 and CP2 to 255.
        private static string LMConfig(bool ARing, int ARecordCount, int ACP1, params int[] ASensors)
        {
            // Six global values: five zeros, then the ring flag (1 for a ring line, 0 otherwise).
            var lText = new StringBuilder("<lmConfig><globalValues>" + string.Concat(Enumerable.Repeat("<int>0</int>", 5)) +
                "<int>" + (ARing ? 1 : 0) + "</int></globalValues>");
            // Each record is 16 values. Offset 0 is the type: 2 when the record number is in
            // ASensors, otherwise 1. Offset 4 is CP1, offset 6 is 255 and every other offset is 7.
            // For example, LMConfig(false, 3, 2, 2) writes 48 values, and i = 32 (record 2) gets
            // type 2.
            for (var i = 0; i < ARecordCount * 16; i++)
            {
                var lValue = i % 16 == 0 ? (ASensors.Contains(i / 16) ? 2 : 1) : i % 16 == 4 ? ACP1 : i % 16 == 6 ? 255 : 7;
                lText.Append("<values>" + lValue + "</values>");
            }
            return lText.Append("</lmConfig>").ToString();
        }

        private static string File(string ALMConfigs, string ALIPInputs) =>
            "<config>" + ALMConfigs +
            "<inputs><pins dev=\"1\" description=\"Калитка\"/><pins dev=\"0\"/><pins dev=\"2\"/></inputs>" +
            "<lmInputs>" + ALIPInputs + "</lmInputs>" +
            "<outputs><pins dev=\"1\"/><pins dev=\"0\"/><pins dev=\"1\" description=\"Сирена\"/>" +
            "<logicals operation=\"2\" mask=\"15\"/><logicals operation=\"9\"/><logicals mask=\"3\"/>" +
            "<timings type=\"1\" timeout=\"30\"/></outputs></config>";

        private static Tuple<bool, string> Import(string AText, TCallback ACallback = null)
        {
            ACallback = ACallback ?? new TCallback();
            // Blocks on Result; the token comes from the callback's source when one is set,
            // otherwise the import cannot be cancelled.
            return new TConfigParse().ConfigImport(AText, ACallback, ACallback.FCancel?.Token ?? CancellationToken.None).Result;
        }

        private static XElement Group(XElement AConfig, int AAddress) =>
            AConfig.Elements("Node").Single(n => (int)n.Attribute("Address") == AAddress);

        private static string Param(XElement ANode, string AID) =>
            ANode.Element("Params").Elements("Param").Single(p => (string)p.Attribute("ID") == AID).Value;

        private static int[] Addresses(XElement AGroup) =>
            AGroup.Elements("Node").Select(n => (int)n.Attribute("Address")).ToArray();

        [Fact]
        public void LinearFileGivesDeviceTree()
        {
            // Two linear lines. The first has 260 records, sensors at records 0 and 259, and CP1
            // 45. The second has 3 records, a sensor at record 2, and CP1 2.
            var lResult = Import(File(LMConfig(false, 260, 45, 0, 259) + LMConfig(false, 3, 2, 2),
                "<pins address=\"3\" pin=\"1\" description=\"Дверь\"/><pins address=\"0\" pin=\"2\"/><pins address=\"4\" pin=\"2\"/>"));

            Assert.True(lResult.Item1, lResult.Item2);
            var lConfig = XElement.Parse(lResult.Item2);
            Assert.Equal("false", Param(lConfig, "Circle"));
            var lSensors = Group(lConfig, 4);
            // Only type-2 records become sensors: record 0 gives 1, record 259 gives 260, and
            // record 2 of the second line gives 503.
            Assert.Equal(new[] { 1, 260, 503 }, Addresses(lSensors));
            var lWrapped = lSensors.Elements("Node").ElementAt(1);
            // The test expects CP1 301 for the sensor at 260, not the 45 written in its record.
            Assert.Equal("301", Param(lWrapped, "CP1"));
            Assert.Equal("255", Param(lWrapped, "CP2"));
            Assert.Equal("45", Param(lSensors.Elements("Node").First(), "CP1"));
            Assert.Equal("2", Param(lSensors.Elements("Node").First(), "SensorType"));
            // The input group holds 1 and 3, the positions of the two input pins whose dev is not
            // 0.
            Assert.Equal(new[] { 1, 3 }, Addresses(Group(lConfig, 1)));
            var lLIP = Group(lConfig, 2);
            Assert.Equal(new[] { 1, 3 }, Addresses(lLIP));
            Assert.Equal("", Param(lLIP, "LIPChangeAddrList"));
            var lOutputs = Group(lConfig, 3).Elements("Node").ToList();
            Assert.Equal(new[] { 1, 3 }, Addresses(Group(lConfig, 3)));
            // The parameter IDs of the first output must come in this order.
            Assert.Equal(new[] { "Action", "Mask", "OutputType", "Timeout" },
                lOutputs[0].Element("Params").Elements().Select(p => (string)p.Attribute("ID")));
            Assert.Equal("3", Param(lOutputs[1], "Mask"));
        }

        [Fact]
        public void RingFileSkipsRingLineAndMapsAlarmInputs()
        {
            // The first line is a ring with sensors at records 0 and 1, and the second is linear
            // with a sensor at record 1.
            var lResult = Import(File(LMConfig(true, 2, 1, 0, 1) + LMConfig(false, 2, 1, 1),
                "<pins address=\"3\" pin=\"2\"/><pins address=\"503\" pin=\"2\"/><pins address=\"504\" pin=\"1\"/>"));

            Assert.True(lResult.Item1, lResult.Item2);
            var lConfig = XElement.Parse(lResult.Item2);
            Assert.Equal("true", Param(lConfig, "Circle"));
            // Both ring sensors are absent; only record 1 of the second line appears, as 502.
            Assert.Equal(new[] { 502 }, Addresses(Group(lConfig, 4)));
            Assert.Equal(new[] { 1 }, Addresses(Group(lConfig, 2)));
            Assert.Equal("1=2;", Param(Group(lConfig, 2), "LIPChangeAddrList"));
        }

        [Fact]
        public void ImportErrors()
        {
            // Two lines that are both marked as rings are refused with a specific message.
            var lBoth = Import(File(LMConfig(true, 1, 1, 0) + LMConfig(true, 1, 1, 0), ""));
            Assert.False(lBoth.Item1);
            Assert.StartsWith("Ошибка в файле конфигурации: оба контроллера линии", lBoth.Item2);

            // A file whose lmConfig has no values, and text that is not XML, both give the same
            // generic message.
            Assert.Equal(Tuple.Create(false, "Неверный файл конфигурации!"), Import("<config><lmConfig/></config>"));
            Assert.Equal(Tuple.Create(false, "Неверный файл конфигурации!"), Import("не XML"));

            // Cancellation gives a false flag with an empty message.
            var lCancelled = Import(File(LMConfig(false, 1, 1, 0), ""), new TCallback { FCancel = new CancellationTokenSource() });
            Assert.Equal(Tuple.Create(false, ""), lCancelled);

            // Export always reports that it is not implemented.
            var lExport = new TConfigParse().ConfigExport("", new TCallback(), CancellationToken.None).Result;
            Assert.Equal(Tuple.Create(false, "Экспорт не реализован"), lExport);
        }
    }
}
