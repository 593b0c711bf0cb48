/*
 * Converts TimeSpan values to and from text of the form "<number> <units>" for property editing.
 * ConvertTo picks the largest of days, hours, minutes and seconds whose component is non-zero and
 * prints the total in that unit with up to two decimals. ConvertFrom splits the text, parses the
 * number and matches the unit word against the TimeUnits names, so both singular and plural forms
 * are read.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Obtanix.ToolKit.Tool.Trending
{
	internal class TimeSpanConverter : TypeConverter
	{
		/// <summary>
		/// The member names are the unit words written and accepted; only the plural ones are
		/// printed.
		/// </summary>
		private enum TimeUnits { seconds, second, minutes, minute, hours, hour, days, day }

		private const string ExceptionMessage = "Time span must have the form: <number> <units> where <units> is seconds, minutes, hours or days.";
		private static readonly string NumberFormat = "0.##";

		public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
		{
			if (destinationType == typeof (TimeSpan))
			{
				return true;
			}
			return base.CanConvertTo(context, destinationType);
		}

		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object obj, Type destinationType)
		{
			if ((destinationType == typeof (string)) && (obj != null) && (obj.GetType() == typeof (TimeSpan)))
			{
				TimeSpan timeSpan = (TimeSpan) obj;
				double value;
				TimeUnits units;
				// For example, 90 minutes has Days 0 and Hours 1, so it prints "1.5 hours"; 45
				// seconds and zero fall through to "45 seconds" and "0 seconds".
				if (timeSpan.Days > 0)
				{
					value = timeSpan.TotalDays;
					units = TimeUnits.days;
				}
				else if (timeSpan.Hours > 0)
				{
					value = timeSpan.TotalHours;
					units = TimeUnits.hours;
				}
				else if (timeSpan.Minutes > 0)
				{
					value = timeSpan.TotalMinutes;
					units = TimeUnits.minutes;
				}
				else
				{
					value = timeSpan.TotalSeconds;
					units = TimeUnits.seconds;
				}

				return value.ToString(NumberFormat) + " " + Enum.GetName(typeof(TimeUnits), units);
			}
			return base.ConvertTo(context, culture, obj, destinationType);
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return (sourceType == typeof (string)) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object obj)
		{
			string value = obj as string;
			if (string.IsNullOrEmpty(value))
			{
				return base.ConvertFrom(context, culture, obj);
			}

			// Runs of spaces collapse; anything but exactly a number and a unit is rejected.
			string[] parts = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length != 2)
			{
				throw new ArgumentException(ExceptionMessage);
			}
			try
			{
				double numericValue = double.Parse(parts[0]);
				// Enum.Parse is case-sensitive here, so "hour" is accepted and "Hours" fails.
				TimeUnits units = (TimeUnits)Enum.Parse(typeof(TimeUnits), parts[1]);
				if ((units == TimeUnits.days) || (units == TimeUnits.day))
				{
					return TimeSpan.FromDays(numericValue);
				}
				if ((units == TimeUnits.hours) || (units == TimeUnits.hour))
				{
					return TimeSpan.FromHours(numericValue);
				}
				if ((units == TimeUnits.minutes) || (units == TimeUnits.minute))
				{
					return TimeSpan.FromMinutes(numericValue);
				}
				if ((units == TimeUnits.seconds) || (units == TimeUnits.second))
				{
					return TimeSpan.FromSeconds(numericValue);
				}

				return base.ConvertFrom(context, culture, numericValue);
			}
			catch (Exception e)
			{
				// Each parse failure is rethrown as ArgumentException with the form message,
				// keeping the original exception as the inner one.
				throw new ArgumentException(ExceptionMessage, e);
			}
		}
	}
}
