/*
 * Holds one parsed device: its type, address, name, module address and pin, plus a Params XML
 * element that collects named parameter values as they are added.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace PunktirSConfigExt
{
    public class TPunktirSConfig
    {
        public List<TPunktirSConfig> FChildList = new List<TPunktirSConfig>();
        public readonly int FDevType;
        public readonly int FAddr;
        public readonly string FName;
        public readonly XElement FParams = new XElement("Params");

        public readonly int FModuleAddr;
        public readonly int FPin;

        /// <summary>
        /// APin defaults to -1, the value the parser uses for items that have no pin.
        /// </summary>
        public TPunktirSConfig(int ADevType, int AAddr, string AName, int AModuleAddr, int APin = -1)
        {
            FDevType = ADevType;
            FAddr = AAddr;
            FName = AName;
            FModuleAddr = AModuleAddr;
            FPin = APin;
        }

        public void AddParam(string AName, string AValue)
        {
            // Each call appends a Param element with the name as ID and the value as text;
            // repeated names give repeated elements in call order.
            FParams.Add(new XElement("Param", new XAttribute("ID", AName), AValue));
        }

        public void AddChild(TPunktirSConfig AChild)
        {
            FChildList.Add(AChild);
        }
    }
}
