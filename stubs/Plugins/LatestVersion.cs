// Stand-in for Plugin.LatestVersion (no registry serves it here): there is no store to reach, so
// opening the app's store page is only reported, and the store's version is the installed one
// unless StoreVersion is set.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionImplementation();
    }

    public class LatestVersionImplementation : ILatestVersion
    {
        static readonly AssemblyName App = (Assembly.GetEntryAssembly() ?? typeof(LatestVersionImplementation).Assembly).GetName();

        public Version StoreVersion { get; set; }

        public Task<bool> IsUsingLatestVersion() => Task.FromResult(App.Version >= (StoreVersion ?? App.Version));

        public Task OpenAppInStore()
        {
            Console.WriteLine("[store] opening the store page of " + App.Name);
            return Task.CompletedTask;
        }
    }
}
