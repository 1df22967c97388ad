/*
 * Root view model that builds the five page view models at once and hands each the same
 * Main.Instance. The window binds to the page models through the properties below. Their setters
 * swap models without raising PropertyChanged, so a replacement made after binding is not pushed
 * to the view.
 */
using common;
using GuiLogic;
using System.ComponentModel;

namespace MVPControlPanel20
{
	class ApplicationViewModel : INotifyPropertyChanged
	 {
		 private MainViewModel _mainViewModel;
		 private PerformanceViewModel _performanceViewModel;
		 private ApplicationsViewModel _applicationsViewModel;
		 private AboutViewModel _aboutViewModel;
		 private AdvancedViewModel _advancedViewModel;
         private Main _main;

		 public ApplicationViewModel()
		 {
             // A new instance always starts with _main unset, so this always takes the singleton.
             if (_main == null)
             {
                 _main = Main.Instance;
             }
			 // Every child is created eagerly in the constructor, so their constructors run even
			 // for pages never shown.
			 _mainViewModel = new MainViewModel(_main);
			 _performanceViewModel = new PerformanceViewModel(_main);
			 _applicationsViewModel = new ApplicationsViewModel(_main);
			 _aboutViewModel = new AboutViewModel(_main);
			 _advancedViewModel = new AdvancedViewModel(_main);
		 }
		 public MainViewModel mainViewModel
		 {
			 get { return _mainViewModel; }
			 set { _mainViewModel = value; }
		 }
		 public PerformanceViewModel performanceViewModel
		 {
			 get { return _performanceViewModel; }
			 set { _performanceViewModel = value; }
		 }
		 public ApplicationsViewModel applicationsViewModel
		 {
			 get { return _applicationsViewModel; }
			 set { _applicationsViewModel = value; }
		 }
		 public AboutViewModel aboutViewModel
		 {
			 get { return _aboutViewModel; }
			 set { _aboutViewModel = value; }
		 }
		 public AdvancedViewModel advancedViewModel
		 {
			 get { return _advancedViewModel; }
			set { _advancedViewModel = value; }
		 }

		public event PropertyChangedEventHandler PropertyChanged;
		private void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (null != handler)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
