using System;
using System.IO;
using GalaSoft.MvvmLight.Threading;
using MassPlanner.DTO.Services;
using MassPlanner.Service;
using StructureMap;

namespace MassPlanner.Tests
{
    /// <summary>
    /// Runs a test in a fresh working folder (ModelStorageService keeps CampaignData relative to it)
    /// with the program's storage registered, and removes the folder after.
    /// </summary>
    internal sealed class TempWorkingStorage : IDisposable
    {
        private readonly string previousDirectory = Directory.GetCurrentDirectory();

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "MassPlannerTests_" + Guid.NewGuid().ToString("N"));

        public TempWorkingStorage(Action<IInitializationExpression> registrations = null)
        {
            Directory.CreateDirectory(Folder);
            Directory.SetCurrentDirectory(Folder);
            DispatcherHelper.Initialize();
            IOCProvider.Instance.Register(x =>
            {
                x.ForSingletonOf<ModelStorageService>().Use<ModelStorageService>();
                registrations?.Invoke(x);
            });
        }

        public void Dispose()
        {
            Directory.SetCurrentDirectory(previousDirectory);
            Directory.Delete(Folder, true);
        }
    }
}
