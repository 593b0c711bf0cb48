/*
 * Receives a tool graph one element at a time: each Render method takes one element's properties
 * as plain arguments instead of node objects. BeginChildren and EndChildren take no arguments, so
 * nesting is conveyed only by when they are called relative to the Render calls. Most visual
 * elements end with location, size and isShared. Item methods such as RenderBar, RenderThreshold,
 * RenderPlot, RenderDataSeries, RenderDataPoint, RenderSwitchablePanel and RenderEventStatusColumn
 * take no geometry, so their placement has to come from an enclosing element rather than from the
 * call.
 */
using System;
using System.Collections.Generic;
using Obtanix.Utility;
using Obtanix.Sid.Descriptors;
using System.Drawing;
using Obtanix.Localize;
using System.Windows.Forms;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using static Obtanix.ToolKit.Tool.BarChart.Threshold;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.Tool.ReferenceLine;
using Obtanix.ToolKit.Tool.UnitManagement;

namespace Obtanix.ToolKit.ToolGraph
{
	public interface IGraphRenderer
	{
		/// <summary>
		/// Opens a nesting level. Pair each call with EndChildren, because neither call names the
		/// parent and nesting is known only from call order.
		/// </summary>
		void BeginChildren();
		void EndChildren();

		/// <summary>
		/// Tool-level metadata: localized name, version and description, a help file name, and two
		/// home-page flags.
		/// </summary>
		void RenderToolDocument(LocalizedString toolName, LocalizedString version, LocalizedString description, string helpFileName, bool hideHomePage, bool showPropsOnHomePage);

		/// <summary>
		/// A page is identified by a Guid in addition to its localized name.
		/// </summary>
		void RenderPage(LocalizedString name, Guid guid, bool isShared);
		/// <summary>
		/// Online and settings views take device applications and no location or size.
		/// </summary>
		void RenderOnlineView(LocalizedString name, bool isShared, Obtanix.DataAccess.DeviceApplications deviceApplications);
		void RenderSettingsView(LocalizedString name, bool isShared, Obtanix.DataAccess.DeviceApplications deviceApplications);

		void RenderParameterGroup(LocalizedString title, bool showRightSeparator, Point location, Size size, bool isShared);
		/// <summary>
		/// panelMapping maps string keys to panels, while defaultPanelName and elsePanelKey are
		/// passed separately from the mapping.
		/// </summary>
		void RenderSwitchablePanelView(Obtanix.DataAccess.ToolParameterName toolParameterName, Dictionary<string, SwitchablePanel> panelMapping, string defaultPanelName, string elsePanelKey, bool updateContinuously, Point location, Size size, bool isShared);
		/// <summary>
		/// Takes only a panel name and no geometry.
		/// </summary>
		void RenderSwitchablePanel(string name);
		/// <summary>
		/// Takes the same reverseLogic flag as RenderLedRow; the LED row adds colours for the true
		/// and false states.
		/// </summary>
		void RenderCheckBox(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, bool updateContinuously, Point location, Size size, bool isShared);
		void RenderLedRow(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, Color trueColor, Color falseColor, bool updateContinuously, Point location, Size size, bool isShared);
		/// <summary>
		/// RenderNumericView takes separate fast and slow increment flags, but this row takes a
		/// ShowButtons value. Both take unsigned increment percentages and a tab index.
		/// </summary>
		void RenderTextRow(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, Obtanix.ToolKit.Tool.SpinEditTextBox.ShowButtons showUpDownButtons, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Point location, Size size, bool isShared);
		void RenderNumericView(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, bool allowFastIncrement, bool allowSlowIncrement, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Point location, Size size, bool isShared);
		/// <summary>
		/// visibleControlType chooses which EnumerationRow control type is shown.
		/// </summary>
		void RenderEnumerationRow(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, EnumerationRow.ControlType visibleControlType, bool updateContinuously, Point location, Size size, bool isShared);
		void RenderStringRow(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, bool readOnly, bool updateContinuously, Point location, Size size, bool isShared);
		void RenderArray1D(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString Label, NumberFormat numberFormat, LocalizedString units, bool updateContinuously, Color highlightColor, Point location, Size size, bool isShared);
		/// <summary>
		/// Index and output each get their own label, format, units and continuous-update flag,
		/// while isRangeIndexing is a single flag for the whole table.
		/// </summary>
		void RenderLookupTable2D(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString indexLabel, NumberFormat indexNumberFormat, LocalizedString indexUnits, bool updateIndexContinuously, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing, Point location, Size size, bool isShared);
		/// <summary>
		/// Extends the 2D pattern to three argument groups: horizontal index, vertical index and
		/// output.
		/// </summary>
		void RenderLookupTable3D(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString horizontalIndexLabel, NumberFormat horizontalIndexNumberFormat, LocalizedString horizontalIndexUnits, bool updateHorizontalIndexContinuously, LocalizedString verticalIndexLabel, NumberFormat verticalIndexNumberFormat, LocalizedString verticalIndexUnits, bool updateVerticalIndexContinuously, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing, Point location, Size size, bool isShared);

