/*
 * Drives the applications page. It exposes the game list from Main, tracks the one game marked as
 * selected, and offers a command that picks an .exe file and starts a new GameItem from its name.
 * A chosen file becomes CurrentGameItem, so the selection flag moves to the new item before its
 * names are filled in.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using common;
using GuiLogic;
using System.Windows;
using System.Security.Principal;
using Microsoft.Win32;

namespace MVPControlPanel20
{
    class ApplicationsViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<GameItem> _CbItems;
        private GameItem _currentItem;
        public event PropertyChangedEventHandler PropertyChanged;
        private Main _main;

        /// <summary>
        /// Leaves _main unset, which is enough in design mode, where CbItems never reads _main.
        /// </summary>
        public ApplicationsViewModel()
        {
            _CbItems = new ObservableCollection<GameItem>();
        }
        public ApplicationsViewModel(Main _main)
            : this()
        {
            this._main = _main;
        }
        public ObservableCollection<GameItem> CbItems
        {
            get
            {
                // Outside design mode every get replaces the field with a fresh list from Main, so
                // anything assigned through the setter lasts only until the next read.
                if (!MainWindow.IsDesignMode)
                {
                    _CbItems = _main.getGamesList();
                }
                return _CbItems; 
            }
            set
            {
                _CbItems = value;
                RaisePropertyChanged("CbItems");
            }
        }
        public GameItem CurrentGameItem
        {
            get
            {
                return _currentItem;
            }
            set
            {
                // The previous item is cleared before the new one is set, which keeps at most one
                // item flagged IsGameSelected through this property. Null is accepted and simply
                // clears the flag.
                if (_currentItem != null)
                {   
                   _currentItem.IsGameSelected = false; 
                }


                _currentItem = value;
                if (_currentItem != null)
                {
                    _currentItem.IsGameSelected = true;
                }

                RaisePropertyChanged("CurrentGameItem");               
            }
        }

        public bool singleGPUDescriptor
        {
            get
            {
                // Queried from native code on every read, not cached.
                return NativeMethods.singleGPUDescriptor();
            }
        }
        
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void OpenFDExecute()
        {
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".exe";
            dlg.Filter = "Exe Files (.exe)|*.exe";

            Nullable<bool> result = dlg.ShowDialog();
            if (result == true)
            {
                GameItem g = new GameItem();
                CurrentGameItem = g;

                string name = dlg.FileName;
                // Example: "C:\Games\foo.exe" gives ExactName "foo.exe". The steps below cut at
                // the last '.' and then after the last '\' to get FriendlyName "foo".
                name = name.Substring(name.LastIndexOf('\\')+1);
                CurrentGameItem.ExactName = name;
                string friendlyName = dlg.FileName;
                friendlyName = friendlyName.Substring(0, friendlyName.LastIndexOf('.'));
                friendlyName = friendlyName.Substring(friendlyName.LastIndexOf('\\')+1);
                CurrentGameItem.FriendlyName = friendlyName;
            }
        }

        private bool CanOpenFDExecute()
        {
            return true;
        }

        public ICommand OpenFD
        {
            get
            {
                return new RelayCommand(OpenFDExecute, CanOpenFDExecute);
            }
        }
    }
}
