using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using Obtanix.DataAccess;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;
using Obtanix.Localize;
using System.Diagnostics;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// Contains the configurations for how a collection of pages should be shown or hidden based
    /// on the values of the specified parameter. This class will also update page visibility
    /// based on the snapshot if there is no communication.
    /// </summary>
    [Serializable]
    public class PagesVisibilityConfiguration : Node, ISpecificationChangeListener
    {
        private ToolParameterName _toolParameterName;
        private ParameterDescriptor _parameterDescriptor;
       
        /// <summary>
        /// Format arguments are {0}, the parameter name; {1}, "s " when more than one page is
        /// configured; and {2}, the comma-separated page names.
        /// </summary>
        private const string SpecificationChangedParameterMissingMessage = "The parameter {0} no longer exists. Page visibility configurations were removed for page{1}{2}.";
        private const string SpecificationChangedDataTypeMismatchMessage = "The parameter {0} is not a valid data type. Page visibility configurations were removed for page{1} {2}.";

        /// <summary>
        /// Starts with one map for the given page, built from the parameter descriptor, plus a
        /// working dictionary holding the same maps.
        /// </summary>
        public PagesVisibilityConfiguration(ParameterDescriptor parameterDescriptor, ToolParameterName toolParameterName, Page page)
        {
            _parameterDescriptor = parameterDescriptor;
            _toolParameterName = toolParameterName;

            // When this is created, the PageVisibilityMappings should be empty. The first map needs to be created
            // based on the guid of the first page that was added to this configuration.
            PageVisibilityMappings = new Dictionary<Guid, PageVisibilityMap>();
            // The mappings dictionary must already exist, because this call reads it. Going
            // through AddOrReplacePageVisibilityMap also creates an add operation and raises
            // change notifications during construction.
            AddOrReplacePageVisibilityMap(page, new PageVisibilityMap(_parameterDescriptor));
            // The working mappings refer to the same dictionary instance, so later adds or
            // removes on PageVisibilityMappings are seen by it.
            WorkingPageVisibilityMappings = PageVisibilityMappings;
        }

        /// <summary>
        /// Deserialization constructor. The keys read here must match those written by
        /// GetObjectData.
        /// </summary>
        public PagesVisibilityConfiguration(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _toolParameterName = info.Get<ToolParameterName>("_toolParameterName");
            _parameterDescriptor = info.Get<ParameterDescriptor>("_parameterDescriptor");

            UpdateContinuously = info.GetBoolean("UpdateContinuously");
            PageVisibilityMappings = info.Get<Dictionary<Guid, PageVisibilityMap>>("PageVisibilityMappings");

            // Working mappings are not serialized. They refer to the same dictionary instance as
            // the saved mappings.
            WorkingPageVisibilityMappings = PageVisibilityMappings;
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_toolParameterName", _toolParameterName);
            info.AddValue("_parameterDescriptor", _parameterDescriptor);
            info.AddValue("UpdateContinuously", UpdateContinuously);
            info.AddValue("PageVisibilityMappings", PageVisibilityMappings);
        }

        #region Properties

        /// <summary>
        /// Returns the name of the tool parameter.
        /// </summary>
        public ToolParameterName ToolParameterName
        {
            get { return _toolParameterName; }
        }

        /// <summary>
        /// Returns the descriptor of the tool parameter. Only descriptors with a boolean or integer value can be used. If the
        /// data type changes, the page visibility mappings will be removed.
        /// </summary>
        public ParameterDescriptor ParameterDescriptor
        {
            get { return _parameterDescriptor; }
        }
        /// <summary>
        /// Mappings as configured, keyed by page Guid. These are the source for unvalued
        /// visibilities, map copies and serialization.
        /// </summary>
        public Dictionary<Guid, PageVisibilityMap> PageVisibilityMappings { get; private set; }

        /// <summary>
        /// Mappings used for value lookups. MakeWorkingMapsCompatible can replace them with maps
        /// converted for another descriptor while the configured mappings stay unchanged.
        /// </summary>
        public Dictionary<Guid, PageVisibilityMap> WorkingPageVisibilityMappings { get; private set; }

        public bool UpdateContinuously { get; set; }

        public IEnumerable<Guid> Guids
        {
            get
            {
                return PageVisibilityMappings.Keys;
            }
        }

        #endregion

        public override string ToString()
        {
           return _toolParameterName.ToString();
        }

        /// <summary>
        /// Retrieves if each page is set to be visible or not if the associated Parameter has no value.
        /// This value can be the default value or no change.
        /// </summary>
        /// <returns>Dictionary that has the key of the Page's Guid and the value of whether or not it should be visible if there is no parameter value.</returns>
        public Dictionary<Guid, bool> GetUnvaluedPageVisibilities()
        {
 	        Dictionary<Guid, bool> guidPageVisibiilty = new Dictionary<Guid, bool>();
            // Reads the configured mappings, whereas GetValuedPageVisibilities reads the working
            // mappings.
            foreach (var visibilityMapPair in PageVisibilityMappings)
            {
                guidPageVisibiilty.Add(visibilityMapPair.Key, visibilityMapPair.Value.ValueUnavailableValue);
            }
            return guidPageVisibiilty;
        }

        /// <summary>
        /// Retrieves if each page is set to be visible or not if the associated Parameter has the input value.
        /// </summary>
        /// <param name="value">The string value of a parameter inside of a Parameter Descriptor.</param>
        /// <returns>Dictionary that has the key of the Page's Guid and the value of whether or not it should be visible given the parameter value.</returns>
        public Dictionary<Guid, bool> GetValuedPageVisibilities(string value)
        {
            Dictionary<Guid, bool> guidPageVisibiilty = new Dictionary<Guid, bool>();
            // Reads the working mappings, so the results follow any conversion made by
            // MakeWorkingMapsCompatible.
            foreach (var visibilityMapPair in WorkingPageVisibilityMappings)
            {
                guidPageVisibiilty.Add(visibilityMapPair.Key, visibilityMapPair.Value.GetVisibleValue(value));
            }
            return guidPageVisibiilty;
        }

        /// <summary>
        /// Retrieves a copy of the specified PageVisibility Map.
        /// </summary>
        /// <param name="guid">The PageVisibilityMap's associated page's Guid.</param>
        /// <returns>A copy of the PageVisibilityMap associated with the Page that has the specified Guid.</returns>
        public PageVisibilityMap GetPageVisibilityMapCopy(Guid guid)
        {
            // The copy is built for the current descriptor and takes every value-to-visibility
            // entry of the stored map, so replacing entries in the copy leaves the stored map
            // unchanged. An unconfigured Guid throws KeyNotFoundException.
            PageVisibilityMap mapCopy = new PageVisibilityMap(_parameterDescriptor);
            foreach(var valueVisiblePair in PageVisibilityMappings[guid].ValueMap)
            {
                mapCopy.ValueMap[valueVisiblePair.Key] = valueVisiblePair.Value;
            }
            return mapCopy;
        }

        #region Change Notifications From Nodes

        /// <summary>
        /// This method removes the PageVisibilityMap associated with the input page from this PageVisibilityConfiguration object.
        /// This creates an operation that can be done or undone.
        /// </summary>
        /// <param name="page">The page that has a PageVisibilityMap that should be removed from this PageVisibilityConfiguration.</param>
        public void RemovePageVisibilityMap(Page page)
        {
            // The remove operation is created before the entry is removed, while the old map can
            // still be looked up. A page without a map throws KeyNotFoundException.
            PageVisibilityChangeOperation.CreateRemoveOperation(this, page, PageVisibilityMappings[page.Guid]);
            this.PageVisibilityMappings.Remove(page.Guid);
            SignalPropertyChanged("PageVisibilityMappings");
            BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);
        }

        /// <summary>
        /// This method adds the correct PageVisibilityMap for the corresponding Page Guid. This creates an operation that can be done or undone.
        /// Never use indexing to set a PageVisibilityMap for a given page because this will not create the correct operation. If the
        /// input page Guid already has a PageVisibilityMap associated with it, it will be replaced with the input PageVisibilityMap.
        /// </summary>
        /// <param name="page">The page that the input PageVisibilityMap should be associated with.</param>
        /// <param name="pageVisibilityMap">The maps for which pages on the given Page Guid should be associated with.</param>
        public void AddOrReplacePageVisibilityMap(Page page, PageVisibilityMap pageVisibilityMap)
        {
            // A replace records both the new and the previous map so the change can be undone. An
            // add records only the new map.
            if (PageVisibilityMappings.ContainsKey(page.Guid))
            {
                PageVisibilityChangeOperation.CreateReplaceOperation(this, page, pageVisibilityMap, PageVisibilityMappings[page.Guid]);
                this.PageVisibilityMappings[page.Guid] = pageVisibilityMap;
            }
            else
            {
                PageVisibilityChangeOperation.CreateAddOperation(this, page, pageVisibilityMap);
                this.PageVisibilityMappings.Add(page.Guid, pageVisibilityMap);
            }
            SignalPropertyChanged("PageVisibilityMappings");
            BeginNotifySubGraphChanged(this, NodeChangeType.PropertyChanged);
        }

        public bool ConfiguresPage(Guid guid)
        {
            return PageVisibilityMappings.ContainsKey(guid);
        }

        /// <summary>
        /// Afterwards the working and configured mappings are the same dictionary instance, not
        /// copies.
        /// </summary>
        public void ResetWorkingMaps()
        {
            WorkingPageVisibilityMappings = this.PageVisibilityMappings;
        }

        #endregion

        /// <summary>
        /// This method is called whenever the document is reassociated with new specifications.
        /// First, it tries to locate the Parameter from the SID using its name, if it cannot find it, this
        /// will remove itself from the tool graph. Second, it will check to see if the parameter's data type
        /// has changed. If it has and the data types are no longer compatible, this will remove itself from the
        /// tool graph as well.
        /// </summary>
        public void SpecificationChanged(DeviceApplications deviceApplications, IUserMessages specificationChangedReport, System.ComponentModel.ISynchronizeInvoke synchronizingObject)
        {
            // An equal descriptor means nothing relevant changed, so the maps are kept as they
            // are.
            ParameterDescriptor newParameterDescriptor = deviceApplications.ParameterDescriptor(_toolParameterName);
            if (newParameterDescriptor != null && newParameterDescriptor.Equals(_parameterDescriptor))
                return;
            // The new descriptor is stored even when it is null. The checks below use this to tell
            // a missing parameter apart from an incompatible type.
            _parameterDescriptor = newParameterDescriptor;

            if (_parameterDescriptor != null && IsParameterCompatible(_parameterDescriptor))
            {
               // For a compatible parameter, each map is rebuilt for the new descriptor, reporting
               // through specificationChangedReport, and the working maps then refer to the
               // result.
               PageVisibilityMappings = ConvertMaps(PageVisibilityMappings, _parameterDescriptor, specificationChangedReport);
               ResetWorkingMaps();
            }
            else
            {
                // A non-null descriptor here means the data type is incompatible. A null
                // descriptor means the parameter no longer exists.
                string message = _parameterDescriptor != null ? SpecificationChangedDataTypeMismatchMessage : SpecificationChangedParameterMissingMessage;
                IPageProvider pageProvider = (IPageProvider)GetService(typeof(IPageProvider));
                // The page provider must return a page for every configured Guid. For example,
                // pages named A and B give "pages A, B" in the missing-parameter message.
                specificationChangedReport.AddMessage(string.Format(message, _toolParameterName, (PageVisibilityMappings.Keys.Count > 1 ? "s " : string.Empty), string.Join(", ", PageVisibilityMappings.Keys.Select(key => pageProvider.GetPage(key).DisplayName))));
                // Now that all other specs have been associated, invoke the remove the page visibility configuration from the page.
                synchronizingObject.BeginInvoke(new Action(() =>
                {
                    Trace.WriteLine(string.Format("During reassociation {0} was not found or was not a compatible type for page hiding. Page hiding for this parameter was removed.", _toolParameterName));
                    // The loop relies on RemoveChild removing this node from Parents; otherwise it
                    // would never end.
                    while (Parents.Count > 0)
                    {
                        Parents[0].RemoveChild(this);
                    }
                }), null);
            }
        }

        /// <summary>
        /// This converts the working page visibility maps to adhere to the given descriptor by assigning the closest default values
        /// for all new parameter values and recovering other values from previous maps. Using this method, page visibilities will change according
        /// to how those parameter values would have show up in the new map (cloest default values).
        /// </summary>
        /// <param name="originalMaps">A map to base the working maps on.</param>
        /// <param name="descriptor">The new descriptor that the WorkingPageVisibilityMaps must adhere to.</param>
        private Dictionary<Guid, PageVisibilityMap> ConvertMaps(Dictionary<Guid, PageVisibilityMap> originalMaps, ParameterDescriptor descriptor, IUserMessages specificationChangedReport)
        {
            // Keys are kept, and each map is rebuilt from its old map for the new descriptor. The
            // report may be null, as it is when MakeWorkingMapsCompatible calls this.
            return originalMaps.Select(guidMapEntry => 
                   new KeyValuePair<Guid, PageVisibilityMap>( guidMapEntry.Key, new PageVisibilityMap(descriptor, guidMapEntry.Value, specificationChangedReport, this, guidMapEntry.Key))).ToDictionary(guidMapEntry => guidMapEntry.Key, guidMapEntry => guidMapEntry.Value);
        }

        /// <summary>
        /// Converts only the working maps and leaves the configured mappings untouched. Returns
        /// false and changes nothing when the parameter is neither Boolean nor an enumerated
        /// integer.
        /// </summary>
        public bool MakeWorkingMapsCompatible(ParameterDescriptor parameterDescriptor)
        {
            if (IsParameterCompatible(parameterDescriptor))
            {
                WorkingPageVisibilityMappings = ConvertMaps(PageVisibilityMappings, parameterDescriptor, null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true if the parameter descriptor is an Enumerated Integer or a Boolean
        /// </summary>
        private bool IsParameterCompatible(ParameterDescriptor parameterDescriptor)
        {
            if ((parameterDescriptor.DataTypeDescriptor is BooleanDescriptor || parameterDescriptor.DataTypeDescriptor is EnumeratedIntegerDescriptor) == false)
                return false;
            return true;
        }

        public override void Specify(IGraphRenderer formatter)
        {
 	        formatter.RenderPagesVisibilityConfiguration(_toolParameterName, UpdateContinuously, PageVisibilityMappings, GetPageName);
        }

        /// <summary>
        /// Searches each parent's children for a Page with this Guid. Returns null when no such
        /// page is found.
        /// </summary>
        private LocalizedString GetPageName(Guid guid)
        {
            foreach (var parent in Parents)
            {
                Page page = parent.Children.FirstOrDefault(child => child is Page && ((Page)child).Guid.Equals(guid)) as Page;
                if (page != null)
                    return page.Name;
            }
            return null;
        }
       
    }
}
