using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace Obtanix.ToolKit
{
    /// <summary>
    /// Extender provider service to work around colors not extending when passing back called property. See:
    /// http://www.codeproject.com/Articles/2881/Use-IExtenderProvider-to-Provide-Property-to-Othe#XSLTblock_ArticleContent_SectionsRegion_0_CodeRegion_4_      
    /// </summary>
    public class ExtenderProviderService : IExtenderListService, IExtenderProviderService
    {
        /// <summary>
        /// Created on first read of Singleton and then reused for every later caller.
        /// </summary>
        private static ExtenderProviderService _singleton;
        private List<IExtenderProvider> _extenderProviders = new List<IExtenderProvider>();

        /// <summary>
        /// Static singleton method for the extender provider service.
        /// </summary>
        public static ExtenderProviderService Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new ExtenderProviderService();
                }
                return _singleton;
            }
        }

        /// <summary>
        /// Get an array of the current providers.
        /// </summary>
        public IExtenderProvider[] GetExtenderProviders()
        {
            // Returns a copy, so providers can be added or removed while a caller walks the
            // result.
            return _extenderProviders.ToArray();
        }

        /// <summary>
        /// Remove an extender provider.
        /// </summary>
        public void RemoveExtenderProvider(IExtenderProvider provider)
        {
            // Removing a provider that was never added leaves the list unchanged.
            _extenderProviders.Remove(provider);
        }

        /// <summary>
        /// Add an extendor provider.
        /// </summary>
        public void AddExtenderProvider(IExtenderProvider provider)
        {
            // A provider already present is skipped, so it is listed once and a single Remove
            // takes it out.
            if (_extenderProviders.Contains(provider)) return;
            _extenderProviders.Add(provider);
        }

        
    }
}
