/*
 * Exposes controller state to the main window's WPF bindings. Most getters read live from
 * GuiLogic.Main, either the _main passed to the constructor or the static GuiLogic.Main.Instance,
 * rather than returning a stored value. Most setters write back to the controller and then raise
 * PropertyChanged. Members that use _main mostly branch on MainWindow.IsDesignMode and return
 * fixed defaults there. SetMainWindowMember attaches the window after construction: until then
 * ModeStatusText returns an empty string and BtnONOFFIsChecked skips its window updates, and once
 * attached a toggle refreshes the tray icon, the two feature buttons, the window icon and the
 * connectivity arrows in that order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace MVPControlPanel20
{
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Null until SetMainWindowMember runs; ModeStatusText and BtnONOFFIsChecked check it for
        /// null before using it.
        /// </summary>
        private MainWindow _mainWindow;
        /// <summary>
        /// Set only by the one-argument constructor; with the parameterless one it stays null.
        /// </summary>
        private GuiLogic.Main _main;

        private string _licenseStatusText;
        private bool _isHPChecked;
        private bool _isVVChecked;
        /// <summary>
        /// Cache behind WindowIcon, filled lazily by its getter and replaced whenever
        /// BtnONOFFIsChecked is assigned.
        /// </summary>
        private System.Windows.Media.ImageSource _windowIcon;
        private bool _btnONOFFIsChecked;

        #region constructors

        /// <summary>
        /// Leaves _main null; the one-argument overload is the one that connects the view model to
        /// the controller.
        /// </summary>
        public MainViewModel() : base()
        {
        }

        public MainViewModel(GuiLogic.Main _main)
        {
            this._main = _main;
        }

        #endregion constructors

        #region Properties

        /// <summary>
        /// The getter refreshes _isVVChecked from GuiLogic.Main.Instance.getVV() on every read. The
        /// setter therefore only stores the value and raises PropertyChanged so bindings re-read;
        /// it does not pass the value to the controller, and the next get overwrites it.
        /// </summary>
        public bool IsVVChecked
        {
            get
            {
                _isVVChecked = GuiLogic.Main.Instance.getVV();
                return _isVVChecked;
            }
            set
            {
                _isVVChecked = value;
                RaisePropertyChanged("IsVVChecked");
            }
        }

        /// <summary>
        /// Same scheme as IsVVChecked, backed by getGeneralHP(): assigning raises the notification,
        /// but the next read returns the controller's value.
        /// </summary>
        public bool IsHPChecked
        {
            get
            {
                _isHPChecked = GuiLogic.Main.Instance.getGeneralHP();
                return _isHPChecked;
            }
            set
            {
                _isHPChecked = value;
                RaisePropertyChanged("IsHPChecked");
            }
        }

        /// <summary>
        /// Re-read from GuiLogic.Main.Instance.LicenseText on each get, so an assignment only
        /// prompts bindings to fetch the current text.
        /// </summary>
        public string LicenseStatusText
        {
            get
            {
                _licenseStatusText = GuiLogic.Main.Instance.LicenseText;
                return _licenseStatusText;
            }
            set
            {
                _licenseStatusText = value;
                RaisePropertyChanged("LicenseStatusText");
            }
        }

        /// <summary>
        /// Chooses a window resource string by render mode: D_MODE maps to the "D_MODE" resource
        /// and every other mode to "I_MODE". The lookup goes through _mainWindow.FindResource,
        /// which throws if the key is absent, so before SetMainWindowMember the result is "".
        /// Assignments are discarded.
        /// </summary>
        public string ModeStatusText
        {
            get
            {
                string str;
                common.ERenderMode mode = GuiLogic.Main.Instance.getMode();
                if (_mainWindow != null)
                {
                    if (mode == common.ERenderMode.D_MODE)
                    {
                        str = (string)_mainWindow.FindResource("D_MODE");
                    }
                    else
                    {
                        str = (string)_mainWindow.FindResource("I_MODE");
                    }
                }
                else
                {
                    str = "";
                }

                return (str);
            }
            set
            {
            }
        }

        /// <summary>
        /// Visible only while GuiLogic.Main.Instance.ProblemRunning is true, and always collapsed
        /// in design mode. It is computed on every read and has no setter, so bindings update only
        /// when PropertyChanged is raised for this name.
        /// </summary>
        public System.Windows.Visibility ProblemTriangleVisibility
        {
            get
            {
                if (!MainWindow.IsDesignMode)
                {
                    if (!GuiLogic.Main.Instance.ProblemRunning)
                    {
                        return (System.Windows.Visibility.Collapsed);
                    }
                    else
                    {
                        return (System.Windows.Visibility.Visible);
                    }
                }
                else
                {
                    return (System.Windows.Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// Defaults to visible. The power status is queried only outside design mode and only when
        /// _main.isPowerEnabled() is true; for example, with power control disabled, the element
        /// shows whatever getPowerStatus() would report.
        /// </summary>
        public System.Windows.Visibility D_vent_on_Visibility
        {
            get
            {
                bool isDgpuPowerOn = true;

                if (!MainWindow.IsDesignMode && _main.isPowerEnabled())
                {
                    isDgpuPowerOn = _main.getPowerStatus();
                }

                if (isDgpuPowerOn)
                {
                    return (System.Windows.Visibility.Visible);
                }
                else
                {
                    return (System.Windows.Visibility.Collapsed);
                }
            }
        }

        /// <summary>
        /// In design mode it reads false and the setter skips the controller write. Either way, the
        /// setter sets _mainWindow._ni.Visible to the new value before notifying.
        /// </summary>
        public bool ckbTrayIsChecked
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getMinimizeToTrayState();
                }
            }
            set
            {
                if (!MainWindow.IsDesignMode)
                {
                    _main.setMinimizeToTrayState(value);
                }
                _mainWindow._ni.Visible = value;
                RaisePropertyChanged("ckbTrayIsChecked");
            }
        }

        /// <summary>
        /// Read from _main.getVirtu() each time, or fixed at true in design mode.
        /// </summary>
        public bool BtnONOFFIsChecked
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    _btnONOFFIsChecked = true;
                }
                else
                {
                    _btnONOFFIsChecked = _main.getVirtu();
                }
                return _btnONOFFIsChecked;
            }
            set
            {
                _btnONOFFIsChecked = value;
                // The controller is updated before the window refreshes below, so any of those
                // that query the controller see the new state.
                if (!MainWindow.IsDesignMode)
                {
                    _main.setVirtu(_btnONOFFIsChecked);
                }
                if (_mainWindow != null)
                {
                    _mainWindow.UpdateTrayIcon(MainWindow.EupdateTrayIconParams.e_param_virtu_state);
                    _mainWindow.btnHF.IsEnabled = _mainWindow.IsButtonHPEnabled();
                    _mainWindow.btnVS.IsEnabled = _mainWindow.IsButtonVVEnabled();
                }

                // Icon choice: on gives icon_on_32. Off gives icon_off_alert_32 when
                // isProblemRunning() returns anything other than PM_OK, and icon_off_32 otherwise.
                // Assigning WindowIcon raises its own change notification.
                if (value)
                {
                    WindowIcon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("Images/TaskbarIcons/icon_on_32.ico", UriKind.RelativeOrAbsolute)).Stream);
                }
                else
                {
                    if (GuiLogic.Main.Instance.isProblemRunning() != GuiLogic.Main.EProblemMsg.PM_OK)
                    {
                        WindowIcon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("Images/TaskbarIcons/icon_off_alert_32.ico", UriKind.RelativeOrAbsolute)).Stream);
                    }
                    else
                    {
                        WindowIcon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("Images/TaskbarIcons/icon_off_32.ico", UriKind.RelativeOrAbsolute)).Stream);
                    }
                }
                if (_mainWindow != null)
                {
                    _mainWindow.SetConnectivityArrows();
                }

                RaisePropertyChanged("BtnONOFFIsChecked");
            }
        }

        /// <summary>
        /// Built on first read from BtnONOFFIsChecked, which queries the controller. This first
        /// load picks only the on or off icon; the alert variant appears only when the
        /// BtnONOFFIsChecked setter runs.
        /// </summary>
        public System.Windows.Media.ImageSource WindowIcon
        {
            get
            {
                if (_windowIcon == null)
                {
                    if (BtnONOFFIsChecked)
                    {
                        _windowIcon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("Images/TaskbarIcons/icon_on_32.ico", UriKind.RelativeOrAbsolute)).Stream);
                    }
                    else
                    {
                        _windowIcon = BitmapFrame.Create(System.Windows.Application.GetResourceStream(new Uri("Images/TaskbarIcons/icon_off_32.ico", UriKind.RelativeOrAbsolute)).Stream);
                    }
                }
                return _windowIcon;
            }
            set
            {
                _windowIcon = value;
                RaisePropertyChanged("WindowIcon");
            }
        }

        /// <summary>
        /// The four InGameIcon_* properties act as one radio group over a single stored location.
        /// Each getter compares getInGameIconLocation() with its own value, so at most one reads
        /// true. Assigning false does nothing, so only the option being checked writes to the
        /// controller. In design mode UL reads true and the others false.
        /// </summary>
        public bool InGameIcon_UL
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return true;
                }
                else
                {
                    return _main.getInGameIconLocation() == GuiLogic.Main.EIconLocation.EIL_UL;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconLocation(GuiLogic.Main.EIconLocation.EIL_UL);
                    }

                    RaisePropertyChanged("InGameIcon_UL");
                }
            }
        }

        /// <summary>
        /// Same scheme as InGameIcon_UL, for EIL_UR; only an assignment of true is acted on.
        /// </summary>
        public bool InGameIcon_UR
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getInGameIconLocation() == GuiLogic.Main.EIconLocation.EIL_UR;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconLocation(GuiLogic.Main.EIconLocation.EIL_UR);
                    }

                    RaisePropertyChanged("InGameIcon_UR");
                }
            }
        }

        /// <summary>
        /// Same scheme for EIL_LL.
        /// </summary>
        public bool InGameIcon_LL
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getInGameIconLocation() == GuiLogic.Main.EIconLocation.EIL_LL;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconLocation(GuiLogic.Main.EIconLocation.EIL_LL);
                    }

                    RaisePropertyChanged("InGameIcon_LL");
                }
            }
        }

        /// <summary>
        /// Same scheme for EIL_LR.
        /// </summary>
        public bool InGameIcon_LR
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getInGameIconLocation() == GuiLogic.Main.EIconLocation.EIL_LR;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconLocation(GuiLogic.Main.EIconLocation.EIL_LR);
                    }

                    RaisePropertyChanged("InGameIcon_LR");
                }
            }
        }

        /// <summary>
        /// Same radio-group scheme over getInGameIconState(): SHOW, SHOW_FEW and HIDE exclude each
        /// other, and only an assignment of true stores a state. In design mode SHOW reads true.
        /// </summary>
        public bool IconStateShow
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return true;
                }
                else
                {
                    return _main.getInGameIconState() == GuiLogic.Main.EIconState.EIS_SHOW;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconState(GuiLogic.Main.EIconState.EIS_SHOW);
                    }

                    RaisePropertyChanged("IconStateShow");
                }
            }
        }

        /// <summary>
        /// Reads true only when the stored state is EIS_SHOW_FEW; assigning false is ignored.
        /// </summary>
        public bool IconStateShowFew
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getInGameIconState() == GuiLogic.Main.EIconState.EIS_SHOW_FEW;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconState(GuiLogic.Main.EIconState.EIS_SHOW_FEW);
                    }

                    RaisePropertyChanged("IconStateShowFew");
                }
            }
        }

        /// <summary>
        /// Reads true only when the stored state is EIS_HIDE; assigning false is ignored.
        /// </summary>
        public bool IconStateHide
        {
            get
            {
                if (MainWindow.IsDesignMode)
                {
                    return false;
                }
                else
                {
                    return _main.getInGameIconState() == GuiLogic.Main.EIconState.EIS_HIDE;
                }
            }
            set
            {
                if (value)
                {
                    if (!MainWindow.IsDesignMode)
                    {
                        _main.setInGameIconState(GuiLogic.Main.EIconState.EIS_HIDE);
                    }

                    RaisePropertyChanged("IconStateHide");
                }
            }
        }

        /// <summary>
        /// Read straight from _main, with no design-mode branch and no setter.
        /// </summary>
        public bool GameIconGroupAndGamesListEnabled
        {
            get
            {
                return _main.inGameIconGroupAndGamesListEnabled();
            }
        }

        /// <summary>
        /// Rebuilt from disk on every read. It loads aboutLogo.enc from the install directory,
        /// passes the bytes through ShiftCryptor.decryptToByteArray, and decodes the result as an
        /// image. If either step returns null, the property returns null and bound controls show no
        /// image.
        /// </summary>
        public BitmapImage CustomLogoImage
        {
            get
            {
                string filePath = common.GeneralData.m_installDirectory + "\\aboutLogo.enc";

                byte[] fileData = common.utils.readByteArrayFromFile(filePath);

                if (fileData == null)
                {
                    return null;
                }
                else
                {
                    byte[] decyptedFileData = common.ShiftCryptor.decryptToByteArray(fileData);

                    if (decyptedFileData == null)
                    {
                        return null;
                    }
                    else
                    {
                        MemoryStream streamBitmapImage = new MemoryStream(decyptedFileData);
                        BitmapImage bitmapImage = new BitmapImage();
                        bitmapImage.BeginInit();
                        bitmapImage.StreamSource = streamBitmapImage;
                        // OnLoad decodes the whole image during EndInit, so afterwards the bitmap
                        // no longer depends on the MemoryStream.
                        bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                        bitmapImage.EndInit();
                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that created it.
                        bitmapImage.Freeze();
                        return bitmapImage;
                    }
                }
            }
        }

        #endregion Properties

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        /// <summary>
        /// Attaches the window. Outside design mode it also sets the initial enabled state of btnHF
        /// and btnVS and hides CBH when the license does not enable HP; Hidden, unlike Collapsed,
        /// keeps CBH's layout space.
        /// </summary>
        public void SetMainWindowMember(MainWindow mainWindow)
        {
            _mainWindow = mainWindow;

            if (!MainWindow.IsDesignMode)
            {
                _mainWindow.btnHF.IsEnabled = _mainWindow.IsButtonHPEnabled();
                _mainWindow.btnVS.IsEnabled = _mainWindow.IsButtonVVEnabled();
                if (!GuiLogic.Main.Instance.HPEnabledByLicense)
                {
                    _mainWindow.CBH.Visibility = System.Windows.Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Property names are passed as literal strings and must match the property names exactly,
        /// or bound controls will not refresh.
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
