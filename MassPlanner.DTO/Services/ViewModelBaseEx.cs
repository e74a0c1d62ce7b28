using System.Runtime.CompilerServices;
using GalaSoft.MvvmLight;

namespace MassPlanner.DTO.Services
{
    /// <summary>
    /// MVVM Light view model base whose RaisePropertyChanged() names the calling property.
    /// </summary>
    public class ViewModelBaseEx : ViewModelBase
    {
        /// <summary>
        /// Called without an argument from a property setter, raises PropertyChanged for that
        /// property.
        /// </summary>
        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.RaisePropertyChanged(propertyName);
        }
    }
}
