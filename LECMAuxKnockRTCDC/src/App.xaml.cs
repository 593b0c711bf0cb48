/*
 * Sets up the WPF application: it registers the chart library's license, adjusts one of its chart
 * themes, pins the culture to en-US and restores the saved light or dark theme. The constructor
 * hooks the exit, startup and unhandled-exception events. OnStartup sets the culture before the
 * base call raises Startup, which then applies the saved theme. On exit the current Theme is
 * written back to the user settings.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

using LECMAuxPlatform.Core.Enumerations;

using SciChart.Charting;
using SciChart.Charting.Themes;
using SciChart.Charting.Visuals;

namespace LECMAuxKnockRTCDC
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : INotifyPropertyChanged
	{
		#region Constructors
		public App()
		{
			Current.DispatcherUnhandledException += OnUnhandledException;
			Current.Exit += OnAppExit;
			Current.Startup += OnAppStartup;

			ValidateSciChartLicense();
			OverrideSciChartThemes();
		}
		#endregion // Constructors


		#region Overrides
		/// <summary>
		/// The culture is set before base.OnStartup, because the base call raises Startup, and the
		/// theme is only loaded in that handler.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
			SetLanguageOnStartup();

			base.OnStartup(e);
		}
		#endregion // Overrides


		#region EventHandlers
		private void OnAppStartup(object sender, StartupEventArgs e)
		{
			SetActiveThemeOnStartup();
		}

		/// <summary>
		/// The name written here is read back case-insensitively by SetActiveThemeOnStartup on the
		/// next run.
		/// </summary>
		private void OnAppExit(object sender, ExitEventArgs e)
		{
			// save theme
			LECMAuxKnockRTCDC.Properties.Settings.Default.AppTheme = Theme.ToString();

			LECMAuxKnockRTCDC.Properties.Settings.Default.Save();
		}

		#endregion // EventHandlers


		#region Events
		public event PropertyChangedEventHandler PropertyChanged;
		#endregion // Events


		#region Operations
		/// <summary>
		/// Raises PropertyChanged on every set, even when the value does not change.
		/// </summary>
		public AppTheme Theme
		{
			get { return mAppTheme; }
			private set
			{
				mAppTheme = value;
				PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(Theme)));
			}
		}

		public ResourceDictionary ThemeDictionary
		{
			// Uses the first merged dictionary declared in App.xaml as the theme slot, so App.xaml
			// must declare at least one.
			get { return Resources.MergedDictionaries[0]; }
		}

		/// <summary>
		/// Any value other than Dark loads the light dictionary. Clearing the nested dictionaries
		/// first ensures only one theme's resources stay merged.
		/// </summary>
		public void ChangeTheme(AppTheme appTheme)
		{
			Uri uri;
			if (appTheme == AppTheme.Dark)
			{
				uri = new Uri("pack://application:,,,/LECMAuxPlatform.Core;component/Styles/DarkTheme.xaml");
			}
			else
			{
				uri = new Uri("pack://application:,,,/LECMAuxPlatform.Core;component/Styles/LightTheme.xaml");
			}

			ThemeDictionary.MergedDictionaries.Clear();
			ThemeDictionary.MergedDictionaries.Add(new ResourceDictionary() { Source = uri });

			Theme = appTheme;
		}



		private void OnUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
		{
			// show every unhandled exception
			MessageBox.Show($"Whoa!  That's not supposed to happen...\n{e.Exception.ToString()}");

			// shut down
			Current.Shutdown(1);
		}

		private void ValidateSciChartLicense()
		{
			SciChartSurface.SetRuntimeLicenseKey(
					 @"YOUR_SCICHART_LICENSE_KEY"
				);
		}

		private void OverrideSciChartThemes()
		{
			// Changes the shared BlackSteel provider, so every chart that uses that theme gets
			// these brushes.
			IThemeProvider themeProvider = ThemeManager.GetThemeProvider("BlackSteel");
			themeProvider.GridBackgroundBrush = Brushes.Black;
			themeProvider.TickTextBrush = Brushes.DodgerBlue;
			themeProvider.SciChartBackground = Brushes.Black;
			themeProvider.DefaultTextAnnotationForeground = Brushes.White;
		}

		private void SetActiveThemeOnStartup()
		{
			// when no theme is saved, use whatever came by default from App.xaml
			AppTheme theme;
			// Only a saved Dark changes anything. A saved Light, or a value that fails to parse,
			// keeps the App.xaml default.
			if (!System.Enum.TryParse(LECMAuxKnockRTCDC.Properties.Settings.Default.AppTheme, true, out theme))
			{
				// no, theme has not been saved, so you should use default...
				// Do nothing. This will automatically load the default theme from the App.xaml
			}
			else if (theme == AppTheme.Dark)
			{
				// Or yes, theme has been saved, so take it from there...
				ChangeTheme(AppTheme.Dark);
			}
		}

		private void SetLanguageOnStartup()
		{
			var culture = new CultureInfo("en-US");

			Thread.CurrentThread.CurrentCulture = culture;
			Thread.CurrentThread.CurrentUICulture = culture;

			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = culture;

			// Makes WPF bindings format with en-US. Overriding the metadata again for the same
			// type would throw, so this must run only once.
			FrameworkElement.LanguageProperty.OverrideMetadata(
				typeof(FrameworkElement),
				new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(culture.IetfLanguageTag)));
		}
		#endregion // Operations


		#region Data
		private AppTheme mAppTheme;
		#endregion // Data
	}

}
