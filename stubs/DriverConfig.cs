// Stand-in for the configuration dialog library (DriverConfig): the interfaces of its import
// extensions, with only the members that the project's code calls.
using System;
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
}
