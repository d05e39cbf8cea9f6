/*
 * Converts an XML controller configuration text into a Config XML tree, as a background task.
 * ConfigImport first reads the lmConfig blocks to decide ring mode and rejects the case where both
 * are flagged. It then walks each section into TPunktirSConfig lists, and builds the output XML
 * from those lists only if that whole pass succeeded. The LIP list is shared by the LIP input
 * pass, the alarm pass that searches it through GetLIPItem, and the later serialization. Output
 * parameters are attached through GetItem after the output list exists, so the section order
 * matters.
 */
using DriverConfig;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace PunktirSConfigExt
{
    public class TConfigParse : IExtConfig
    {
        /// <summary>
        /// Returns (true, Config XML text) on success. It returns (false, "") when a loop check
        /// sees cancellation, and (false, the invalid-file message) when any parse or build step
        /// throws; the conflict between the two loop flags gets its own message. Progress on
        /// ACallback runs from 0 to 100 in fixed steps.
        /// </summary>
        public Task<Tuple<bool, string>> ConfigImport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel)
        {
            // Because ACancel is passed to StartNew, a token already cancelled before the work
            // starts leaves the task canceled instead of producing a tuple; after that,
            // cancellation is noticed only by the explicit checks below.
            return Task<Tuple<bool, string>>.Factory.StartNew(() =>
            {
                // Set true only at the end of the parse try block, so any exception during parsing
                // leaves it false and skips the whole build stage.
                var result = false;
                // Parsed items per section; each list later becomes one group Node in the output,
                // and a group is omitted when its list is empty.
                var lPSensItemList = new List<TPunktirSConfig>();
                var lInputItemList = new List<TPunktirSConfig>();
                var zoneLIPItemList = new List<TPunktirSConfig>();
                var outputItemList = new List<TPunktirSConfig>();
                // Pairs of (1-based position of an alarm LIP pin, FAddr of the matching LIP item),
                // filled in the alarm pass and written as the LIPChangeAddrList parameter.
                var lipChangeAddrList = new List<Tuple<int, int>>();
                // Flags taken from the first and second lmConfig blocks; either one set means ring
                // mode, which changes which LIP pins are kept and is written as the Circle
                // parameter.
                var lipLoopPrimary = false;
                var lipLoopSecondary = false;

                ACallback.SetProgress(0, 100);
                try
                {
                    // A malformed document throws here and ends in the invalid-file result through
                    // the outer catch.
                    var lRootElement = XDocument.Parse(AInput).Root;

                    //******************
                    // RULZ обработка lm конфигов

                    var lLMConfigList = lRootElement.Elements("lmConfig").ToList();
                    // True only when a first lmConfig exists and the sixth child of its
                    // globalValues is an element named int with text 1. If globalValues has fewer
                    // than six children, the indexer throws and the outer catch turns that into
                    // the invalid-file result rather than a false flag.
                    lipLoopPrimary = lLMConfigList.Count > 0 && 
                                     lLMConfigList[0].Name == "lmConfig" &&
                                     lLMConfigList[0].Element("globalValues") != null &&
                                     lLMConfigList[0].Element("globalValues").Elements().ToList()[5] != null &&
                                     lLMConfigList[0].Element("globalValues").Elements().ToList()[5].Name == "int" &&
                                     lLMConfigList[0].Element("globalValues").Elements().ToList()[5].Value == "1";
                    // Same test on the second lmConfig block; with fewer than two blocks the flag
                    // stays false.
                    lipLoopSecondary = lLMConfigList.Count > 1 &&
                        lLMConfigList[1].Name == "lmConfig" &&
                        lLMConfigList[1].Element("globalValues") != null &&
                        lLMConfigList[1].Element("globalValues").Elements().ToList()[5] != null &&
                        lLMConfigList[1].Element("globalValues").Elements().ToList()[5].Name == "int" &&
                        lLMConfigList[1].Element("globalValues").Elements().ToList()[5].Value == "1";

                    // The message treats both flags set as both line controllers in slave mode;
                    // ring topology needs exactly one, so import stops before any section is read.
                    if (lipLoopPrimary && lipLoopSecondary)
                    {
                        return new Tuple<bool, string>(false, $"Ошибка в файле конфигурации: оба контроллера линии настроены в ведомый режим."+
                            Environment.NewLine + Environment.NewLine +
                            "Необходимо настроить контроллер либо на линейную топологию (оба контроллера линии в режиме \"ведущий\"), " +
                            "либо на кольцевую (один - \"ведущий\", другой - \"ведомый\").");
                    }

                    ACallback.SetProgress(10, 100);


                    ACallback.SetProgress(20, 100);
                    var lLMConfigContentList = lRootElement.Elements("lmConfig").ToList();
                    // The block index i selects the address bank for its sensors: block 0 gives
                    // addresses 1..500, block 1 gives 501..1000.
                    for (var i = 0; i < lLMConfigContentList.Count; i ++)
                    {
                        // A block whose own loop flag is set contributes no sensors; for example,
                        // with only the second flag set, block 0 is read and block 1 is skipped.
                        if (lipLoopPrimary && i == 0 || lipLoopSecondary && i == 1)
                        {
                            if (ACancel.IsCancellationRequested)
                                return new Tuple<bool, string>(false, "");
                            continue;
                        }

                        var lValueList = lLMConfigContentList[i].Elements("values").ToList();
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                        // values is a flat list in records of 16 entries per LCP; only the first
                        // entry of each record, the type, starts a new item, and the other fields
                        // are read by offset from it.
                        for (var j = 0; j < lValueList.Count; j++)
                        {
                            if (j % 16 == 0)
                            {
                                //RULZ количество LCP - 500
                                if (j / 16 >= 500)
                                    break;

                                // Only records whose type value is 2 become sensor items; a
                                // non-numeric type throws and fails the whole import, unlike the
                                // parameter reads below.
                                if (int.Parse(lValueList[j].Value) == 2)
                                {
                                    // Example: block 1 with j = 32 gives record 2 and lAddr 3, so
                                    // the item address is 1 * 500 + 3 = 503.
                                    var lAddr = j / 16 + 1;
                                    // Sensors take the fixed sensor name, module address 0 and pin
                                    // -1.
                                    var lItem = new TPunktirSConfig(TDevTypeConst.AlarmInput, i * 500 + lAddr, TNamesConst.Sensor, 0, -1);
                                    // A short final record or a non-numeric parameter throws here;
                                    // the catch swallows it and the item is still added with the
                                    // parameters set before the failure.
                                    try
                                    {
                                        // Parameters go into the item's Params in this order:
                                        // type, DMin, DMax and Max from offsets 0..3, then
                                        // CP1..CP4 from offsets 4, 6, 8 and 10. Offsets 5, 7, 9
                                        // and 11..15 are not read.
                                        lItem.AddParam(TParamConst.LCPType, lValueList[j].Value);
                                        lItem.AddParam(TParamConst.LCPDMin, lValueList[j + 1].Value);
                                        lItem.AddParam(TParamConst.LCPDMax, lValueList[j + 2].Value);
                                        lItem.AddParam(TParamConst.LCPMax, lValueList[j + 3].Value);
                                        var lIncrement = 0;
                                        // A CP value is raised by 256 when the record address is
                                        // above 252 and the raw value plus 10 is below that
                                        // address. Example: lAddr 300 and raw 40 gives 50 < 300,
                                        // so CP1 is 296; raw 295 gives 305, not below 300, so CP1
                                        // stays 295. For lAddr up to 252 the raw value is kept.
                                        if (lAddr > 252 && int.Parse(lValueList[j + 4].Value) + 10 < lAddr)
                                            lIncrement = 256;
                                        lItem.AddParam(TParamConst.LCPCP1, (int.Parse(lValueList[j + 4].Value) + lIncrement).ToString());
                                        // lIncrement is recomputed for every CP, so the adjustment
                                        // of one CP never carries over to the next.
                                        if (lAddr > 252 && int.Parse(lValueList[j + 6].Value) + 10 < lAddr)
                                            lIncrement = 256;
                                        else
                                            lIncrement = 0;
                                        lItem.AddParam(TParamConst.LCPCP2, (int.Parse(lValueList[j + 6].Value) + lIncrement).ToString());
                                        if (lAddr > 252 && int.Parse(lValueList[j + 8].Value) + 10 < lAddr)
                                            lIncrement = 256;
                                        else
                                            lIncrement = 0;
                                        lItem.AddParam(TParamConst.LCPCP3, (int.Parse(lValueList[j + 8].Value) + lIncrement).ToString());
                                        if (lAddr > 252 && int.Parse(lValueList[j + 10].Value) + 10 < lAddr)
                                            lIncrement = 256;
                                        else
                                            lIncrement = 0;
                                        lItem.AddParam(TParamConst.LCPCP4, (int.Parse(lValueList[j + 10].Value) + lIncrement).ToString());
                                    }
                                    catch (Exception) { }
                                    // The item is added even when some parameters were not set by
                                    // the try block.
                                    lPSensItemList.Add(lItem);
                                }
                            }
                            if (ACancel.IsCancellationRequested)
                                return new Tuple<bool, string>(false, "");
                        }
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                    }

                    
                    //******************
                    // входы
                    ACallback.SetProgress(30, 100);
                    // A missing inputs element makes Element return null and this call throw,
                    // ending in the invalid-file result; the same holds for lmInputs and outputs
                    // below.
                    var lInputItemContentList = lRootElement.Element("inputs").Elements("pins").ToList();
                    for (var i = 0; i < lInputItemContentList.Count; i++)
                    {
                        // A pin becomes a zone only when it has a dev attribute with a nonzero
                        // value; a missing attribute skips the pin, while a non-numeric one throws
                        // and fails the import.
                        if (lInputItemContentList[i].Attribute("dev") != null && int.Parse(lInputItemContentList[i].Attribute("dev").Value) != 0)
                        {
                            // The address is the pin's position, not a count of kept pins, so
                            // skipped pins leave gaps; for example, keeping pins 1 and 3 gives
                            // addresses 1 and 3.
                            var lAddr = i + 1;
                            string lName;
                            // An empty or missing description falls back to the default name plus
                            // the 1-based position, such as "Вход 4" for the fourth pin.
                            if (lInputItemContentList[i].Attribute("description") != null && lInputItemContentList[i].Attribute("description").Value != "")
                                lName = lInputItemContentList[i].Attribute("description").Value;
                            else
                                lName = TNamesConst.Input + " " + (i + 1);
                            // Inputs use their position as both address and module address, with
                            // pin -1.
                            var lItem = new TPunktirSConfig(TDevTypeConst.Zone, lAddr, lName, i + 1, -1);
                            lInputItemList.Add(lItem);
                        }
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                    }

                    //******************
                    // вход INT
                    ACallback.SetProgress(40, 100);
                    var lLIPInputContentList = lRootElement.Element("lmInputs").Elements("pins").ToList();
                    for (var i = 0; i < lLIPInputContentList.Count; i ++)
                    {
                        // lModuleAddr stays 0 when "address" is absent or not an integer.
                        int.TryParse(lLIPInputContentList[i].Attribute("address")?.Value, out int lModuleAddr);
                        // Pins without an address attribute, or with address 0, are not LIP zones;
                        // a non-numeric address passes TryParse as 0 but throws in int.Parse here,
                        // failing the import.
                        if (lLIPInputContentList[i].Attribute("address") != null && int.Parse(lLIPInputContentList[i].Attribute("address").Value) != 0)
                        {
                            // In linear mode every addressed pin is kept; in ring mode only
                            // addresses up to 500 are kept, and those above 500 are handled by the
                            // alarm pass below.
                            if (!lipLoopPrimary && !lipLoopSecondary)
                            {
                                var lAddr = i + 1;
                                string lName;
                                if (lLIPInputContentList[i].Attribute("description") != null && lLIPInputContentList[i].Attribute("description").Value != "")
                                    lName = lLIPInputContentList[i].Attribute("description").Value;
                                else
                                    lName = TNamesConst.InputLIP + " " + (i + 1);
                                // FModuleAddr comes from the address attribute and FPin from the
                                // pin attribute, and a missing pin attribute throws; these two
                                // fields are what GetLIPItem later matches on.
                                var lItem = new TPunktirSConfig(TDevTypeConst.ZoneLIP, lAddr, lName, lModuleAddr, 
                                    int.Parse(lLIPInputContentList[i].Attribute("pin").Value));
                                zoneLIPItemList.Add(lItem);
                            }
                            else
                            {
                                if (int.Parse(lLIPInputContentList[i].Attribute("address").Value) <= 500)
                                {
                                    if (ACancel.IsCancellationRequested)
                                        return new Tuple<bool, string>(false, "");
                                    var lAddr = i + 1;
                                    string lName;
                                    if (lLIPInputContentList[i].Attribute("description") != null && lLIPInputContentList[i].Attribute("description").Value != "")
                                        lName = lLIPInputContentList[i].Attribute("description").Value;
                                    else
                                        lName = TNamesConst.InputLIP + " " + (i + 1);
                                    var lItem = new TPunktirSConfig(TDevTypeConst.ZoneLIP, lAddr, lName, lModuleAddr,
                                        int.Parse(lLIPInputContentList[i].Attribute("pin").Value));
                                    zoneLIPItemList.Add(lItem);
                                }
                            }
                        }
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                    }


                    
                    //**
                    // RULZ интовые входы аварийные, т.е. если по ним тип имитации или повреждения цепи, то меняем адрес модуля ЛИП в них на адрес этого входа

                    var lLIPInputAlertContentList = lRootElement.Element("lmInputs").Elements("pins").ToList();
                    // Runs after the LIP list is complete because it searches that list; it adds
                    // no items, only address pairs.
                    for (var i = 0; i < lLIPInputAlertContentList.Count; i++)
                    {
                        // In ring mode an address above 500 marks a pin that refers to the LIP
                        // module at that address minus 500. Because | binds tighter than &&, the
                        // middle test means either loop flag is set.
                        if (lLIPInputAlertContentList[i].Attribute("address") != null && 
                            int.Parse(lLIPInputAlertContentList[i].Attribute("address").Value) > 500 &&
                            lipLoopPrimary | lipLoopSecondary && 
                            int.Parse(lLIPInputAlertContentList[i].Attribute("address").Value) > 500)
                        {
                            // Example: the 7th pin with address 503 and pin 2 looks for the LIP
                            // item with module 3 and pin 2; if that item's FAddr is 4, the pair
                            // (7, 4) is recorded. A pin with no match adds nothing.
                            var lModule = GetLIPItem(zoneLIPItemList, int.Parse(lLIPInputAlertContentList[i].Attribute("address").Value) - 500, int.Parse(lLIPInputAlertContentList[i].Attribute("pin").Value));
                            if (lModule != null)
                            {
                                
                                lipChangeAddrList.Add(new Tuple<int, int>(i + 1, lModule.FAddr));
                            }
                        }
                    }

                    //******************
                    // выходы

                    ACallback.SetProgress(50, 100);
                    var lOutputItemContentList = lRootElement.Element("outputs").Elements("pins").ToList();
                    // Output pins follow the same dev and naming rules as inputs, with address and
                    // module address both equal to the 1-based position.
                    for (var i = 0; i < lOutputItemContentList.Count; i++)
                    {
                        if (lOutputItemContentList[i].Attribute("dev") != null && int.Parse(lOutputItemContentList[i].Attribute("dev").Value) != 0)
                        {
                            var lAddr = i + 1;
                            string lName;
                            if (lOutputItemContentList[i].Attribute("description") != null && lOutputItemContentList[i].Attribute("description").Value != "")
                                lName = lOutputItemContentList[i].Attribute("description").Value;
                            else
                                lName = TNamesConst.Output + " " + (i + 1);
                            var lItem = new TPunktirSConfig(TDevTypeConst.Out, lAddr, lName, i+1, -1);
                            outputItemList.Add(lItem);
                        }
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                    }

                    //******************
                    // выходные логики
                    ACallback.SetProgress(50, 100);
                    var lOutputLogicalContentList = lRootElement.Element("outputs").Elements("logicals").ToList();
                    // logicals are matched to outputs by position: the i-th entry applies to the
                    // output at address i + 1, and it is dropped when that pin had dev 0. This
                    // pass and the timing pass must run after the output list is built.
                    for (var i = 0; i < lOutputLogicalContentList.Count; i++)
                    {
                        var lItem = GetItem(outputItemList, i + 1);
                        if (lItem != null)
                        {
                            // A missing attribute adds no Param, so an output may carry any subset
                            // of Action, Mask, OutputType and Timeout.
                            if (lOutputLogicalContentList[i].Attribute("operation") != null)
                                lItem.AddParam(TParamConst.Operation, lOutputLogicalContentList[i].Attribute("operation").Value);
                            if (lOutputLogicalContentList[i].Attribute("mask") != null)
                                lItem.AddParam(TParamConst.Mask, lOutputLogicalContentList[i].Attribute("mask").Value);
                        }
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                    }

                    //******************
                    // выходной тайминг
                    ACallback.SetProgress(60, 100);
                    var lOutputTimingContentList = lRootElement.Element("outputs").Elements("timings").ToList();
                    for (var i = 0; i < lOutputTimingContentList.Count; i++)
                    {
                        // Timings use the same positional match as logicals.
                        var lItem = GetItem(outputItemList, i + 1);
                        if (lItem != null)
                        {
                            if (lOutputTimingContentList[i].Attribute("type") != null)
                                lItem.AddParam(TParamConst.Type, lOutputTimingContentList[i].Attribute("type").Value);
                            if (lOutputTimingContentList[i].Attribute("timeout") != null)
                                lItem.AddParam(TParamConst.Timeout, lOutputTimingContentList[i].Attribute("timeout").Value);
                        }
                        if (ACancel.IsCancellationRequested)
                            return new Tuple<bool, string>(false, "");
                    }
                    // Reached only when every section parsed with no exception and no
                    // cancellation.
                    result = true;
                }
                catch (Exception) { }


                ACallback.SetProgress(60, 100);
                XElement lResultConfig = new XElement("Config");
                if (result)
                {
                    try
                    {
                        // Circle holds the ring-mode flag, written as the text true or false.
                        lResultConfig.Add(
                            new XElement("Params",
                                new XElement("Param", new XAttribute("ID", "Circle"), lipLoopPrimary | lipLoopSecondary))
                        );

                        //******************
                        // входы
                        if (lInputItemList.Count > 0)
                        {
                            // Each non-empty section becomes a group Node with DevType 43 and a
                            // fixed Address: 1 inputs, 2 LIP inputs, 3 outputs, 4 sensors. Each
                            // child Node carries the item's DevType and Address plus its Params
                            // element.
                            var lRootNode = new XElement(
                                new XElement("Node",
                                    new XAttribute("DevType", 43),
                                    new XAttribute("Address", 1),
                                    new XAttribute("Name", "Входы")
                                    )
                                );
                            // Child order follows list order, which is the source pin or record
                            // order.
                            for (var i = 0; i < lInputItemList.Count; i++)
                            {
                                var lItem = new XElement(
                                    new XElement("Node",
                                        new XAttribute("DevType", lInputItemList[i].FDevType),
                                        new XAttribute("Address", lInputItemList[i].FAddr)
                                        )
                                    );
                                lRootNode.Add(lItem);
                                // The item's collected Params, possibly empty, becomes the child's
                                // content.
                                lItem.Add(lInputItemList[i].FParams);
                                if (ACancel.IsCancellationRequested)
                                    return new Tuple<bool, string>(false, "");
                            }
                            lResultConfig.Add(lRootNode);
                        }
                        ACallback.SetProgress(70, 100);

                        //******************
                        // входы LIP
                        if (zoneLIPItemList.Count > 0)
                        {
                            var lRootNode = new XElement(
                                new XElement("Node",
                                    new XAttribute("DevType", 43),
                                    new XAttribute("Address", 2),
                                    new XAttribute("Name", "Входы МВ-С (LIP)")
                                    )
                                );
                            for (var i = 0; i < zoneLIPItemList.Count; i++)
                            {
                                var lItem = new XElement(
                                    new XElement("Node",
                                        new XAttribute("DevType", zoneLIPItemList[i].FDevType),
                                        new XAttribute("Address", zoneLIPItemList[i].FAddr)
                                        )
                                    );
                                lRootNode.Add(lItem);
                                lItem.Add(zoneLIPItemList[i].FParams);
                                if (ACancel.IsCancellationRequested)
                                    return new Tuple<bool, string>(false, "");
                            }
                            lResultConfig.Add(lRootNode);

                            {
                                // RULZ изменить адресацию LIP для аварийных входов
                                string lStr = "";
                                // Builds "FAddr=position;" per pair in recording order, so the
                                // earlier example gives "4=7;"; with no pairs the value is an
                                // empty string.
                                foreach(var changeAddrItem in lipChangeAddrList)
                                {
                                    lStr += changeAddrItem.Item2.ToString() + "=" + changeAddrItem.Item1.ToString() + ";";
                                }

                                // AddFirst places the group's Params ahead of the child Nodes
                                // already added. The parameter is written whenever LIP items were
                                // kept, even with no pairs, and the whole LIP group is absent when
                                // none were kept.
                                lRootNode.AddFirst(
                                    new XElement("Params",
                                        new XElement("Param", new XAttribute("ID", TParamConst.LIPChangeAddrList), lStr))
                                );
                            }
                        }


                        ACallback.SetProgress(80, 100);
                        //******************
                        // выходы
                        if (outputItemList.Count > 0)
                        {
                            var lRootNode = new XElement(
                                new XElement("Node",
                                    new XAttribute("DevType", 43),
                                    new XAttribute("Address", 3),
                                    new XAttribute("Name", "Выходы")
                                    )
                                );
                            for (var i = 0; i < outputItemList.Count; i++)
                            {
                                var lItem = new XElement(
                                    new XElement("Node",
                                        new XAttribute("DevType", outputItemList[i].FDevType),
                                        new XAttribute("Address", outputItemList[i].FAddr)
                                        )
                                    );
                                lRootNode.Add(lItem);
                                lItem.Add(outputItemList[i].FParams);
                                if (ACancel.IsCancellationRequested)
                                    return new Tuple<bool, string>(false, "");
                            }
                            lResultConfig.Add(lRootNode);
                        }

                        ACallback.SetProgress(90, 100);
                        //******************
                        // LS
                        if (lPSensItemList.Count > 0)
                        {
                            var lRootNode = new XElement(
                                new XElement("Node",
                                    new XAttribute("DevType", 43),
                                    new XAttribute("Address", 4),
                                    new XAttribute("Name", "Вибродатчики")
                                    )
                                );
                            for (var i = 0; i < lPSensItemList.Count; i++)
                            {
                                var lItem = new XElement(
                                    new XElement("Node",
                                        new XAttribute("DevType", lPSensItemList[i].FDevType),
                                        new XAttribute("Address", lPSensItemList[i].FAddr)
                                        )
                                    );
                                lRootNode.Add(lItem);
                                lItem.Add(lPSensItemList[i].FParams);
                                if (ACancel.IsCancellationRequested)
                                    return new Tuple<bool, string>(false, "");
                            }
                            lResultConfig.Add(lRootNode);
                        }
                    }
                    catch (Exception) { result = false; }
                }
                ACallback.SetProgress(100, 100);

                // Parse and build failures share this one message.
                if (!result)
                    return new Tuple<bool, string>(false, "Неверный файл конфигурации!");
                // The text is the serialized Config element: its Params first, then the groups in
                // the order 1, 2, 3, 4.
                return new Tuple<bool, string>(true, lResultConfig.ToString());

            }, ACancel);
        }


        public Task<Tuple<bool, string>> ConfigExport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel)
        {
            return Task<Tuple<bool, string>>.Factory.StartNew(() =>
            {
                return new Tuple<bool, string>(false, "Экспорт не реализован");
            }, ACancel);
        }

        /// <summary>
        /// Linear search that returns the first item whose FAddr equals AAddr, or null if there is
        /// none; used to attach output parameters by address.
        /// </summary>
        private TPunktirSConfig GetItem(List<TPunktirSConfig> AItemList, int AAddr)
        {
            TPunktirSConfig lResult = null;
            for (var i = 0; i < AItemList.Count; i++)
            {
                if (AItemList[i].FAddr == AAddr)
                {
                    lResult = AItemList[i];
                    break;
                }
            }
            return lResult;
        }

        /// <summary>
        /// Returns the first item whose module address and pin both match, or null; later
        /// duplicates are never found.
        /// </summary>
        private TPunktirSConfig GetLIPItem(List<TPunktirSConfig> AItemList, int ALIPAddr, int APin)
        {
            TPunktirSConfig lResult = null;
            for (var i = 0; i < AItemList.Count; i++)
            {
                if (AItemList[i].FModuleAddr == ALIPAddr && AItemList[i].FPin == APin)
                {
                    lResult = AItemList[i];
                    break;
                }
            }
            return lResult;
        }
    }
}
