/*
 * Wraps a Stopwatch to time one interval at a time and report it as ticks, milliseconds or
 * seconds, and supplies WPF value converters for one-way bindings. The converters turn an int
 * match into a bool, an enum value into its type's member names, a bool into Visible or Collapsed,
 * a number plus an offset into a sum, and a message direction into an arrow string. Every
 * ConvertBack throws.
 */
using System.Diagnostics;

namespace ObdaFen
{
	/// <summary>
	/// Timer class extension of Stopwatch
	/// </summary>
	public class PerformanceTimer 
	{
		/// <summary>
		/// Set once by the constructor from Stopwatch.IsHighResolution and never changed
		/// afterwards.
		/// </summary>
		private bool passedTest = false;
		
		/// <summary>
		/// Created by the constructor, so it is never null; every elapsed-time property reads it
		/// directly.
		/// </summary>
		private Stopwatch mStopWatch; //Stopwatch member variable

		//Get the result of Stopwatch.IsRunning flag
		public bool IsRunning
		{ get { return mStopWatch.IsRunning; } }

		//Get the result of Stopwatch.ElapsedTicks
		public long ElapsedTicks
		{ get { return mStopWatch.ElapsedTicks; } }

		//Get the result of Stopwatch.ElapsedMilliseconds converted
		//into seconds
		public double ElapsedSeconds
		{ get { return (double)mStopWatch.ElapsedMilliseconds / (double)1000; } }

		//Get the result of Stopwatch.ElapsedMilliseconds     
		public double ElapsedMilliseconds
		{ get { return (double)(mStopWatch.ElapsedMilliseconds); } }

		/// <summary>
		/// Unchecked narrowing from long: above Int32.MaxValue milliseconds (about 24.8 days) the
		/// result wraps negative.
		/// </summary>
		public int ElapsedMillisecondsInt
		{ get { return (int)(mStopWatch.ElapsedMilliseconds); } }

		//Get the result of Stopwatch.ElapsedMilliseconds converted
		//into whole seconds.
		public long ElapsedSecondsInt
		{ get { return (long)ElapsedSeconds; } }

		//Get the Stopwatch.IsHighResolution
		public bool IsHighResolution
		{ get { return Stopwatch.IsHighResolution; } }

		//Get the Stopwatch Frequency
		public double Frequency
		{ get { return (double)Stopwatch.Frequency; } }

		//Get the result set by the test method,
		// true when Stopwatch.IsHighResolution,
		// false when not.
		public bool PassedTest
		{ get { return passedTest; } }

		//Constructor
		public PerformanceTimer()
		{
			// The stopwatch starts stopped, so IsRunning stays false until Start is called.
			mStopWatch = new Stopwatch();
			passedTest = RunTest();
		}

		//Reset stopwatch and start
		public void Start()
		{
			// Resetting first makes each Start measure from zero; Stopwatch.Start alone would add
			// to the time already counted.
			mStopWatch.Reset();
			mStopWatch.Start();
		}

		//Stop the stopwatch
		public void Stop()
		{
			// Elapsed values stay frozen after this until the next Start or Reset.
			mStopWatch.Stop();
		}

		//Reset the stopwatch
		public void Reset() { mStopWatch.Reset(); }

		//Return whether or not the stop watch is a high resolution stopwatch
		private bool RunTest() { return Stopwatch.IsHighResolution; }
	}

