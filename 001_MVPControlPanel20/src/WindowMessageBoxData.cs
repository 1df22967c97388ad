/*
 * Holds the title, notification text, checkbox caption and checkbox state, and the captions of two
 * buttons, as one object that a message window can bind to. Each setter stores its value and
 * raises PropertyChanged with the property's own name, so bound controls refresh. The constructor
 * fills every text and clears IsChecked, storing notificationText as ExceptionText. ShowPit is
 * computed from Button2Text on each read and raises no notification of its own.
 */
namespace MVPControlPanel20
{
    using System.ComponentModel;

    using System.Windows;

    /// <summary>
    /// Bound properties must be set through their setters; writing the fields directly would leave
    /// bound controls showing stale values.
    /// </summary>
    internal class WindowMessageBoxData : INotifyPropertyChanged
    {
        private string _title;

        private string _checkBoxText;

        private string _button1Text;

        private string _button2Text;

        private string _exceptionText;

        private bool _isChecked;
        public event PropertyChangedEventHandler PropertyChanged;

        public WindowMessageBoxData(string titleText, string notificationText, string checkBoxText, string button1text, string button2text)
        {
            // While the constructor runs, no handler can be attached yet, so these setters only
            // store values and raise nothing.
            this.IsChecked = false;
            this.ExceptionText = notificationText;
            this.TitleText = titleText;
            this.Button1Text = button1text;
            this.Button2Text = button2text;
            this.CheckBoxText = checkBoxText;
        }            

        public bool IsChecked
        {
            get
            {
                return this._isChecked;
            }
            set
            {
                this._isChecked = value;
                this.RaisePropertyChanged("IsChecked");
            }
        }

        public string TitleText
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
                this.RaisePropertyChanged("TitleText");
            }
        }
    
        public string Button1Text
        {
            get
            {
                return this._button1Text;
            }
            set
            {
                this._button1Text = value;
                this.RaisePropertyChanged("Button1Text");
            }
        }

        public string Button2Text
        {
            get
            {
                return this._button2Text;
            }
            set
            {
                this._button2Text = value;
                this.RaisePropertyChanged("Button2Text");
            }
        }

        public string ExceptionText
        {
            get
            {
                return this._exceptionText;
            }
            set
            {
                this._exceptionText = value;
                this.RaisePropertyChanged("ExceptionText");
            }
        }

        public string CheckBoxText
        {
            get
            {
                return this._checkBoxText;
            }
            set
            {
                this._checkBoxText = value;
                this.RaisePropertyChanged("CheckBoxText");
            }
        }

        /// <summary>
        /// Only an exact empty string hides the element. For example, "" gives Hidden, but null
        /// gives Visible, because null != "" is true. Hidden keeps the element's layout space,
        /// unlike Collapsed.
        /// </summary>
        public Visibility ShowPit
        {
            get
            {
                if ("" != this.Button2Text)
                    return Visibility.Visible;
                else
                    return Visibility.Hidden;
            }
        }
        
        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null dereference. With no subscribers, nothing happens.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
