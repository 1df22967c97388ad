/*
 * Binds the performance buttons to the controller. The two *IsChecked properties pass reads and
 * writes straight to _main, through getVV/setVV and getGeneralHP/setGeneralHP. The *IsEnabled
 * getters read license flags from GuiLogic.Main.Instance. Outside design mode nothing is cached,
 * so every read reflects the controller's current value.
 */
using System.ComponentModel;

namespace MVPControlPanel20
{
    internal class PerformanceViewModel : INotifyPropertyChanged
    {
        private GuiLogic.Main _main;

        #region constructors

        public PerformanceViewModel() : base()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor, then stores the controller; without this
        /// overload _main stays null.
        /// </summary>
        public PerformanceViewModel(GuiLogic.Main _main)
            : this()
        {
            this._main = _main;
        }

        #endregion constructors

        #region Properties

        public bool btnVSIsChecked
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getVV();
                }
            }
            set
            {
                if (!MainWindow.IsDesignMode)
                {
                    _main.setVV(value);
                }

                RaisePropertyChanged("btnVSIsChecked");
            }
        }

        public bool btnHFIsChecked
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getGeneralHP();
                }
            }
            set
            {
                if (!MainWindow.IsDesignMode)
                {
                    _main.setGeneralHP(value);
                }

                RaisePropertyChanged("btnHFIsChecked");
            }
        }

        /// <summary>
        /// The getter reports VVEnabledByLicense, but the setter writes the VV feature state
        /// through setVV, not the license flag. In design mode it reads true.
        /// </summary>
        public bool btnVVIsEnabled
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return true;
                }
                else
                {
                    return GuiLogic.Main.Instance.VVEnabledByLicense;
                }
            }
            set
            {
                if (!MainWindow.IsDesignMode)
                {
                    _main.setVV(value);
                }
                RaisePropertyChanged("btnVVIsEnabled");
            }
        }

        /// <summary>
        /// Mirrors btnVVIsEnabled for HP: it reads HPEnabledByLicense and writes through
        /// setGeneralHP, and reads false in design mode.
        /// </summary>
        public bool btnHPIsEnabled
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return GuiLogic.Main.Instance.HPEnabledByLicense;
                }
            }
            set
            {
                if (!MainWindow.IsDesignMode)
                {
                    _main.setGeneralHP(value);
                }
                RaisePropertyChanged("btnHPIsEnabled");
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        /// <summary>
        /// Each setter raises only its own property name, so bindings to the other three properties
        /// are not refreshed by that call.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            // take a copy to prevent thread issues
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
