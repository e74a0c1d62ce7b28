/*
 * Base view model giving every view model a shared Random and the ModelStorageService resolved
 * from IOCProvider on each access.
 */
using System;
using GalaSoft.MvvmLight;
using MassPlanner.Service;
using MassPlanner.DTO.Services;

namespace MassPlanner.ViewModel
{
    public class BaseViewModel : ViewModelBaseEx
    {
        protected static Random rnd = new Random();

        public ModelStorageService ModelStorage
        {
            get { return IOCProvider.Instance.Get<ModelStorageService>(); }
        }
    }
}
