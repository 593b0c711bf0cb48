/*
 * Saves and loads a chart analysis template made of an ordered list of item templates and a chart
 * configuration. The writers produce two files: an XML description of every item and of the chart,
 * legend, interactivity and axis options, and a MAT file holding each item's data array in the
 * same order. The readers instead open a package archive with a Data.mat part and a Template.xml
 * part. ReadDataPart must be called first, because ReadTemplatePart links each XML item to a data
 * array by matching the DataReference attribute to the array's Name. On reading, missing or
 * unparseable optional attributes become null or fixed defaults, and a bad structure raises
 * FileFormatException.
 */
using ObdaFen.Common.Extensions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Media;
using System.Xml;

namespace ObdaFen.Common.IO
{
    /// <summary>
    /// Holds the item templates in a private list and exposes them only through enumeration. Both
    /// writers and the XML reader depend on that list keeping insertion order.
    /// </summary>
    public sealed class DataAnalysisTemplate : IEnumerable<DataAnalysisItemTemplate>
    {
        //
        // Write
        //
        public static void WriteTemplatePart(DataAnalysisTemplate template, string fileName)
        {
            // CheckCharacters makes the writer throw if a name, title or other value holds
            // characters that XML does not allow. Such a value fails the whole write instead of
            // producing a file that cannot be read back.
            var writerSettings = new System.Xml.XmlWriterSettings()
            {
                CheckCharacters = true,
                CloseOutput = true,
                Indent = true,
                Encoding = System.Text.Encoding.UTF8
            };
            using (var writer = System.Xml.XmlWriter.Create(fileName, writerSettings))
            {
                writer.WriteStartDocument();

                // The root element name and its Version attribute are the first things
                // ReadTemplatePart checks. Renaming either one makes every file written from then
                // on unreadable.
                writer.WriteStartElement("DataAnalysisTemplate");
                writer.WriteAttributeString("Version", template.Version.ToString());

                writer.WriteStartElement("ItemTemplates");
                // Items are written in list order, which is also the order WriteDataPart writes
                // their data arrays.
                foreach (var item in template)
                {
                    writer.WriteStartElement("DataAnalysisItemTemplate");
                    // The item's Name is stored as DataReference. On reading, that text is the key
                    // used to find the matching array in the data part, so it must equal the
                    // written array's Name exactly, case included.
                    writer.WriteAttributeString("DataReference", item.Name);
                    // bool.ToString writes "True" or "False", and bool.TryParse on the reading
                    // side accepts these without regard to case.
                    writer.WriteAttributeString("IsEnabled", item.IsEnabled.ToString());
                    writer.WriteAttributeString("IsDigital", item.IsDigital.ToString());
                    writer.WriteAttributeString("ShowPointMarker", item.ShowPointMarker.ToString());
                    // Null optional values are written as fixed defaults: line weight 1,
                    // interpolate 0, gain 1.0, offset 0.0, sample frequency 1.0, opacity 1.0 and
                    // color White. A reloaded item therefore carries these explicit values where
                    // it held null before.
                    writer.WriteAttributeString("LineWeight", (item.LineWeight ?? 1).ToString());
                    writer.WriteAttributeString("Interpolate", (item.Interpolate ?? 0).ToString());
                    // Numbers are written with the invariant culture, so a template reads back the
                    // same under any culture. The reader takes the invariant form first and then
                    // the current culture's, so a file written before under a comma-decimal
                    // culture still reads under that culture.
                    writer.WriteAttributeString("Gain", (item.Gain ?? 1.0).ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Offset", (item.Offset ?? 0.0).ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("SampleFrequency", (item.SampleFrequency ?? 1.0).ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("Opacity", (item.Opacity ?? 1.0).ToString(CultureInfo.InvariantCulture));
                    writer.WriteAttributeString("SeriesColor", (item.SeriesColor ?? Colors.White).ToString());
                    // An item with no Y axis or group gets an empty attribute, not an absent one.
                    // The reader keeps any present attribute as is, so such an item reads back
                    // with an empty string rather than null.
                    writer.WriteAttributeString("YAxis", item.HasYAxis ? item.YAxis : string.Empty);
                    writer.WriteAttributeString("Group", item.HasGroup ? item.Group : string.Empty);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteStartElement("Configuration");

                // The ChartOptions element is always written, but each attribute is added only
                // when it is set. An option left null or empty stays unset when the file is read
                // back.
                writer.WriteStartElement("ChartOptions");
                if (!string.IsNullOrEmpty(template.Configuration.Options.ChartTitle))
                {
                    writer.WriteAttributeString("Title", template.Configuration.Options.ChartTitle);
                }
                if (template.Configuration.Options.ShowLegend != null)
                {
                    writer.WriteAttributeString("ShowLegend", template.Configuration.Options.ShowLegend.Value.ToString());
                }
                if (!string.IsNullOrEmpty(template.Configuration.Options.LegendPlacement))
                {
                    writer.WriteAttributeString("LegendPlacement", template.Configuration.Options.LegendPlacement);
                }
                if (!string.IsNullOrEmpty(template.Configuration.Options.LegendOrientation))
                {
                    writer.WriteAttributeString("LegendOrientation", template.Configuration.Options.LegendOrientation);
                }
                writer.WriteEndElement();

                writer.WriteStartElement("ChartInteractivityOptions");
                if (template.Configuration.InteractivityOptions.IsRolloverEnabled != null)
                {
                    writer.WriteAttributeString("IsRolloverEnabled", template.Configuration.InteractivityOptions.IsRolloverEnabled.Value.ToString());
                }
                if (!string.IsNullOrEmpty(template.Configuration.InteractivityOptions.RolloverSourceMode))
                {
                    writer.WriteAttributeString("RolloverSourceMode", template.Configuration.InteractivityOptions.RolloverSourceMode);
                }
                if (template.Configuration.InteractivityOptions.IsXyPanEnabled != null)
                {
                    writer.WriteAttributeString("IsXyPanEnabled", template.Configuration.InteractivityOptions.IsXyPanEnabled.Value.ToString());
                }
                if (template.Configuration.InteractivityOptions.IsXyZoomEnabled != null)
                {
                    writer.WriteAttributeString("IsXyZoomEnabled", template.Configuration.InteractivityOptions.IsXyZoomEnabled.Value.ToString());
                }
                if (template.Configuration.InteractivityOptions.IsZoomXAxisOnly != null)
                {
                    writer.WriteAttributeString("IsZoomXAxisOnly", template.Configuration.InteractivityOptions.IsZoomXAxisOnly.Value.ToString());
                }
                if (template.Configuration.InteractivityOptions.IsZoomExtentsEnabled != null)
                {
                    writer.WriteAttributeString("IsZoomExtentsEnabled", template.Configuration.InteractivityOptions.IsZoomExtentsEnabled.Value.ToString());
                }
                if (template.Configuration.InteractivityOptions.IsMouseWheelEnabled != null)
                {
                    writer.WriteAttributeString("IsMouseWheelEnabled", template.Configuration.InteractivityOptions.IsMouseWheelEnabled.Value.ToString());
                }
                if (template.Configuration.InteractivityOptions.IsToolTipEnabled != null)
                {
                    writer.WriteAttributeString("IsToolTipEnabled", template.Configuration.InteractivityOptions.IsToolTipEnabled.Value.ToString());
                }
                if (!string.IsNullOrEmpty(template.Configuration.InteractivityOptions.MouseWheelBehavior))
                {
                    writer.WriteAttributeString("MouseWheelBehavior", template.Configuration.InteractivityOptions.MouseWheelBehavior);
                }
                writer.WriteEndElement();

                // Each axis is written with its Id, because the reader skips any AxisOptions
                // element that has no Id attribute.
                foreach (var axisOptions in template.Configuration.AxisOptions)
                {
                    writer.WriteStartElement("AxisOptions");
                    writer.WriteAttributeString("Id", axisOptions.Id);
                    if (!string.IsNullOrEmpty(axisOptions.Title))
                    {
                        writer.WriteAttributeString("Title", axisOptions.Title);
                    }
                    if (axisOptions.IsStatic != null)
                    {
                        writer.WriteAttributeString("IsStatic", axisOptions.IsStatic.Value.ToString());
                    }
                    if (axisOptions.IsAutoScaled != null)
                    {
                        writer.WriteAttributeString("IsAutoScaled", axisOptions.IsAutoScaled.Value.ToString());
                    }
                    if (axisOptions.ShowAverage != null)
                    {
                        writer.WriteAttributeString("ShowAverage", axisOptions.ShowAverage.Value.ToString());
                    }
                    if (axisOptions.ShowCursors != null)
                    {
                        writer.WriteAttributeString("ShowCursors", axisOptions.ShowCursors.Value.ToString());
                    }
                    if (axisOptions.ShowScrollbar != null)
                    {
                        writer.WriteAttributeString("ShowScrollbar", axisOptions.ShowScrollbar.Value.ToString());
                    }
                    // A range is saved only when it exists and IsDefined is true. Because of that,
                    // the IsDefined attribute written below is always "True", and an undefined
                    // range simply has no AxisRange element.
                    if (axisOptions.GrowBy != null &&
                        axisOptions.GrowBy.IsDefined)
                    {
                        writer.WriteStartElement("AxisRange");
                        writer.WriteAttributeString("Name", "GrowBy");
                        writer.WriteAttributeString("IsDefined", axisOptions.GrowBy.IsDefined.ToString());
                        if (axisOptions.GrowBy.Min != null)
                        {
                            // Range bounds use the invariant culture, like the item numbers, and
                            // are read back through TryParseDouble.
                            writer.WriteAttributeString("Min", axisOptions.GrowBy.Min.Value.ToString(CultureInfo.InvariantCulture));
                        }
                        if (axisOptions.GrowBy.Max != null)
                        {
                            writer.WriteAttributeString("Max", axisOptions.GrowBy.Max.Value.ToString(CultureInfo.InvariantCulture));
                        }
                        writer.WriteEndElement();
                    }
                    if (axisOptions.VisibleRange != null && 
                        axisOptions.VisibleRange.IsDefined)
                    {
                        writer.WriteStartElement("AxisRange");
                        writer.WriteAttributeString("Name", "VisibleRange");
                        writer.WriteAttributeString("IsDefined", axisOptions.VisibleRange.IsDefined.ToString());
                        if (axisOptions.VisibleRange.Min != null)
                        {
                            writer.WriteAttributeString("Min", axisOptions.VisibleRange.Min.Value.ToString(CultureInfo.InvariantCulture));
                        }
                        if (axisOptions.VisibleRange.Max != null)
                        {
                            writer.WriteAttributeString("Max", axisOptions.VisibleRange.Max.Value.ToString(CultureInfo.InvariantCulture));
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }

                // end configuration
                writer.WriteEndElement();

                // end wrapper
                writer.WriteEndElement();

                // WriteEndDocument closes any element still open. The using block then disposes
                // the writer, which flushes it and closes the file.
                writer.WriteEndDocument();
            }
        }
        public static void WriteDataPart(DataAnalysisTemplate template, string fileName)
        {
            // The header text carries the template version. Arrays are written one per item in
            // enumeration order, so the data file lines up with the item order of the XML file.
            using (var writer = new MatFileWriter(fileName, string.Format("ObdaFen DataAnalysisTemplate v{0}", template.Version)))
            {
                foreach (var item in template)
                {
                    writer.Write(item.Data);
                }
            }
        }

        //
        // Read
        //
        public static IEnumerable<MatArray> ReadDataPart(string zipFileName)
        {
            // Opens the archive read-only and with shared read access, so it can be read while
            // another reader has it open. A missing file makes Package.Open throw.
            IEnumerable<MatArray> dataPart = null;
            // FileMode.Open requires the archive to exist and opens it for read access only.
            using (var zip = System.IO.Packaging.Package.Open(zipFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                // The part name is turned into a package part URI. It has to resolve to the same
                // URI under which the archive stores the data part, or PartExists reports it
                // missing.
                var dataPartName = ".\\Data.mat";
                var dataPartUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(dataPartName, UriKind.Relative));
                if (!zip.PartExists(dataPartUri))
                {
                    throw new System.IO.FileFormatException("Invalid input file name.  Expecting an archive with a Data.mat file.");
                }

                var dataPackagePart = zip.GetPart(dataPartUri);
                // The arrays are read and their result is captured before the reader, its stream
                // and the package are disposed on return.
                using (var reader = new MatFileReader(dataPackagePart.GetStream()))
                {
                    dataPart = reader.ReadAndLoad();  // only read in data once
                }
                
                return dataPart;
            }
        }
        /// <summary>
        /// dataPart must be the result of ReadDataPart for the same archive, or an equivalent set
        /// of arrays. It must not be null, since FirstOrDefault is called on it for every item.
        /// Every DataReference in the XML must name one of its arrays.
        /// </summary>
        public static DataAnalysisTemplate ReadTemplatePart(string zipFileName, IEnumerable<MatArray> dataPart)
        {
            var templates = new List<DataAnalysisItemTemplate>();
            var config = new DataAnalysisToolConfigurationTemplate();

            using (var zip = System.IO.Packaging.Package.Open(zipFileName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read))
            {
                var fileName = ".\\Template.xml";
                var partUri = System.IO.Packaging.PackUriHelper.CreatePartUri(new Uri(fileName, UriKind.Relative));
                if (!zip.PartExists(partUri))
                {
                    throw new System.IO.FileFormatException("Invalid input file name.  Expecting an archive with a Template.xml file.");
                }

                var packagePart = zip.GetPart(partUri);
                // Settings for reading the template XML. The XmlDocument below loads the part's
                // stream directly.
                var reader = new System.Xml.XmlReaderSettings()
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true,
                    IgnoreProcessingInstructions = true,
                    CloseInput = true,
                    CheckCharacters = true
                };

                var xmlDocument = new XmlDocument();
                // With no resolver, the document loads without fetching any external DTD or entity
                // that the XML refers to.
                xmlDocument.XmlResolver = null;
                xmlDocument.Load(packagePart.GetStream());

                // The checks run in order: root name, then a Version attribute that parses as an
                // integer, then an ItemTemplates element holding at least one item. The first
                // failure throws FileFormatException and stops the read.
                if (!xmlDocument.DocumentElement.Name.Equals("DataAnalysisTemplate"))
                {
                    throw new System.IO.FileFormatException("Invalid Template file format.  Expecting DataAnalysisTemplate root node.");
                }

                if (!xmlDocument.DocumentElement.HasAttribute("Version"))
                {
                    throw new System.IO.FileFormatException("Invalid Template file format.  Missing 'Version' attribute of node DataAnalysisTemplate.");
                }

                int templateVersion;
                if (!int.TryParse(xmlDocument.DocumentElement.GetAttribute("Version"), out templateVersion))
                {
                    throw new System.IO.FileFormatException("Invalid Template file format.  Failed to parse 'Version' attribute of node DataAnalysisTemplate.");
                }

                // GetElementsByTagName searches all descendants of the root, so the first
                // ItemTemplates element found at any depth is used. Any others are ignored.
                var templatesNode = xmlDocument.DocumentElement.GetElementsByTagName("ItemTemplates")
                                                               .OfType<XmlElement>()
                                                               .FirstOrDefault();
                if (templatesNode == null)
                {
                    throw new System.IO.FileFormatException("Invalid Template file format.  Failed to locate 'ItemTemplates' child node of DataAnalysisTemplate node.");
                }

                var itemTemplateNodes = templatesNode.GetElementsByTagName("DataAnalysisItemTemplate")
                                                     .OfType<XmlElement>()
                                                     .Where(x => x.NodeType == XmlNodeType.Element && x.Name.Equals("DataAnalysisItemTemplate"));
                // A file with no item elements is rejected. A template with items but no
                // Configuration element is still accepted.
                if (itemTemplateNodes == null || itemTemplateNodes.Count() <= 0)
                {
                    throw new System.IO.FileFormatException("Invalid Template file format.  Failed to locate any 'DataAnalysisItemTemplate' child nodes of ItemsTemplate node.");
                }

                foreach (var item in itemTemplateNodes)
                {
                    if (!item.HasAttribute("DataReference"))
                    {
                        throw new System.IO.FileFormatException("Invalid Template file format.  Missing 'DataReference' attribute of 'DataAnalysisItemTemplate' node.");
                    }
                    // string.Equals compares ordinally, so "Speed" and "speed" do not match. If
                    // several arrays share a name, the first one in dataPart is used.
                    var dataRef = dataPart.FirstOrDefault(x => x.Name.Equals(item.GetAttribute("DataReference")));
                    if (dataRef == null)
                    {
                        throw new System.IO.FileFormatException(string.Format("Failed to locate data reference '{0}' referenced by DataAnalysisItemTemplate node.", item.GetAttribute("DataReference")));
                    }

                    bool isEnabled;
                    // Defaults used when an attribute is missing or does not parse: IsEnabled and
                    // IsDigital are false, and ShowPointMarker is true.
                    if (!item.HasAttribute("IsEnabled") || !bool.TryParse(item.GetAttribute("IsEnabled"), out isEnabled))
                    {
                        isEnabled = false;
                    }
                    bool isDigital;
                    if (!item.HasAttribute("IsDigital") || !bool.TryParse(item.GetAttribute("IsDigital"), out isDigital))
                    {
                        isDigital = false;
                    }

                    bool showPointMarker;
                    if (!item.HasAttribute("ShowPointMarker") || !bool.TryParse(item.GetAttribute("ShowPointMarker"), out showPointMarker))
                    {
                        showPointMarker = true;
                    }

                    // intVal is a scratch value shared by both integer attributes. Only a
                    // successful parse copies it into the nullable field, so a value like "2.5"
                    // gives a null line weight.
                    int intVal;
                    int? lineWeight;
                    if (item.HasAttribute("LineWeight") && int.TryParse(item.GetAttribute("LineWeight"), out intVal))
                    {
                        lineWeight = intVal;
                    }
                    else
                    {
                        lineWeight = null;
                    }

                    int? interpolate;
                    if (item.HasAttribute("Interpolate") && int.TryParse(item.GetAttribute("Interpolate"), out intVal))
                    {
                        interpolate = intVal;
                    }
                    else
                    {
                        interpolate = null;
                    }

                    Color colorVal;
                    Color? seriesColor;
                    // An empty or unparseable SeriesColor gives null rather than a default color.
                    if (item.HasAttribute("SeriesColor") && !string.IsNullOrEmpty(item.GetAttribute("SeriesColor")) && ColorExtensions.TryParse(item.GetAttribute("SeriesColor"), out colorVal))
                    {
                        seriesColor = colorVal;
                    }
                    else
                    {
                        seriesColor = null;
                    }

                    double doubleVal;
                    double? gain;
                    // Each number is tried in invariant form first. For example, "1.5" parses to
                    // 1.5 under any culture. "1,5" fails the invariant parse and then, under a
                    // culture that uses a comma decimal such as de-DE, parses as 1.5.
                    if (item.HasAttribute("Gain") && TryParseDouble(item.GetAttribute("Gain"), out doubleVal))
                    {
                        gain = doubleVal;
                    }
                    else
                    {
                        gain = null;
                    }

                    double? offset;
                    if (item.HasAttribute("Offset") && TryParseDouble(item.GetAttribute("Offset"), out doubleVal))
                    {
                        offset = doubleVal;
                    }
                    else
                    {
                        offset = null;
                    }

                    double? sampleFrequency;
                    if (item.HasAttribute("SampleFrequency") && TryParseDouble(item.GetAttribute("SampleFrequency"), out doubleVal))
                    {
                        sampleFrequency = doubleVal;
                    }
                    else
                    {
                        sampleFrequency = null;
                    }

                    double? opacity;
                    if (item.HasAttribute("Opacity") && TryParseDouble(item.GetAttribute("Opacity"), out doubleVal))
                    {
                        opacity = doubleVal;
                    }
                    else
                    {
                        opacity = null;
                    }

                    // An absent attribute gives null, while a present one is kept even when it is
                    // empty.
                    string group = item.HasAttribute("Group") ? item.GetAttribute("Group") : null;
                    string yAxis = item.HasAttribute("YAxis") ? item.GetAttribute("YAxis") : null;

                    // The cast throws InvalidCastException if the referenced array is not a
                    // MatDoubleMatrix, so every referenced array must hold doubles.
                    var itemTemplate = new DataAnalysisItemTemplate((MatDoubleMatrix)dataRef)
                    {
                        IsEnabled = isEnabled,
                        IsDigital = isDigital,
                        ShowPointMarker = showPointMarker,
                        LineWeight = lineWeight,
                        Interpolate = interpolate,
                        SeriesColor = seriesColor,
                        Opacity = opacity,
                        Gain = gain,
                        Offset = offset,
                        SampleFrequency = sampleFrequency,
                        Group = group,
                        YAxis = yAxis
                    };

                    // Items are deduplicated by Name. The first item with a given name is kept,
                    // and any later item with the same name is silently dropped.
                    if (!templates.Exists(x => x.Name.Equals(itemTemplate.Name)))
                    {
                        templates.Add(itemTemplate);
                    }
                }

                // The configuration is optional. If it is missing, the template keeps a freshly
                // constructed configuration, and any section missing inside it leaves that section
                // at its defaults.
                var configRootNode = xmlDocument.DocumentElement.GetElementsByTagName("Configuration")
                                                                .OfType<XmlElement>()
                                                                .FirstOrDefault();
                if (configRootNode != null)
                {
                    var chartOptionsNodes = configRootNode.GetElementsByTagName("ChartOptions")
                                                          .OfType<XmlElement>()
                                                          .Where(x => x.NodeType == XmlNodeType.Element && x.Name.Equals("ChartOptions"));
                    if (chartOptionsNodes != null && chartOptionsNodes.Count() > 0)
                    {
                        // Only the first ChartOptions element is read. A missing ShowLegend,
                        // LegendPlacement or LegendOrientation is set to null explicitly, but a
                        // missing Title leaves the configuration's initial value.
                        var chartOptionsNode = chartOptionsNodes.First();
                        if (chartOptionsNode.HasAttribute("Title"))
                        {
                            config.Options.ChartTitle = chartOptionsNode.GetAttribute("Title");
                        }
                        bool showLegend;
                        if (chartOptionsNode.HasAttribute("ShowLegend") && bool.TryParse(chartOptionsNode.GetAttribute("ShowLegend"), out showLegend))
                        {
                            config.Options.ShowLegend = showLegend;
                        }
                        else
                        {
                            config.Options.ShowLegend = null;
                        }
                        if (chartOptionsNode.HasAttribute("LegendPlacement") && !string.IsNullOrEmpty(chartOptionsNode.GetAttribute("LegendPlacement")))
                        {
                            config.Options.LegendPlacement = chartOptionsNode.GetAttribute("LegendPlacement");
                        }
                        else
                        {
                            config.Options.LegendPlacement = null;
                        }
                        if (chartOptionsNode.HasAttribute("LegendOrientation") && !string.IsNullOrEmpty(chartOptionsNode.GetAttribute("LegendOrientation")))
                        {
                            config.Options.LegendOrientation = chartOptionsNode.GetAttribute("LegendOrientation");
                        }
                        else
                        {
                            config.Options.LegendOrientation = null;
                        }
                    }

                    var chartInteractionNodes = configRootNode.GetElementsByTagName("ChartInteractivityOptions")
                                                              .OfType<XmlElement>()
                                                              .Where(x => x.NodeType == XmlNodeType.Element && x.Name.Equals("ChartInteractivityOptions"));
                    if (chartInteractionNodes != null && chartInteractionNodes.Count() > 0)
                    {
                        var chartInteractionNode = chartInteractionNodes.First();
                        bool boolVal;
                        if (chartInteractionNode.HasAttribute("IsRolloverEnabled") && bool.TryParse(chartInteractionNode.GetAttribute("IsRolloverEnabled"), out boolVal))
                        {
                            config.InteractivityOptions.IsRolloverEnabled = boolVal;
                        }
                        // RolloverSourceMode and MouseWheelBehavior are taken whenever the
                        // attribute is present, even if it is empty. LegendPlacement and
                        // LegendOrientation instead map an empty value to null. The writer omits
                        // empty values, so only files edited by hand reach this difference.
                        if (chartInteractionNode.HasAttribute("RolloverSourceMode"))
                        {
                            config.InteractivityOptions.RolloverSourceMode = chartInteractionNode.GetAttribute("RolloverSourceMode");
                        }
                        if (chartInteractionNode.HasAttribute("IsXyPanEnabled") && bool.TryParse(chartInteractionNode.GetAttribute("IsXyPanEnabled"), out boolVal))
                        {
                            config.InteractivityOptions.IsXyPanEnabled = boolVal;
                        }
                        if (chartInteractionNode.HasAttribute("IsXyZoomEnabled") && bool.TryParse(chartInteractionNode.GetAttribute("IsXyZoomEnabled"), out boolVal))
                        {
                            config.InteractivityOptions.IsXyZoomEnabled = boolVal;
                        }
                        if (chartInteractionNode.HasAttribute("IsZoomXAxisOnly") && bool.TryParse(chartInteractionNode.GetAttribute("IsZoomXAxisOnly"), out boolVal))
                        {
                            config.InteractivityOptions.IsZoomXAxisOnly = boolVal;
                        }
                        if (chartInteractionNode.HasAttribute("IsZoomExtentsEnabled") && bool.TryParse(chartInteractionNode.GetAttribute("IsZoomExtentsEnabled"), out boolVal))
                        {
                            config.InteractivityOptions.IsZoomExtentsEnabled = boolVal;
                        }
                        if (chartInteractionNode.HasAttribute("IsMouseWheelEnabled") && bool.TryParse(chartInteractionNode.GetAttribute("IsMouseWheelEnabled"), out boolVal))
                        {
                            config.InteractivityOptions.IsMouseWheelEnabled = boolVal;
                        }
                        if (chartInteractionNode.HasAttribute("MouseWheelBehavior"))
                        {
                            config.InteractivityOptions.MouseWheelBehavior = chartInteractionNode.GetAttribute("MouseWheelBehavior");
                        }
                        if (chartInteractionNode.HasAttribute("IsToolTipEnabled") && bool.TryParse(chartInteractionNode.GetAttribute("IsToolTipEnabled"), out boolVal))
                        {
                            config.InteractivityOptions.IsToolTipEnabled = boolVal;
                        }
                    }

                    var axisOptionsNodes = configRootNode.GetElementsByTagName("AxisOptions")
                                                         .OfType<XmlElement>()
                                                         .Where(x => x.NodeType == XmlNodeType.Element && x.Name.Equals("AxisOptions") && x.HasAttribute("Id"));
                    if (axisOptionsNodes != null || axisOptionsNodes.Count() > 0)
                    {
                        foreach (var axisOptionsNode in axisOptionsNodes)
                        {
                            // The Id comes from the attribute filtered for above, and it is the
                            // only value every axis entry is sure to carry.
                            var axisOptions = new DataAnalysisToolConfigurationTemplate.ChartAxisOptions(axisOptionsNode.GetAttribute("Id"));
                            if (axisOptionsNode.HasAttribute("Title"))
                            {
                                axisOptions.Title = axisOptionsNode.GetAttribute("Title");
                            }
                            bool boolVal;
                            if (axisOptionsNode.HasAttribute("IsStatic") && bool.TryParse(axisOptionsNode.GetAttribute("IsStatic"), out boolVal))
                            {
                                axisOptions.IsStatic = boolVal;
                            }
                            if (axisOptionsNode.HasAttribute("IsAutoScaled") && bool.TryParse(axisOptionsNode.GetAttribute("IsAutoScaled"), out boolVal))
                            {
                                axisOptions.IsAutoScaled = boolVal;
                            }
                            if (axisOptionsNode.HasAttribute("ShowAverage") && bool.TryParse(axisOptionsNode.GetAttribute("ShowAverage"), out boolVal))
                            {
                                axisOptions.ShowAverage = boolVal;
                            }
                            if (axisOptionsNode.HasAttribute("ShowCursors") && bool.TryParse(axisOptionsNode.GetAttribute("ShowCursors"), out boolVal))
                            {
                                axisOptions.ShowCursors = boolVal;
                            }
                            if (axisOptionsNode.HasAttribute("ShowScrollbar") && bool.TryParse(axisOptionsNode.GetAttribute("ShowScrollbar"), out boolVal))
                            {
                                axisOptions.ShowScrollbar = boolVal;
                            }

                            // The range elements are searched under this axis element only, so
                            // ranges belonging to other axes are not mixed in.
                            var axisRangeNodes = axisOptionsNode.GetElementsByTagName("AxisRange")
                                                                .OfType<XmlElement>()
                                                                .Where(x => x.NodeType == XmlNodeType.Element && x.Name.Equals("AxisRange") && x.HasAttribute("Name"));
                            if (axisRangeNodes != null && axisRangeNodes.Count() > 0)
                            {
                                double doubleVal;
                                foreach (var axisRangeNode in axisRangeNodes)
                                {
                                    // Only the names GrowBy and VisibleRange are recognized, and
                                    // other names are ignored. If the same name appears twice, the
                                    // later element replaces the earlier one. A range without
                                    // IsDefined keeps whatever a new ChartAxisRange starts with.
                                    if (axisRangeNode.GetAttribute("Name") == "GrowBy")
                                    {
                                        var growBy = new DataAnalysisToolConfigurationTemplate.ChartAxisRange();
                                        if (axisRangeNode.HasAttribute("IsDefined") && bool.TryParse(axisRangeNode.GetAttribute("IsDefined"), out boolVal))
                                        {
                                            growBy.IsDefined = boolVal;
                                        }
                                        if (axisRangeNode.HasAttribute("Min") && TryParseDouble(axisRangeNode.GetAttribute("Min"), out doubleVal))
                                        {
                                            growBy.Min = doubleVal;
                                        }
                                        if (axisRangeNode.HasAttribute("Max") && TryParseDouble(axisRangeNode.GetAttribute("Max"), out doubleVal))
                                        {
                                            growBy.Max = doubleVal;
                                        }
                                        axisOptions.GrowBy = growBy;
                                    }
                                    else if (axisRangeNode.GetAttribute("Name") == "VisibleRange")
                                    {
                                        var visibleRange = new DataAnalysisToolConfigurationTemplate.ChartAxisRange();
                                        if (axisRangeNode.HasAttribute("IsDefined") && bool.TryParse(axisRangeNode.GetAttribute("IsDefined"), out boolVal))
                                        {
                                            visibleRange.IsDefined = boolVal;
                                        }
                                        if (axisRangeNode.HasAttribute("Min") && TryParseDouble(axisRangeNode.GetAttribute("Min"), out doubleVal))
                                        {
                                            visibleRange.Min = doubleVal;
                                        }
                                        if (axisRangeNode.HasAttribute("Max") && TryParseDouble(axisRangeNode.GetAttribute("Max"), out doubleVal))
                                        {
                                            visibleRange.Max = doubleVal;
                                        }
                                        axisOptions.VisibleRange = visibleRange;
                                    }
                                }
                            }
                            // Axes are added in document order, one entry per AxisOptions element
                            // that has an Id.
                            config.AxisOptions.Add(axisOptions);
                        }
                    }
                }
            }
            // The deduplicated items are copied into the new template, and the parsed
            // configuration replaces the default one made by the constructor.
            var template = new DataAnalysisTemplate(templates)
            {
                Configuration = config
            };
            return template;
        }

        /// <summary>
        /// Reads a number in the invariant form the writer uses, or else in the current culture's,
        /// as templates saved before were written.
        /// </summary>
        private static bool TryParseDouble(string text, out double value)
        {
            // NumberStyles.Float does not allow thousands separators, so "1,500" fails the
            // invariant parse. The fallback uses the current culture with default styles, which
            // under en-US reads it as 1500.
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) || double.TryParse(text, out value);
        }

        /// <summary>
        /// Set to 1 by the constructor and exposed without a setter, so every instance reports
        /// version 1.
        /// </summary>
        private int mVersion;
        public int Version
        {
            get
            {
                return mVersion;
            }
        }

        private List<DataAnalysisItemTemplate> mItemTemplates;
        private DataAnalysisToolConfigurationTemplate mConfiguration;
        /// <summary>
        /// The setter accepts any value, including null. The writer reads Configuration.Options,
        /// InteractivityOptions and AxisOptions without checking for null.
        /// </summary>
        public DataAnalysisToolConfigurationTemplate Configuration
        {
            get
            {
                return mConfiguration;
            }
            set
            {
                mConfiguration = value;
            }
        }

        /// <summary>
        /// A null or empty argument gives an empty item list. Otherwise the items are copied into a
        /// new list, so later changes to the caller's collection do not reach the template. Count()
        /// and the list copy each enumerate the argument, so a lazy query runs twice.
        /// </summary>
        public DataAnalysisTemplate(IEnumerable<DataAnalysisItemTemplate> templates = null)
        {
            mVersion = 1;

            if (templates != null && templates.Count() > 0)
            {
                mItemTemplates = new List<DataAnalysisItemTemplate>(templates);                
            }
            else
            {
                mItemTemplates = new List<DataAnalysisItemTemplate>();
            }
            mConfiguration = new DataAnalysisToolConfigurationTemplate();
        }

        #region IEnumerable<DataAnalysisItemTemplate> Members

        /// <summary>
        /// Items are returned in the order they were supplied, which both writers rely on to keep
        /// the XML items and the data arrays in the same sequence.
        /// </summary>
        public IEnumerator<DataAnalysisItemTemplate> GetEnumerator()
        {
            return mItemTemplates.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The non-generic interface forwards to the generic enumerator, so both produce the same
        /// order.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }
}