	#region 'IValueConverter' Classes
	/// <summary>
	/// Returns true when the bound int equals the int parameter, for example value 2 and parameter
	/// 2 gives true, and value 2 and parameter 3 gives false.
	/// </summary>
	public class IntComparisonToBoolValueConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is int && parameter is int)
			{
				int itemValue = (int)parameter;
				int selectedIndexValue = (int)value;
				if (itemValue == selectedIndexValue)
					return true;
				else
					return false;
			}
			else
			{
				// Reached when either argument is not a boxed int, for example a parameter given
				// as text.
				throw new System.Exception("Parameter and/or value are not integers!");
			}
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

	public class EnumToNamesConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// Ignores which member the value holds; any value of an enum with members A and B yields
		/// {"A","B"}, and a null value throws.
		/// </summary>
		object System.Windows.Data.IValueConverter.Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return System.Enum.GetNames(value.GetType());
		}

		object System.Windows.Data.IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}

	public class BoolToCollapsedVisibilityConverter : System.Windows.Data.IValueConverter
	{
		object System.Windows.Data.IValueConverter.Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			try
			{
				// Convert.ToBoolean accepts bools, "True"/"False" text and numbers, where nonzero
				// means true.
				if (System.Convert.ToBoolean(value))
					return System.Windows.Visibility.Visible;
				else
					return System.Windows.Visibility.Collapsed;
			}
			catch(System.Exception) 
			{ 
				// Input that cannot be converted, such as other text, hides the element instead of
				// failing the binding.
				return System.Windows.Visibility.Collapsed; 
			}
		}

		object System.Windows.Data.IValueConverter.ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}

	public class OffsetValueConverter : System.Windows.Data.IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double val;
			// Text parameters are parsed with the current culture and replaced by the double, so
			// the checks below treat them as numbers.
			if(parameter is string && double.TryParse(parameter.ToString(), out val))
			{
				parameter = val;
			}

			if (value is int &&
				(parameter is int || parameter is double || parameter is float || parameter is uint))
			{
				// The result takes the value's type; value 5 with parameter "2.7" gives 5 +
				// Convert.ToInt32(2.7), which is 5 + 3 = 8.
				return System.Convert.ToInt32(parameter) + (int)value;
			}
			else if (value is double &&
				(parameter is int || parameter is double || parameter is float || parameter is uint))
			{
				return System.Convert.ToDouble(parameter) + (double)value;
			}
			else if (value is float &&
				(parameter is int || parameter is double || parameter is float || parameter is uint))
			{
				return System.Convert.ToSingle(parameter) + (float)value;
			}
			else if (value is uint &&
				(parameter is int || parameter is double || parameter is float || parameter is uint))
			{
				// Convert.ToUInt32 throws OverflowException for a negative parameter.
				return System.Convert.ToUInt32(parameter) + (uint)value;
			}
			else
			{
				// Also reached for other value types, such as long or decimal, and for parameters
				// that are not numbers.
				throw new System.Exception("Parameter and/or value are not valid numbers!");
			}
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}

	[System.Windows.Data.ValueConversion(typeof(ObdaFen.Common.Enumerations.NetworkMessageDirection), typeof(string))]
	public class NetworkMessageDirectionToStringConverter : System.Windows.Data.IValueConverter
	{
		private static string NONE = "***"; 
		private static string MASTER_TO_SLAVE = "\u2192";	//→
		private static string SLAVE_TO_MASTER = "\u2190";	//←
		/// <summary>
		/// The asterisk marks the network side of the arrow.
		/// </summary>
		private static string MASTER_TO_NETWORK = "\u2192" + "*";
		private static string SLAVE_TO_NETWORK = "*" + "\u2190";

		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			//Cast value to enum member type
			ObdaFen.Common.Enumerations.NetworkMessageDirection e = (ObdaFen.Common.Enumerations.NetworkMessageDirection)value;
			// The direct unbox throws if value is null or is not this enum type.
			switch(e)
			{
				case ObdaFen.Common.Enumerations.NetworkMessageDirection.MasterToSlave:
					return MASTER_TO_SLAVE;
				
				case ObdaFen.Common.Enumerations.NetworkMessageDirection.SlaveToMaster:
					return SLAVE_TO_MASTER;
				
				case ObdaFen.Common.Enumerations.NetworkMessageDirection.MasterToNetwork:
					return MASTER_TO_NETWORK;
				
				case ObdaFen.Common.Enumerations.NetworkMessageDirection.SlaveToNetwork:
					return SLAVE_TO_NETWORK;
				
				default:
					// Any value without a case here, including one outside the named members,
					// shows "***".
					return NONE;
			}
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotImplementedException();
		}
	}
	#endregion
	
}
