/*
 * Keeps a fixed-size pool of AppRuntime instances and binds each one to at most one account name
 * at a time. GetRuntime hands out the runtime already bound to an account, or binds a free one.
 * SetNumberOfAppRuntime grows or shrinks the pool to the profile's browser limit, starting a
 * processing thread for each new runtime. Both methods lock the shared list, so two callers cannot
 * claim the same free runtime and the list is never changed while it is being searched.
 */
using MassPlanner.ViewModel;
using MassPlanner.DTO.Services;
using MassPlanner.DTO.Utils;
using System;
using System.Collections.Generic;
using ServiceStack;
using System.Linq;

namespace MassPlanner.Service
{
    public class AppRuntimePoolService
    {

        #region Props

        public BrowserProxyService BrowserProxyService { get; set; }
        public ILogService LogService { get; set; }
        public ModelStorageService ModelStorageService { get; set; } 

      
        public List<AppRuntime> AppRuntimeList { get; set; } 
         

        #endregion

        #region Methods

        /// <summary>
        /// The list must exist before SetNumberOfAppRuntime runs, because that method reads its
        /// Count. The initial size comes from the stored profile.
        /// </summary>
        public AppRuntimePoolService(BrowserProxyService browserProxyService, ILogService logService, ModelStorageService modelStorageService)
        { 
            BrowserProxyService = browserProxyService;
            LogService = logService;
            ModelStorageService = modelStorageService;
            AppRuntimeList=new List<AppRuntime>();
            SetNumberOfAppRuntime(ModelStorageService.Profile.MaxSimultaneousBrowsers);
        }

        /// <summary>
        /// Returns null when every runtime is busy with other accounts, so callers must cope with
        /// having no runtime yet. An existing binding always wins over claiming a new runtime.
        /// </summary>
        public AppRuntime GetRuntime(string uniqueAccountName)
        {
            lock (this.AppRuntimeList)
            {
                AppRuntime boundRuntime = AppRuntimeList.FirstOrDefault(x => x.UniqueAccountName == uniqueAccountName);
                if (boundRuntime!=null)
                {
                    return boundRuntime;
                }
                var freeRuntime = AppRuntimeList.FirstOrDefault(x => x.IsFree());
                if (freeRuntime==null)
                {
                    return null;
                }
                // The free runtime is claimed by writing the account name inside the lock, so a
                // later lookup for the same name finds it through the first search.
                freeRuntime.UniqueAccountName = uniqueAccountName;
                return freeRuntime; 
            }    
        } 

        /// <summary>
        /// Shrinking removes only free runtimes. For example, with 5 runtimes and a size of 3, diff
        /// is -2 and up to two free ones are killed. If fewer are free, the loop stops early and
        /// the pool stays larger than requested.
        /// </summary>
        public void SetNumberOfAppRuntime(int size)
        {
            lock (this.AppRuntimeList)
            {
                if (size == AppRuntimeList.Count)
                    return;
                // A positive diff adds that many runtimes, and a negative one removes at most that
                // many. It is taken under the lock, so concurrent calls do not both apply it.
                var diff = size - AppRuntimeList.Count;

                for (int i = 0; i < Math.Abs(diff); i++)
                {
                    if (diff > 0) { 
                        // Each new runtime starts its processing thread straight after it is added
                        // to the list.
                        var appRuntime = new AppRuntime(BrowserProxyService,LogService);
                        AppRuntimeList.Add(appRuntime);
                        appRuntime.StartProcessingThread();
                    }
                    else
                    {
                        var freeRuntime = AppRuntimeList.FirstOrDefault(x=>x.IsFree());
                        if (freeRuntime == null)
                            break;
                        freeRuntime.Kill();
                        AppRuntimeList.Remove(freeRuntime);
                    
                    }
                }
            }
        }
    
        #endregion
    }

}
