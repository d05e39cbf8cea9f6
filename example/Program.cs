// The host's part: what the configuration dialog library does with the import extension.
using System;
using System.IO;
using System.Threading;
using DriverConfig;
using PunktirSConfigExt;

namespace Example
{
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
            if (AArgs.Length == 2 && AArgs[0] == "import")
                return Import(File.ReadAllText(AArgs[1]));
            Console.Error.WriteLine("Использование: import FILE");
            return 2;
        }

        private static int Import(string AText)
        {
            var lResult = new TConfigParse().ConfigImport(AText, new TProgress(), CancellationToken.None).Result;
            Console.WriteLine(lResult.Item1);
            Console.WriteLine(lResult.Item2);
            return lResult.Item1 ? 0 : 1;
        }
    }
}
