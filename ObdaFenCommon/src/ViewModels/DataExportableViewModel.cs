/*
 * View model that wraps one exportable data item for binding. The selection and preview flags are
 * dependency properties, while Count, Name, Interface and the value pairs are read straight from
 * the wrapped item. TrimStart and TrimEnd cut samples from the item and raise a Count change
 * notification so bound views refresh. ScaledValues offers the same pairs with keys divided by
 * 1000 and keeps them cached between reads.
 */
using ObdaFen.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace ObdaFen.Common.ViewModels
{
	public class DataExportableViewModel : DependencyObject, INotifyPropertyChanged
	{

		#region Dependency Properties

		/// <summary>
		/// Items start selected and bind two-way by default; CanPreview starts false.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
			"IsSelected", typeof(bool), typeof(DataExportableViewModel),
			new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
		);
		public static readonly DependencyProperty CanPreviewProperty = DependencyProperty.Register(
			"CanPreview", typeof(bool), typeof(DataExportableViewModel),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault)
		);
		#endregion //Dependency Properties
		#region Properties

		public bool IsSelected
		{
			get { 
				return (bool)GetValue(IsSelectedProperty); 
			}
			set
			{
				SetValue(IsSelectedProperty, value);
			}
		}
		public bool CanPreview
		{
			set
			{
				SetValue(CanPreviewProperty, value);
			}
			get
			{
				return (bool)GetValue(CanPreviewProperty);
			}
		}

		public int Count
		{
			get
			{
				return mDataItem.Count;
			}
		}

		public string Name
		{
			get
			{
				return mDataItem.Name;
			}
		}

		public string Interface
		{
			get
			{
				return mDataItem.Interface;
			}
		}

		public IEnumerable<KeyValuePair<double, double>> Values
		{
			get
			{
				return mDataItem.Values;
			}
		}

		/// <summary>
		/// Rebuilt only when no cache exists or the item's sample count differs from the cached
		/// count. A key of 2500 becomes 2.5, while the value stays unchanged.
		/// </summary>
		public IEnumerable<KeyValuePair<double, double>> ScaledValues
		{
			get
			{
				if (mScaledValues == null || mScaledValues.Count() != mDataItem.Count)
				{
					var scaledValues = new KeyValuePair<double, double>[this.Count];
					for (int i = 0; i < scaledValues.Length; ++i)
					{
						var data = mDataItem.Values.ElementAt(i);
						scaledValues[i] = new KeyValuePair<double, double>(data.Key / 1000.0, data.Value);
					}

					mScaledValues = scaledValues;
				}

				return mScaledValues;
			}
		}

		#endregion //Properties
		#region Fields
		IDataModifiableAndExportable<double, double> mDataItem;
		IEnumerable<KeyValuePair<double, double>> mScaledValues;
		#endregion //Fields
		#region Constructors

		public DataExportableViewModel(IDataModifiableAndExportable<double, double> item)
		{
			mDataItem = item;
			mScaledValues = null;
		}

		#endregion //Constructors
		#region Methods

		/// <summary>
		/// Only a Count notification is raised; bindings to Values and ScaledValues are not told
		/// about the change.
		/// </summary>
		public void TrimEnd(int numberOfSamples)
		{
			mDataItem.TrimEnd(numberOfSamples);
			UpdateProperty("Count");
		}

		public void TrimStart(int numberOfSamples)
		{
			mDataItem.TrimStart(numberOfSamples);
			UpdateProperty("Count");
		}

		#endregion //Methods
		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		#region UpdateProperty

		private void UpdateProperty(String propertyName)
		{
			if (this.PropertyChanged != null)
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion //UpdateProperty
		#endregion //INotifyPropertyChanged
	}

}
