/*
 * Trend chart contract with settable time window, sample rate, data log file name, plot collection
 * and plotting style. Parameters are added with a descriptor and an enumeration. An event carries
 * a Boolean when the trending-enabled state changes.
 */
using System;
using Obtanix.Sid.Descriptors;
using Obtanix.Localize;
using Obtanix.DataAccess;
using System.Collections.ObjectModel;

namespace Obtanix.ToolKit.Tool.Trending
{
	public interface ITrendChart
	{
		TimeSpan TimeSpan { get; set; }
		string DataLogFileName { get; set; }
		int SampleRate { get; set; }
		ObservableCollection<Plot> Plots { get; set; }
		PlottingStyle PlottingStyle { get; set; }
		event Action<Boolean> TrendingEnabledChanged;
		void Invalidate();
		void Add(ToolParameterName toolParameterName, ParameterDescriptor descriptor, LocalizedEnumeration enumeration);
	}
}
