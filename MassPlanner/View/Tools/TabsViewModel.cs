/*
 * Selection state of a set of tabs or menu entries. SelectedIndex binds to a TabControl, and
 * IsSelected[i] tells whether entry i is the selected one (for highlighting menu buttons).
 * TabClick takes the index as text. A callback registered for an index runs each time that
 * index is selected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;

namespace MassPlanner.View.Tools
{
    public class TabsViewModel : ViewModelBase
    {
        private readonly Dictionary<int, Action> selectedIndexCallbacks = new Dictionary<int, Action>();
        private int _selectedIndex = -1;

        public TabsViewModel(int numberOfTabs, int selectedIndex = 0)
        {
            IsSelected = new ObservableCollection<bool>(Enumerable.Repeat(false, numberOfTabs));
            SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// One flag per entry; only the selected entry's flag is true.
        /// </summary>
        public ObservableCollection<bool> IsSelected { get; private set; }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (_selectedIndex >= 0 && _selectedIndex < IsSelected.Count) IsSelected[_selectedIndex] = false;
                _selectedIndex = value;
                if (_selectedIndex >= 0 && _selectedIndex < IsSelected.Count) IsSelected[_selectedIndex] = true;
                RaisePropertyChanged();
                Action callback;
                if (selectedIndexCallbacks.TryGetValue(_selectedIndex, out callback)) callback();
            }
        }

        public void TabClick(string index)
        {
            SelectedIndex = int.Parse(index);
        }

        public void RegisterSelectedIndexCallback(int index, Action callback)
        {
            selectedIndexCallbacks[index] = callback;
        }
    }
}
