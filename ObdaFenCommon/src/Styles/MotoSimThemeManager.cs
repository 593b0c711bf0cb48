/*
 * Switches the application-wide theme by replacing the first merged dictionary of
 * Application.Current.Resources with the dark or light theme dictionary, so the theme dictionary
 * is expected to sit at index 0.
 */
using System;
using System.Windows;

namespace ObdaFen.Common.Styles
{

	public static class MotoSimThemeManager
	{

		#region Properties

		/// <summary>
		/// Gets or sets the current theme.
		/// </summary>
		public static MotoSimThemes CurrentTheme
		{
			get
			{
				return mCurrentTheme;
			}
			set
			{
				mCurrentTheme = value;
				SetTheme(value);
			}
		}
		#endregion //Properties

		static MotoSimThemes mCurrentTheme;

		static void SetTheme(MotoSimThemes theme)
		{
			Application app = Application.Current;
			// Reading index 0 requires at least one merged dictionary to be present already; with
			// none, the indexer throws ArgumentOutOfRangeException.
			ResourceDictionary oldDictionary = app.Resources.MergedDictionaries[0];

			switch (theme)
			{
				case MotoSimThemes.Dark:
					{
						app.Resources.MergedDictionaries.Insert(0, new ResourceDictionary() { Source = new Uri("pack://application:,,,/MotoSim.Common;component/Styles/MotoSimDarkTheme.xaml") });
						break;
					}
				case MotoSimThemes.Light:
				default:
					{
						app.Resources.MergedDictionaries.Insert(0, new ResourceDictionary() { Source = new Uri("pack://application:,,,/MotoSim.Common;component/Styles/MotoSimLightTheme.xaml") });
						break;
					}
			}

			// The new dictionary is inserted first, so the old one now sits at index 1 and is
			// removed by reference.
			if (oldDictionary != null)
				app.Resources.MergedDictionaries.Remove(oldDictionary);
		}
	}

}