		/// <summary>
		/// Takes chart-level settings only. Bars are not passed here; RenderBar supplies each bar
		/// by parameter name and label.
		/// </summary>
		void RenderBarChart(LocalizedString chartTitle, Color barColor, NumberFormat numberFormat, LocalizedString gridAxisTitle, LocalizedString parameterNameAxisTitle, float lowValue, float highValue, int minorGrid, int majorGrid, ChartOrientation orientation, bool displayChartValues, Point location, Size size, bool isShared);
		void RenderBar(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString label);
		/// <summary>
		/// constantValue and updateContinuously are nullable, so either may be omitted.
		/// ThresholdDisplayType, ThresholdType and ThresholdLineColor come from the statically
		/// imported Threshold class.
		/// </summary>
		void RenderThreshold(Obtanix.DataAccess.ToolParameterName toolParameterName, float? constantValue, ThresholdDisplayType diplayType, ThresholdType type, LocalizedString label, ThresholdLineColor lineColor, Color aboveColor, bool? updateContinuously);
		/// <summary>
		/// Mirrors RenderThreshold's nullable constantValue and updateContinuously, with a
		/// ReferenceLineType and a single line colour.
		/// </summary>
		void RenderReferenceLine(Obtanix.DataAccess.ToolParameterName toolParameterName, float? constantValue, Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine.ReferenceLineType type, Color lineColor, bool? updateContinuously);

		/// <summary>
		/// legendHeight and plottingStyle are nullable, so null may be passed for either. Plots are
		/// supplied separately through RenderPlot.
		/// </summary>
		void RenderTrendChart(int sampleRate, TimeSpan timeSpan, int? legendHeight, Point location, Size size, bool isShared, PlottingStyle? plottingStyle);
		/// <summary>
		/// Each plot has its own colour, an autoScale flag alongside fixed scaleLow and scaleHigh
		/// values, and a showSamples flag.
		/// </summary>
		void RenderPlot(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, Color color, bool autoScale, float scaleLow, float scaleHigh, bool showSamples);

		void RenderRoundGauge(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString identifier, float minimumValue, float maximumValue, float multiplier, NumberFormat numberFormat, LocalizedString units, Color needleColor, Color sweepColor, Point location, Size size, bool isShared);
		/// <summary>
		/// Takes only a title and geometry; series and points arrive through RenderDataSeries and
		/// RenderDataPoint.
		/// </summary>
		void RenderXYChart(LocalizedString title, Point location, Size size, bool isShared);
		void RenderDataSeries(LocalizedString name);
		/// <summary>
		/// Coordinates arrive as strings rather than numbers, so any parsing is left to the
		/// renderer.
		/// </summary>
		void RenderDataPoint(string xValue, string yValue);

		/// <summary>
		/// Unlike the other buttons, it takes a localized confirmation message as its last
		/// argument, after isShared.
		/// </summary>
		void RenderFunctionButton(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared, LocalizedFunctionConfirmationMessage ConfirmationMessage);
		/// <summary>
		/// Takes separate texts, text colours, button colours and images for the false and true
		/// states, plus reverseLogic.
		/// </summary>
		void RenderToggleButton(Obtanix.DataAccess.ToolParameterName toolParameterName, bool reverseLogic, LocalizedString falseText, LocalizedString trueText, Color falseTextColor, Color trueTextColor, Color falseButtonColor, Color trueButtonColor, Image falseImage, Image trueImage, float fontSize, bool updateContinuously, Point location, Size size, bool isShared);
		void RenderMomentaryButton(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared);
		/// <summary>
		/// Takes a Guid instead of a tool parameter name.
		/// </summary>
		void RenderNavigationButton(LocalizedString buttonText, Guid guid, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared);
		/// <summary>
		/// Takes a device name and a localized editor title instead of a parameter.
		/// </summary>
		void RenderOfflineEditorButton(LocalizedString buttonText, Obtanix.DataAccess.DeviceName deviceName, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared, LocalizedString editorTitle);
		/// <summary>
		/// Takes the command and its arguments as plain strings.
		/// </summary>
		void RenderRunButton(string command, string commandArguments, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared);
		/// <summary>
		/// Maps string keys to images, with elseImage passed apart from the dictionary.
		/// </summary>
		void RenderToolKitImagePanel(Obtanix.DataAccess.ToolParameterName toolParameterName, Dictionary<string, Image> images, Image elseImage, bool updateContinuously, Point location, Size size, bool isShared);
		void RenderStaticImage(Image image, Point location, Size size, bool isShared);
		void RenderToolLabel(LocalizedString text, ToolLabelDescriptor.TextDir textDirection, StringTrimming textTrimming, OrientableLabel.StringFormats textFormat, ContentAlignment textAlign, float fontSize, FontStyle fontStyle, Point location, Size size, bool isShared);
		/// <summary>
		/// Columns for this element come from RenderEventStatusColumn, which takes a name, header
		/// text, width and visibility but no parameter.
		/// </summary>
		void RenderEventStatus(Obtanix.DataAccess.ToolParameterName toolParameterName, Point location, Size size, bool isShared);
		void RenderEventStatusColumn(string name, LocalizedString headerText, int width, bool visible);

		void RenderLogicManager(Obtanix.DataAccess.ToolParameterName toolParameterName, LocalizedString title, LocalizedString delayOffText, LocalizedString delayOffUnits, LocalizedString delayOnText, LocalizedString delayOnUnits, bool showRightSeparator, bool updateContinuously, Point location, Size size, bool isShared);
		/// <summary>
		/// Takes a DockStyle as well as location and size.
		/// </summary>
		void RenderToolPropertiesPanel(DockStyle dockStyle, Point location, Size size, bool isShared);
		/// <summary>
		/// Takes no geometry: it pairs a Guid-keyed map of PageVisibilityMap values with a function
		/// that returns a page's localized name for a Guid.
		/// </summary>
		void RenderPagesVisibilityConfiguration(Obtanix.DataAccess.ToolParameterName toolParameterName, bool updateContinuously, Dictionary<Guid, PageVisibilityMap> pageVisibilityMaps, Func<Guid, LocalizedString> getPageName);
		void RenderBufferedEditingPanel(LocalizedString title, Point location, Size size, bool isShared);

		// Error Cases
		void RenderUnsupportedControl(Node control);
	}
}
