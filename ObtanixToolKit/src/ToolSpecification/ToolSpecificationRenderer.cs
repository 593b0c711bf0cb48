/*
 * Serializes a tool's graphical layout into an XML specification document, with one element for
 * each view, page, control, chart part or mapping it is handed. Each Render method appends one
 * element at the current insertion point and fills in its attributes. Nesting is driven by
 * BeginChildren, which descends into the element added most recently, and EndChildren, which
 * climbs back to its parent. Callers must therefore issue Render calls in document order and keep
 * those two calls balanced. Layout and parameter attributes shared by many controls go through a
 * chain of AddBasicAttributes overloads. The methods that write their own child lists open and
 * close their own nesting level before returning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using Obtanix.DataAccess;
using Obtanix.Localize;
using Obtanix.ToolKit.Session;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.Tool.BarChart;
using static Obtanix.ToolKit.Tool.BarChart.Threshold;
using static Obtanix.ToolKit.Tool.ReferenceLine.ReferenceLine;
using static Obtanix.ToolKit.Tool.SpinEditTextBox;
using Obtanix.ToolKit.Tool.SwitchablePanel;
using Obtanix.ToolKit.Tool.Trending;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.ToolSpecification
{
    /// <summary>
    /// Implements IGraphRenderer on top of XmlRenderer's node stack. Every Render call writes into
    /// CurrentNode, so one renderer instance must receive the whole graph's calls in sequence, and
    /// the state of the stack carries over from one call to the next.
    /// </summary>
    internal class ToolSpecificationRenderer : XmlRenderer, IGraphRenderer
    {
        #region Public Methods

        /// <summary>
        /// Seeds the navigation stack with the document itself, so the first AddNode, normally from
        /// RenderToolDocument, lands at document level. An EndChildren with no matching
        /// BeginChildren pops the document off, and the null check in EndChildren then reports it.
        /// </summary>
        public ToolSpecificationRenderer(XmlDocument xmlDoc)
            : base(xmlDoc)
        {
            PushNode(_doc);
        }

        //add CustomAttributes, basic but may not be all attributes any node contains. like a menubutton usually shows no text. so add at your own will
        private void AddBasicAttributes(XmlNode node,
                                        ToolParameterName toolParameterName, LocalizedString identifier,
                                        bool updateContinuously,
                                        Point location, Size size, bool isShared)
        {
            // Widest overload, used by the row-style controls. It chains through the narrower
            // overloads, so for a CheckBoxRow the attributes come out in the order Location, Size,
            // IsShared, SidParamName, UpdateContinuously, and Identifier comes last.
            AddBasicAttributes(node, toolParameterName, updateContinuously, location, size, isShared);
            AddAttribute(node, "Identifier", identifier);
        }

        private void AddBasicAttributes(XmlNode node,
                                        LocalizedString identifier,
                                        bool updateContinuously,
                                        Point location, Size size, bool isShared)
        {
            AddBasicAttributes(node, location, size, isShared);
            AddAttribute(node, "UpdateContinuously", updateContinuously);
            AddAttribute(node, "Identifier", identifier);
        }

        private void AddBasicAttributes(XmlNode node,
                                        ToolParameterName toolParameterName,
                                        bool updateContinuously,
                                        Point location, Size size, bool isShared)
        {
            // Used by controls that carry a parameter and a refresh flag but no identifier, such
            // as SwitchablePanelView, ToggleButton, ImagePanel and LogicManager.
            // UpdateContinuously follows SidParamName because the narrower overload runs first.
            AddBasicAttributes(node, toolParameterName, location, size, isShared);
            AddAttribute(node, "UpdateContinuously", updateContinuously);
        }

        private void AddBasicAttributes(XmlNode node,
                                        ToolParameterName toolParameterName,
                                        Point location, Size size, bool isShared)
        {
            // Parameter-bound controls without a refresh flag stop here: Array1D, the lookup
            // tables, RoundGauge, the function and momentary buttons, and EventStatusControl.
            // Array1D and the lookup tables then write their own update flags under their own
            // attribute names.
            AddBasicAttributes(node, location, size, isShared);
            AddAttribute(node, "SidParamName", toolParameterName);
        }

        private void AddBasicAttributes(XmlNode node,
                                        LocalizedString pageName, ToolParameterName toolParameterName,
                                        bool updateContinuously)
        {
            // Only overload without layout, used for page visibility entries. These entries have
            // no location or size, so they get just a Name, the controlling parameter and the
            // refresh flag, written in that order.
            AddAttribute(node, "Name", pageName);
            AddAttribute(node, "SidParamName", toolParameterName);
            AddAttribute(node, "UpdateContinuously", updateContinuously);
        }

        private void AddBasicAttributes(XmlNode node,
                                        Point location, Size size, bool isShared)
        {
            // Base of the chain. Every layout-carrying overload runs this first, so Location, Size
            // and IsShared lead the element's attributes unless the caller writes something
            // beforehand, as RenderXYChart does. Controls with no parameter binding, such as
            // BarChart, StaticImage and ToolLabel, call it directly.
            AddAttribute(node, "Location", location);
            AddAttribute(node, "Size", size);
            AddAttribute(node, "IsShared", isShared);
        }

        private void AddDeviceApplicationsInfo(DeviceApplications deviceApplications)
        {
            // Writes one DeviceApplication child per entry under the element the caller has just
            // added, which is why this method opens with BeginChildren instead of taking a parent
            // node. EndChildren below puts the insertion point back at the view's level. With an
            // empty collection the view simply gets no children.
            BeginChildren();

            foreach (DesignedDeviceApplication designedDevApp in deviceApplications)
            {
                XmlNode devAppInfoNode = AddNode("DeviceApplication");

                AddAttribute(devAppInfoNode, "Name", designedDevApp.Name);
                AddAttribute(devAppInfoNode, "Specification", designedDevApp.Specification);

                // Description and identifier are optional on an application. When SidDescription
                // is null, null is passed on as the attribute value instead of dereferencing a
                // missing object.
                string appDesc = null;
                if (designedDevApp.SidDescription != null)
                {
                    appDesc = designedDevApp.SidDescription.ApplicationDescription;
                }

                AddAttribute(devAppInfoNode, "ApplicationDescription", appDesc);

                // Same guard for the identifier, which comes from the SID document rather than
                // from the description.
                Sid.ApplicationIdentifier sidId = null;
                if (designedDevApp.SidDocument != null)
                {
                    sidId = designedDevApp.SidDocument.Identifier;
                }

                AddAttribute(devAppInfoNode, "Identifier", sidId);
            }

            EndChildren();
        }

        #endregion

        #region Abstract Members Implementation

        public void BeginChildren()
        {
            // Descends into the most recently added element, so a caller nests content by calling
            // a Render method and then BeginChildren. It throws when the current node has no
            // children, because there is no element to descend into.
            if (CurrentNode.ChildNodes.Count == 0)
            {
                throw new InvalidXmlRendererNavigationException("Cannot BeginChildren() specification for an element that was not specified.");
            }

            // LastChild is used instead of a lookup, because the target is whatever the preceding
            // AddNode appended. No other node may be appended between that call and this one, or
            // the nesting goes under the wrong element.
            PushNode(CurrentNode.LastChild);
        }

        public void EndChildren()
        {
            // Returns to the parent of the element opened by the matching BeginChildren. The null
            // check runs after the pop, so it reports an unbalanced call once the stack has
            // already been emptied.
            PopNode();

            if (CurrentNode == null)
            {
                throw new InvalidXmlRendererNavigationException("The parent node is null. It is likely that EndChildren() was called more than BeginChildren().");
            }
        }

        #region IGraphRenderer Members

        public void RenderToolDocument(LocalizedString toolName, LocalizedString version, LocalizedString description, string helpFileName, bool hideHomePage, bool showPropsOnHomePage)
        {
            // Name and Version go through the AddNode overload that takes attribute name/value
            // pairs, so they precede the four attributes added below.
            XmlNode toolNode = AddNode("ServiceTool", "Name", toolName, "Version", version);
            AddAttribute(toolNode, "Description", description);
            AddAttribute(toolNode, "HelpFileName", helpFileName);
            AddAttribute(toolNode, "HideHomePage", hideHomePage);
            AddAttribute(toolNode, "ShowPropertiesOnHomePage", showPropsOnHomePage);
        }

        public void RenderOnlineView(LocalizedString name, bool isShared, DeviceApplications deviceApplications)
        {
            // The device applications become the first children of the OnlineView element. When
            // this returns, the current node is again the view's parent, so any content for the
            // view needs another BeginChildren from the caller and is appended after the
            // DeviceApplication children.
            XmlNode onlineViewNode = AddNode("OnlineView", "Name", name);
            AddAttribute(onlineViewNode, "IsShared", isShared);

            AddDeviceApplicationsInfo(deviceApplications);
        }

        public void RenderSettingsView(LocalizedString name, bool isShared, DeviceApplications deviceApplications)
        {
            // Same structure as RenderOnlineView; only the element name differs.
            XmlNode settingsViewNode = AddNode("SettingsView", "Name", name);
            AddAttribute(settingsViewNode, "IsShared", isShared);

            AddDeviceApplicationsInfo(deviceApplications);
        }

        public void RenderPage(LocalizedString name, Guid guid, bool isShared)
        {
            // The page Guid is written under the name Index. RenderNavigationButton writes a Guid
            // as PageIndex, and RenderPagesVisibilityConfiguration keys its entries by page Guid
            // as well.
            XmlNode pageNode = AddNode("Page", "Name", name);
            AddAttribute(pageNode, "Index", guid);
            AddAttribute(pageNode, "IsShared", isShared);
        }

        public void RenderParameterGroup(LocalizedString title, bool showRightSeparator, Point location, Size size, bool isShared)
        {
            XmlNode parameterGroupNode = AddNode("ParameterGroup");
            AddBasicAttributes(parameterGroupNode, location, size, isShared);

            // The title is stored under the attribute Name, whereas BarChart and XYChart store
            // their titles as Title.
            AddAttribute(parameterGroupNode, "Name", title);
            AddAttribute(parameterGroupNode, "ShowRightSeparator", showRightSeparator);
        }

        public void RenderSwitchablePanelView(ToolParameterName toolParameterName, Dictionary<string, SwitchablePanel> panelMapping, string defaultPanelName, string elsePanelKey, bool updateContinuously, Point location, Size size, bool isShared)
        {
            // Writes a parameter-driven panel switch. The else panel is recorded once as
            // ElsePanelName, and every other dictionary entry becomes a PanelMapping child pairing
            // a parameter value with a panel name. For example, a mapping {"0": A, "1": B, "x": C}
            // with elsePanelKey "x" gives ElsePanelName C and two children, 0 to A and 1 to B.
            XmlNode switchablePanelNode = AddNode("SwitchablePanelView");
            AddBasicAttributes(switchablePanelNode, toolParameterName, updateContinuously, location, size, isShared);

            AddAttribute(switchablePanelNode, "DefaultPanelName", defaultPanelName);
            // The Dictionary indexer throws KeyNotFoundException when elsePanelKey is not in
            // panelMapping, and ArgumentNullException when it is null. Either exception comes
            // after the element and its earlier attributes already exist, and before any
            // PanelMapping child is written.
            AddAttribute(switchablePanelNode, "ElsePanelName", panelMapping[elsePanelKey].Name);

            // The children go under the SwitchablePanelView just added. EndChildren below returns
            // to its level so that the caller's next element becomes a sibling of it.
            BeginChildren();

            foreach (KeyValuePair<string, SwitchablePanel> map in panelMapping)
            {
                // String.Equals compares ordinally, so a key that differs from elsePanelKey only
                // in case is still written as a mapping.
                if (map.Key.Equals(elsePanelKey) == false)
                {
                    AddNode("PanelMapping", "ParamValue", map.Key, "PanelName", map.Value.Name);
                }
            }

            EndChildren();
        }

        public void RenderSwitchablePanel(string name)
        {
            // Only the name is written; anything inside the panel has to be nested by a later
            // BeginChildren on this element.
            AddNode("SwitchablePanel", "Name", name);
        }

        public void RenderCheckBox(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode checkBoxNode = AddNode("CheckBoxRow");
            // The widest overload puts Identifier after the layout and parameter attributes, and
            // ReverseLogic follows it.
            AddBasicAttributes(checkBoxNode, toolParameterName, identifier, updateContinuously, location, size, isShared);

            AddAttribute(checkBoxNode, "ReverseLogic", reverseLogic);
        }

        public void RenderLedRow(ToolParameterName toolParameterName, LocalizedString identifier, bool reverseLogic, Color trueColor, Color falseColor, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode ledRowNode = AddNode("LedRow");
            AddBasicAttributes(ledRowNode, toolParameterName, identifier, updateContinuously, location, size, isShared);

            AddAttribute(ledRowNode, "ReverseLogic", reverseLogic);
            // Colors are stored as Color.Name. That gives the known-color name, such as Red, for
            // named colors, and an ARGB hex string, such as ff102030, for other colors.
            AddAttribute(ledRowNode, "TrueColor", trueColor.Name);
            AddAttribute(ledRowNode, "FalseColor", falseColor.Name);
        }

        public void RenderTextRow(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, ShowButtons showUpDownButtons, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode textRowNode = AddNode("TextRow");
            // Same row attributes as NumericView, except that the up/down buttons come as one
            // ShowButtons value instead of two Allow flags. The increment percentages are uint, so
            // they cannot be negative.
            AddBasicAttributes(textRowNode, toolParameterName, identifier, updateContinuously, location, size, isShared);

            AddAttribute(textRowNode, "NumberFormat", numberFormat);
            AddAttribute(textRowNode, "Units", units);
            AddAttribute(textRowNode, "ShowUpDownButtons", showUpDownButtons);
            AddAttribute(textRowNode, "FastIncrementPercentage", fastIncrementPercentage);
            AddAttribute(textRowNode, "SlowIncrementPercentage", slowIncrementPercentage);
            AddAttribute(textRowNode, "ReadOnly", readOnly);
            AddAttribute(textRowNode, "TabIndex", tabIndex);
        }

        public void RenderNumericView(ToolParameterName toolParameterName, LocalizedString identifier, NumberFormat numberFormat, LocalizedString units, bool allowFastIncrement, bool allowSlowIncrement, uint fastIncrementPercentage, uint slowIncrementPercentage, bool readOnly, int tabIndex, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode numericViewNode = AddNode("NumericView");
            AddBasicAttributes(numericViewNode, toolParameterName, identifier, updateContinuously, location, size, isShared);

            // The percentages are written whatever the two Allow flags say; the flags and
            // percentages are stored independently.
            AddAttribute(numericViewNode, "NumberFormat", numberFormat);
            AddAttribute(numericViewNode, "Units", units);
            AddAttribute(numericViewNode, "AllowFastIncrement", allowFastIncrement);
            AddAttribute(numericViewNode, "AllowSlowIncrement", allowSlowIncrement);
            AddAttribute(numericViewNode, "FastIncrementPercentage", fastIncrementPercentage);
            AddAttribute(numericViewNode, "SlowIncrementPercentage", slowIncrementPercentage);
            AddAttribute(numericViewNode, "ReadOnly", readOnly);
            AddAttribute(numericViewNode, "TabIndex", tabIndex);
        }

        public void RenderEnumerationRow(ToolParameterName toolParameterName, LocalizedString identifier, LocalizedString units, EnumerationRow.ControlType visibleControlType, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode enumRowNode = AddNode("EnumerationRow");
            // Records the units and the control type used to present the choices; no list of
            // enumeration values is written here.
            AddBasicAttributes(enumRowNode, toolParameterName, identifier, updateContinuously, location, size, isShared);

            AddAttribute(enumRowNode, "Units", units);
            AddAttribute(enumRowNode, "ControlType", visibleControlType);
        }

        public void RenderStringRow(ToolParameterName toolParameterName, LocalizedString identifier, bool readOnly, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode stringViewNode = AddNode("StringRow");
            // Identifier, parameter, refresh flag and layout come from the shared chain, and only
            // ReadOnly is added.
            AddBasicAttributes(stringViewNode, toolParameterName, identifier, updateContinuously, location, size, isShared);

            AddAttribute(stringViewNode, "ReadOnly", readOnly);
        }

        public void RenderArray1D(ToolParameterName toolParameterName, LocalizedString label, NumberFormat numberFormat, LocalizedString units, bool updateContinuously, Color highlightColor, Point location, Size size, bool isShared)
        {
            XmlNode array1DNode = AddNode("Array1D");
            // Uses the overload that has neither a refresh flag nor an identifier, and writes both
            // itself. The label is stored under Identifier after HighlightColor, so the attribute
            // order differs from the row controls.
            AddBasicAttributes(array1DNode, toolParameterName, location, size, isShared);

            AddAttribute(array1DNode, "HighlightColor", highlightColor.Name);
            AddAttribute(array1DNode, "Identifier", label);
            AddAttribute(array1DNode, "NumberFormat", numberFormat);
            AddAttribute(array1DNode, "Units", units);
            AddAttribute(array1DNode, "UpdateContinuously", updateContinuously);
        }

        public void RenderLookupTable2D(ToolParameterName toolParameterName, LocalizedString indexLabel, NumberFormat indexNumberFormat, LocalizedString indexUnits, bool updateIndexContinuously, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing, Point location, Size size, bool isShared)
        {
            XmlNode lut2DNode = AddNode("LookupTable2D");
            // The index and output axes each get a label, number format, units and refresh flag,
            // prefixed Index or Output. The single SidParamName from the shared chain names the
            // table parameter as a whole.
            AddBasicAttributes(lut2DNode, toolParameterName, location, size, isShared);

            AddAttribute(lut2DNode, "HighlightColor", highlightColor.Name);
            AddAttribute(lut2DNode, "IsRangeIndexing", isRangeIndexing);

            AddAttribute(lut2DNode, "IndexLabel", indexLabel);
            AddAttribute(lut2DNode, "IndexNumberFormat", indexNumberFormat);
            AddAttribute(lut2DNode, "IndexUnits", indexUnits);
            AddAttribute(lut2DNode, "UpdateIndexContinuously", updateIndexContinuously);

            AddAttribute(lut2DNode, "OutputLabel", outputLabel);
            AddAttribute(lut2DNode, "OutputNumberFormat", outputNumberFormat);
            AddAttribute(lut2DNode, "OutputUnits", outputUnits);
            AddAttribute(lut2DNode, "UpdateOutputContinuously", updateOutputContinuously);
        }

        public void RenderLookupTable3D(ToolParameterName toolParameterName, LocalizedString horizontalIndexLabel, NumberFormat horizontalIndexNumberFormat, LocalizedString horizontalIndexUnits, bool updateHorizontalIndexContinuously, LocalizedString verticalIndexLabel, NumberFormat verticalIndexNumberFormat, LocalizedString verticalIndexUnits, bool updateVerticalIndexContinuously, LocalizedString outputLabel, NumberFormat outputNumberFormat, LocalizedString outputUnits, bool updateOutputContinuously, Color highlightColor, bool isRangeIndexing, Point location, Size size, bool isShared)
        {
            XmlNode lut3DNode = AddNode("LookupTable3D");
            // Same scheme as the 2D table with a second index axis under Horizontal and Vertical
            // prefixes. Here HighlightColor and IsRangeIndexing are written last instead of first.
            AddBasicAttributes(lut3DNode, toolParameterName, location, size, isShared);

            AddAttribute(lut3DNode, "HorizontalIndexLabel", horizontalIndexLabel);
            AddAttribute(lut3DNode, "HorizontalIndexNumberFormat", horizontalIndexNumberFormat);
            AddAttribute(lut3DNode, "HorizontalIndexUnits", horizontalIndexUnits);
            AddAttribute(lut3DNode, "UpdateHorizontalIndexContinuously", updateHorizontalIndexContinuously);

            AddAttribute(lut3DNode, "VerticalIndexLabel", verticalIndexLabel);
            AddAttribute(lut3DNode, "VerticalIndexNumberFormat", verticalIndexNumberFormat);
            AddAttribute(lut3DNode, "VerticalIndexUnits", verticalIndexUnits);
            AddAttribute(lut3DNode, "UpdateVerticalIndexContinuously", updateVerticalIndexContinuously);

            AddAttribute(lut3DNode, "OutputLabel", outputLabel);
            AddAttribute(lut3DNode, "OutputNumberFormat", outputNumberFormat);
            AddAttribute(lut3DNode, "OutputUnits", outputUnits);
            AddAttribute(lut3DNode, "UpdateOutputContinuously", updateOutputContinuously);

            AddAttribute(lut3DNode, "HighlightColor", highlightColor.Name);
            AddAttribute(lut3DNode, "IsRangeIndexing", isRangeIndexing);
        }

        public void RenderBarChart(LocalizedString chartTitle, Color barColor, NumberFormat numberFormat, LocalizedString gridAxisTitle, LocalizedString parameterNameAxisTitle, float lowValue, float highValue, int minorGrid, int majorGrid, ChartOrientation orientation, bool displayChartValues, Point location, Size size, bool isShared)
        {
            XmlNode barChartNode = AddNode("BarChart");
            // The chart element has layout but no parameter binding of its own. Bars, thresholds
            // and reference lines carry their SidParamName in their own Bar, Threshold and
            // ReferenceLine elements.
            AddBasicAttributes(barChartNode, location, size, isShared);

            AddAttribute(barChartNode, "Title", chartTitle);
            AddAttribute(barChartNode, "BarColor", barColor.Name);
            AddAttribute(barChartNode, "NumberFormat", numberFormat);
            AddAttribute(barChartNode, "GridAxisTitle", gridAxisTitle);
            AddAttribute(barChartNode, "ParameterNameGridAxisTitle", parameterNameAxisTitle);
            // LowValue and HighValue are written as given, and no ordering between them is
            // enforced here; the same goes for MinorGrid and MajorGrid.
            AddAttribute(barChartNode, "LowValue", lowValue);
            AddAttribute(barChartNode, "HighValue", highValue);
            AddAttribute(barChartNode, "MinorGrid", minorGrid);
            AddAttribute(barChartNode, "MajorGrid", majorGrid);
            AddAttribute(barChartNode, "Orientation", orientation);
            AddAttribute(barChartNode, "DisplayChartValues", displayChartValues);
        }

        public void RenderBar(ToolParameterName toolParameterName, LocalizedString label)
        {
            // No layout attributes are written; a bar holds only its parameter and its label.
            XmlNode barNode = AddNode("Bar");
            AddAttribute(barNode, "SidParamName", toolParameterName);
            AddAttribute(barNode, "Label", label);
        }

        public void RenderThreshold(ToolParameterName toolParameterName, float? constantValue, ThresholdDisplayType diplayType, ThresholdType type, LocalizedString label, ThresholdLineColor lineColor, Color aboveColor, bool? updateContinuously)
        {
            // constantValue and updateContinuously are nullable and are passed to AddAttribute
            // even when they hold no value. RenderTrendChart, by contrast, skips its absent
            // optional values.
            XmlNode thresholdNode = AddNode("Threshold");

            AddAttribute(thresholdNode, "SidParamName", toolParameterName);
            AddAttribute(thresholdNode, "ConstantValue", constantValue);
            AddAttribute(thresholdNode, "Type", type);
            AddAttribute(thresholdNode, "DisplayType", diplayType);
            AddAttribute(thresholdNode, "Label", label);
            AddAttribute(thresholdNode, "LineColor", lineColor);
            AddAttribute(thresholdNode, "AboveColor", aboveColor);
            AddAttribute(thresholdNode, "UpdateContinuously", updateContinuously);
        }

        public void RenderReferenceLine(ToolParameterName toolParameterName, float? constantValue, ReferenceLineType type, Color lineColor, bool? updateContinuously)
        {
            // Same shape as RenderThreshold without a label or an above color. The nullable
            // constant and refresh flag are passed on even when they hold no value.
            XmlNode refLineNode = AddNode("ReferenceLine");

            AddAttribute(refLineNode, "SidParamName", toolParameterName);
            AddAttribute(refLineNode, "ConstantValue", constantValue);
            AddAttribute(refLineNode, "Type", type);
            AddAttribute(refLineNode, "LineColor", lineColor.Name);
            AddAttribute(refLineNode, "UpdateContinuously", updateContinuously);
        }

        public void RenderTrendChart(int sampleRate, TimeSpan timeSpan, int? legendHeight, Point location, Size size, bool isShared, PlottingStyle? plottingStyle)
        {
            XmlNode trendChartNode = AddNode("TrendChart");
            // LegendHeight and PlottingStyle are added only when they have a value, so an absent
            // setting leaves no attribute at all instead of an empty one.
            AddBasicAttributes(trendChartNode, location, size, isShared);

            AddAttribute(trendChartNode, "SampleRate", sampleRate);
            // The span is stored as total seconds, fractional part included. A TimeSpan of 1
            // minute 30 seconds is written as 90, and one of 250 milliseconds as 0.25.
            AddAttribute(trendChartNode, "TimeSpan", timeSpan.TotalSeconds);

            if (legendHeight.HasValue)
            {
                AddAttribute(trendChartNode, "LegendHeight", legendHeight);
            }

            if (plottingStyle.HasValue)
            {
                AddAttribute(trendChartNode, "PlottingStyle", plottingStyle);
            }
        }

        public void RenderXYChart(LocalizedString title, Point location, Size size, bool isShared)
        {
            XmlNode xyChartNode = AddNode("XYChart");
            // Title is added before the shared layout attributes, so here Location, Size and
            // IsShared follow it instead of leading.
            AddAttribute(xyChartNode, "Title", title);
            AddBasicAttributes(xyChartNode, location, size, isShared);
        }

        public void RenderBufferedEditingPanel(LocalizedString title, Point location, Size size, bool isShared)
        {
            // Same attribute set and order as RenderXYChart, under a BufferedEditingPanel element.
            XmlNode xyChartNode = AddNode("BufferedEditingPanel");
            AddAttribute(xyChartNode, "Title", title);
            AddBasicAttributes(xyChartNode, location, size, isShared);
        }

        public void RenderDataSeries(LocalizedString name)
        {
            // Only the series name is written; points are separate DataPoint elements from
            // RenderDataPoint.
            XmlNode dataSerieNode = AddNode("DataSerie");
            AddAttribute(dataSerieNode, "Name", name);
        }

        public void RenderDataPoint(string xValue, string yValue)
        {
            // Both coordinates arrive as strings and are written unparsed, so their number format
            // is whatever the caller produced.
            XmlNode dataPointNode = AddNode("DataPoint");
            AddAttribute(dataPointNode, "HorizontalValue", xValue);
            AddAttribute(dataPointNode, "VerticalValue", yValue);
        }

        public void RenderPlot(ToolParameterName toolParameterName, LocalizedString label, LocalizedString units, Color color, bool autoScale, float scaleLow, float scaleHigh, bool showSamples)
        {
            // No layout is written. ScaleLow and ScaleHigh are written even when AutoScale is
            // true, so both settings are kept side by side.
            XmlNode plotNode = AddNode("Plot");

            AddAttribute(plotNode, "SidParamName", toolParameterName);
            AddAttribute(plotNode, "Label", label);
            AddAttribute(plotNode, "Units", units);
            AddAttribute(plotNode, "Color", color.Name);
            AddAttribute(plotNode, "AutoScale", autoScale);
            AddAttribute(plotNode, "ScaleLow", scaleLow);
            AddAttribute(plotNode, "ScaleHigh", scaleHigh);
            AddAttribute(plotNode, "ShowSamples", showSamples);
        }

        public void RenderRoundGauge(ToolParameterName toolParameterName, LocalizedString identifier, float minimumValue, float maximumValue, float multiplier, NumberFormat numberFormat, LocalizedString units, Color needleColor, Color sweepColor, Point location, Size size, bool isShared)
        {
            XmlNode ledRowNode = AddNode("RoundGauge");
            AddBasicAttributes(ledRowNode, toolParameterName, location, size, isShared);

            // The range and Multiplier are written as given; no scaling or range check is done
            // here.
            AddAttribute(ledRowNode, "Identifier", identifier);
            AddAttribute(ledRowNode, "MinValue", minimumValue);
            AddAttribute(ledRowNode, "MaxValue", maximumValue);
            AddAttribute(ledRowNode, "Multiplier", multiplier);
            AddAttribute(ledRowNode, "NumberFormat", numberFormat);
            AddAttribute(ledRowNode, "Units", units);
            AddAttribute(ledRowNode, "NeedleColor", needleColor.Name);
            AddAttribute(ledRowNode, "SweepColor", sweepColor.Name);
        }

        public void RenderFunctionButton(ToolParameterName toolParameterName, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared, LocalizedFunctionConfirmationMessage confirmationMessage)
        {
            // Images are stored by the name ImageRepository.Singleton.GetName returns for them,
            // not as image data. Every button and image element below follows the same rule.
            XmlNode functionBtnNode = AddNode("FunctionButton");
            AddBasicAttributes(functionBtnNode, toolParameterName, location, size, isShared);

            AddAttribute(functionBtnNode, "ButtonText", buttonText);
            AddAttribute(functionBtnNode, "ButtonColor", buttonColor.Name);
            AddAttribute(functionBtnNode, "TextColor", textColor.Name);
            AddAttribute(functionBtnNode, "ImageName", ImageRepository.Singleton.GetName(image));
            AddAttribute(functionBtnNode, "FontSize", fontSize);
            AddAttribute(functionBtnNode, "ConfirmationMessage", confirmationMessage);
        }

        public void RenderToggleButton(ToolParameterName toolParameterName, bool reverseLogic, LocalizedString falseText, LocalizedString trueText, Color falseTextColor, Color trueTextColor, Color falseButtonColor, Color trueButtonColor, Image falseImage, Image trueImage, float fontSize, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode toggleBtnNode = AddNode("ToggleButton");
            // Each state has its own text, text color, button color and image, written as
            // False/True pairs in a fixed order after ReverseLogic.
            AddBasicAttributes(toggleBtnNode, toolParameterName, updateContinuously, location, size, isShared);

            AddAttribute(toggleBtnNode, "ReverseLogic", reverseLogic);
            AddAttribute(toggleBtnNode, "FalseText", falseText);
            AddAttribute(toggleBtnNode, "TrueText", trueText);
            AddAttribute(toggleBtnNode, "FalseTextColor", falseTextColor.Name);
            AddAttribute(toggleBtnNode, "TrueTextColor", trueTextColor.Name);
            AddAttribute(toggleBtnNode, "FalseButtonColor", falseButtonColor.Name);
            AddAttribute(toggleBtnNode, "TrueButtonColor", trueButtonColor.Name);
            AddAttribute(toggleBtnNode, "FalseImageName", ImageRepository.Singleton.GetName(falseImage));
            AddAttribute(toggleBtnNode, "TrueImageName", ImageRepository.Singleton.GetName(trueImage));
            AddAttribute(toggleBtnNode, "FontSize", fontSize);
        }

        public void RenderMomentaryButton(ToolParameterName toolParameterName, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            // Same visual attributes as RenderFunctionButton, without a confirmation message.
            XmlNode momentaryBtnNode = AddNode("MomentaryButton");
            AddBasicAttributes(momentaryBtnNode, toolParameterName, location, size, isShared);

            AddAttribute(momentaryBtnNode, "ButtonText", buttonText);
            AddAttribute(momentaryBtnNode, "ButtonColor", buttonColor.Name);
            AddAttribute(momentaryBtnNode, "TextColor", textColor.Name);
            AddAttribute(momentaryBtnNode, "ImageName", ImageRepository.Singleton.GetName(image));
            AddAttribute(momentaryBtnNode, "FontSize", fontSize);
        }

        public void RenderNavigationButton(LocalizedString buttonText, Guid guid, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            // Binds no parameter: only layout, the visual attributes and the target page Guid as
            // PageIndex are written.
            XmlNode navigationBtnNode = AddNode("NavigationButton");
            AddBasicAttributes(navigationBtnNode, location, size, isShared);

            AddAttribute(navigationBtnNode, "ButtonText", buttonText);
            AddAttribute(navigationBtnNode, "ButtonColor", buttonColor.Name);
            AddAttribute(navigationBtnNode, "TextColor", textColor.Name);
            AddAttribute(navigationBtnNode, "ImageName", ImageRepository.Singleton.GetName(image));
            AddAttribute(navigationBtnNode, "FontSize", fontSize);
            AddAttribute(navigationBtnNode, "PageIndex", guid);
        }

        public void RenderOfflineEditorButton(LocalizedString buttonText, DeviceName deviceName, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared, LocalizedString editorTitle)
        {
            XmlNode offlineBtnNode = AddNode("OfflineEditorButton");
            // The DeviceName is stored under the attribute Name, and the editor's own title
            // separately as EditorTitle.
            AddBasicAttributes(offlineBtnNode, location, size, isShared);

            AddAttribute(offlineBtnNode, "ButtonText", buttonText);
            AddAttribute(offlineBtnNode, "Name", deviceName);
            AddAttribute(offlineBtnNode, "ButtonColor", buttonColor.Name);
            AddAttribute(offlineBtnNode, "TextColor", textColor.Name);
            AddAttribute(offlineBtnNode, "ImageName", ImageRepository.Singleton.GetName(image));
            AddAttribute(offlineBtnNode, "FontSize", fontSize);
            AddAttribute(offlineBtnNode, "EditorTitle", editorTitle);
        }

        public void RenderRunButton(string command, string commandArguments, LocalizedString buttonText, Color buttonColor, Color textColor, Image image, float fontSize, Point location, Size size, bool isShared)
        {
            XmlNode runBtnNode = AddNode("RunButton");
            // Command and CommandArguments are written as the raw strings given, after the visual
            // attributes.
            AddBasicAttributes(runBtnNode, location, size, isShared);

            AddAttribute(runBtnNode, "ButtonText", buttonText);
            AddAttribute(runBtnNode, "ButtonColor", buttonColor.Name);
            AddAttribute(runBtnNode, "TextColor", textColor.Name);
            AddAttribute(runBtnNode, "ImageName", ImageRepository.Singleton.GetName(image));
            AddAttribute(runBtnNode, "FontSize", fontSize);
            AddAttribute(runBtnNode, "Command", command);
            AddAttribute(runBtnNode, "CommandArguments", commandArguments);
        }

        public void RenderToolKitImagePanel(ToolParameterName toolParameterName, Dictionary<string, Image> images, Image elseImage, bool updateContinuously, Point location, Size size, bool isShared)
        {
            // Unlike RenderSwitchablePanelView, the fallback arrives as its own Image argument, so
            // every dictionary entry becomes an ImageMapping child pairing an image name with a
            // parameter value. For example, {"0": imageA, "1": imageB} gives two children plus the
            // ElseImageName attribute.
            XmlNode imagePanelNode = AddNode("ImagePanel");
            AddBasicAttributes(imagePanelNode, toolParameterName, updateContinuously, location, size, isShared);

            AddAttribute(imagePanelNode, "ElseImageName", ImageRepository.Singleton.GetName(elseImage));

            // The children go under the ImagePanel; EndChildren returns to its level before the
            // method ends.
            BeginChildren();

            foreach (KeyValuePair<string, Image> map in images)
            {
                XmlNode imageMapping = AddNode("ImageMapping");
                AddAttribute(imageMapping, "ImageName", ImageRepository.Singleton.GetName(map.Value));
                AddAttribute(imageMapping, "ParamValue", map.Key);
            }

            EndChildren();
        }

        public void RenderStaticImage(Image image, Point location, Size size, bool isShared)
        {
            XmlNode staticImageNode = AddNode("StaticImage");
            // Only layout and the repository name of the image are written.
            AddBasicAttributes(staticImageNode, location, size, isShared);

            AddAttribute(staticImageNode, "ImageName", ImageRepository.Singleton.GetName(image));
        }

        public void RenderToolLabel(LocalizedString text, ToolLabelDescriptor.TextDir textDirection, StringTrimming textTrimming, OrientableLabel.StringFormats textFormat, ContentAlignment textAlign, float fontSize, FontStyle fontStyle, Point location, Size size, bool isShared)
        {
            XmlNode toolLabelNode = AddNode("ToolLabel");
            // The text options are enum values handed straight to AddAttribute. FontSize and
            // FontStyle are stored without a font family.
            AddBasicAttributes(toolLabelNode, location, size, isShared);

            AddAttribute(toolLabelNode, "Text", text);
            AddAttribute(toolLabelNode, "TextDirection", textDirection);
            AddAttribute(toolLabelNode, "TextTrimming", textTrimming);
            AddAttribute(toolLabelNode, "TextFormat", textFormat);
            AddAttribute(toolLabelNode, "TextAlign", textAlign);
            AddAttribute(toolLabelNode, "FontSize", fontSize);
            AddAttribute(toolLabelNode, "FontStyle", fontStyle);
        }

        public void RenderEventStatus(ToolParameterName toolParameterName, Point location, Size size, bool isShared)
        {
            // Only layout and the parameter are written. Columns are described by separate Column
            // elements from RenderEventStatusColumn.
            XmlNode eventStatusControl = AddNode("EventStatusControl");
            AddBasicAttributes(eventStatusControl, toolParameterName, location, size, isShared);
        }

        public void RenderEventStatusColumn(string name, LocalizedString headerText, int width, bool visible)
        {
            // No layout is written; a column holds a name, header text, width and visibility flag.
            XmlNode eventStatusColumn = AddNode("Column");
            AddAttribute(eventStatusColumn, "Name", name);
            AddAttribute(eventStatusColumn, "HeaderText", headerText);
            AddAttribute(eventStatusColumn, "Width", width);
            AddAttribute(eventStatusColumn, "Visible", visible);
        }

        public void RenderLogicManager(ToolParameterName toolParameterName, LocalizedString title, LocalizedString delayOffText, LocalizedString delayOffUnits, LocalizedString delayOnText, LocalizedString delayOnUnits, bool showRightSeparator, bool updateContinuously, Point location, Size size, bool isShared)
        {
            XmlNode logicManagerNode = AddNode("LogicManager");
            // Uses the parameter-and-refresh overload, then adds the title, the text and units for
            // the off-delay and on-delay fields, and ShowRightSeparator.
            AddBasicAttributes(logicManagerNode, toolParameterName, updateContinuously, location, size, isShared);

            AddAttribute(logicManagerNode, "Title", title);
            AddAttribute(logicManagerNode, "DelayOffText", delayOffText);
            AddAttribute(logicManagerNode, "DelayOffUnits", delayOffUnits);
            AddAttribute(logicManagerNode, "DelayOnText", delayOnText);
            AddAttribute(logicManagerNode, "DelayOnUnits", delayOnUnits);
            AddAttribute(logicManagerNode, "ShowRightSeparator", showRightSeparator);
        }

        public void RenderToolPropertiesPanel(DockStyle dockStyle, Point location, Size size, bool isShared)
        {
            // DockStyle is written alongside the explicit Location and Size; both are kept
            // whatever the dock value is.
            XmlNode node = AddNode("ToolPropertiesPanel");
            AddBasicAttributes(node, location, size, isShared);

            AddAttribute(node, "DockStyle", dockStyle);
        }

        public void RenderUnsupportedControl(Node control)
        {
            // Writes just the runtime type of the given control, with no layout or parameter data.
            // A null control throws NullReferenceException from GetType.
            AddNode("UnsupportedControl", "Type", control.GetType());
        }

        public void RenderPagesVisibilityConfiguration(ToolParameterName toolParameterName, bool updateContinuously, Dictionary<Guid, PageVisibilityMap> pageVisibilityMaps, Func<Guid, LocalizedString> getPageName)
        {
            // Unlike the other Render methods, this writes several sibling elements: one
            // PageVisibilityConfiguration per entry in pageVisibilityMaps. The
            // BeginChildren/EndChildren pair inside the loop brings the insertion point back each
            // time, so the next page's element becomes a sibling, not a child. An empty dictionary
            // writes nothing.
            foreach (KeyValuePair<Guid, PageVisibilityMap> item in pageVisibilityMaps)
            {
                XmlNode pageNode = AddNode("PageVisibilityConfiguration");

                // getPageName is called once per page Guid to fill Name. The layout-free overload
                // is used because these entries have no location or size, and every entry repeats
                // the same parameter and refresh flag.
                AddBasicAttributes(pageNode, getPageName(item.Key), toolParameterName, updateContinuously);

                BeginChildren();

                // For example, a ValueMap {"0": false, "1": true} gives two children: Value 0 with
                // IsVisible false, and Value 1 with IsVisible true.
                foreach (KeyValuePair<string, bool> pair in item.Value.ValueMap)
                {
                    XmlNode mapNode = AddNode("ParameterValueToVisibilty");
                    AddAttribute(mapNode, "Value", pair.Key);
                    AddAttribute(mapNode, "IsVisible", pair.Value);
                }

                EndChildren();
            }
        }

        #endregion 

        #endregion
    }
}
