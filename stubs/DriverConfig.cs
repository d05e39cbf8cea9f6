// Stand-in for the configuration dialog library (DriverConfig): the interfaces of its import
// extensions, and a plain stand-in for the dialog itself, with only the members that the
// project's code calls.
using System;
using Jaldevan.Bastion.Com;
using System.Threading;
using System.Threading.Tasks;

namespace DriverConfig
{
    public interface IExtConfigAsyncCallback
    {
        void SetProgress(int APosition, int AMax);
    }

    public interface IExtConfig
    {
        Task<Tuple<bool, string>> ConfigImport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel);
        Task<Tuple<bool, string>> ConfigExport(string AInput, IExtConfigAsyncCallback ACallback, CancellationToken ACancel);
    }

    public interface IDriverConfig
    {
        bool Show(IBCore ACore, int ADriverID);
    }

    /// <summary>
    /// The dialog is not shown: it is taken as closed with OK.
    /// </summary>
    public class TDriverConfig : IDriverConfig
    {
        public bool Show(IBCore ACore, int ADriverID)
        {
            Console.Error.WriteLine($"Диалог настройки драйвера {ADriverID}");
            return true;
        }
    }
}
