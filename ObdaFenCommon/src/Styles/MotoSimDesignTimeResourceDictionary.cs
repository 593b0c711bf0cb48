/*
 * Resource dictionary that, only inside a XAML designer, merges the chosen theme dictionary and
 * the shared control styles from the MotoSim.Common assembly. At run time it stays empty and only
 * writes a trace message. Update rebuilds the merged set from scratch, both at construction and
 * whenever Theme is set.
 */
using System;
using System.Windows;
using System.Diagnostics;
using System.ComponentModel;

namespace ObdaFen.Common.Styles
{
	public class MotoSimDesignTimeResourceDictionary : ResourceDictionary
	{
		#region Properties

		public MotoSimThemes Theme
		{
			get
			{
				return mTheme;
			}
			set
			{
				mTheme = value;
				Update();
			}
		}
		#endregion //Properties
		#region Fields

		MotoSimThemes mTheme;

		#endregion //Fields
		#region Constructors

		public MotoSimDesignTimeResourceDictionary()
			: base()
		{
			Update();

		}
		#endregion //Constructors
		#region Methods

		private void Update()
		{
			this.MergedDictionaries.Clear();

			// A newly created DependencyObject is enough to ask whether a designer is hosting the
			// code.
			if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
			{
				switch (this.Theme)
				{
					case MotoSimThemes.Dark:
						{
							this.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/MotoSim.Common;component/Styles/MotoSimDarkTheme.xaml") });
							break;
						}
					case MotoSimThemes.Light:
					// Any value other than Dark falls back to the light theme.
					default:
						{
							this.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/MotoSim.Common;component/Styles/MotoSimLightTheme.xaml") });
							break;
						}
				}

				this.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/MotoSim.Common;component/Styles/MotoSimControlStyles.xaml") });
			}
			else
			{
				Trace.TraceInformation("Ignorning design time resources.");
			}
		}
		#endregion //Methods
	}
}
