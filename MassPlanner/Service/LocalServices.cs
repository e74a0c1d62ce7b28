/*
 * Helpers for the view-model collections and for the app's lifetime. They batch changes to an
 * ObservableRangeCollection into one reset notification and switch the thread culture. They also
 * run the restart and exit sequences, which save the model, stop the browser processes and tray
 * icon, and then kill the current process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using MassPlanner.Domain.Base;
using MassPlanner.DTO.Services;

namespace MassPlanner.Service
{
    internal class LocalServices
    { 
        /// <summary>
        /// Compares using the given comparer. E.g. list {A,B} and newList {B,C} remove A, call
        /// removeItemCallback for A, append C and return true. Matching items keep their place, and
        /// Except drops duplicates from the items to add. Events are suspended so bound views get
        /// one reset instead of one event per item.
        /// </summary>
        public static bool SynchronizeLists<T>(IEnumerable<T> newList , ObservableRangeCollection<T> list, IEqualityComparer<T> comparer, Action<T> removeItemCallback = null)
        {
            var toAdd = newList.Except(list, comparer).ToList();
            var toRemove = list.Except(newList, comparer).ToList();

            list.SuspendCollectionChangedEvent();
            list.RemoveRange(toRemove);

            if (removeItemCallback != null)
            {
                foreach (var t in toRemove)
                {
                    removeItemCallback(t);
                }
            }

            list.AddRange(toAdd);
            list.ResumeCollectionChangedEvent();
            list.SendResetNotification();
            return toAdd.Any() || toRemove.Any();
        }


        public static void AddRange<T>(ObservableRangeCollection<T> collection, IEnumerable<T> items)
        {
            collection.SuspendCollectionChangedEvent();
            collection.AddRange(items);
            collection.ResumeCollectionChangedEvent();
            collection.SendResetNotification();
        }

        /// <summary>
        /// Affects only the calling thread, and an unknown culture name throws before anything
        /// changes. Refresh then updates the bound localized strings.
        /// </summary>
        public static void ChangeCulture(string currentCulture)
        {

            CultureInfo ci = new CultureInfo(currentCulture);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            View.Tools.LocalizedStringsWrapper.Refresh();
        }

        public static void RestartApp()
        {
            // Saving comes first because the Kill at the end ends the process without any normal
            // shutdown.
            var modelStorage = IOCProvider.Instance.Get<ModelStorageService>();
            modelStorage.Save(true);
             
            var browserProxyService = IOCProvider.Instance.Get<BrowserProxyService>();
            browserProxyService.KillAll();
            KillExistingControlCenter();
            var systrayIconService = IOCProvider.Instance.Get<SystrayIconService>();
            systrayIconService.Close();
            // Released before StartMainProcess, so the new process does not find it held.
            CampaignServices.ReleaseUniqueInstanceMutex();
            CampaignServices.StartMainProcess(true);


            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }


        /// <summary>
        /// Writes a stopCC.mp file containing STOP to the local folder; it does not end any process
        /// itself.
        /// </summary>
        public static void KillExistingControlCenter()
        {
            try
            {
                var fileName = CampaignServices.GetFullLocalPath("stopCC.mp");
                if (System.IO.File.Exists(fileName))
                {
                    System.IO.File.Delete(fileName);
                }
                System.IO.File.WriteAllText(fileName, "STOP");
            }
            catch (Exception ex)
            {
                CampaignServices.LogException(ex, "KillExistingControlCenter");
            }
        }

        public static void SaveAndExit(bool skipControlCenter = false)
        {
            var modelStorage = IOCProvider.Instance.Get<ModelStorageService>();
            modelStorage.Save(true);

            var browserProxyService = IOCProvider.Instance.Get<BrowserProxyService>();
            browserProxyService.KillAll();
            if (!skipControlCenter)
            {
                KillExistingControlCenter();
            }
            var systrayIconService = IOCProvider.Instance.Get<SystrayIconService>();
            systrayIconService.Close();
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }


        /// <summary>
        /// Kills the process without saving anything.
        /// </summary>
        public static void FastQuit()
        {
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

    }
}
