using System;
using System.Collections.Generic;
using System.Linq;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    /// <summary>
    /// This class provides a generator for PageVisibilityControllers out of all the PagesVisibilityConfigurations in a given tool document. This adds itself as
    /// the listener for changes in visibility made by a PageVisibilityController. Whenever all PageVisibilityControllers want the page to be visible, that
    /// page is sent a signal to be visible.
    /// </summary>
    internal class PagesVisibilityControllerFactory
    {
        /// <summary>
        /// Returns one controller per configuration, plus a home page controller when the home page
        /// Guid is among the guids. A null toolDocument gives no home page controller.
        /// </summary>
        public static IEnumerable<IPageVisibilityController> Build(IEnumerable<PagesVisibilityConfiguration> pagesVisibilityConfigurations, IEnumerable<Guid> guids, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, ToolDocument toolDocument)
        {
 	        List<IPageVisibilityController> pageVisibilityControllers = new List<IPageVisibilityController>();

            if(toolDocument != null && guids.Any(guid => guid == toolDocument.ToolHomePage.Guid))
            {
                pageVisibilityControllers.Add(new ToolHomePageVisibilityController(toolDocument));
            }

            // Configurations are not filtered by guids. Each one gets a controller, which is
            // registered right away so it receives parameter notifications.
            foreach(PagesVisibilityConfiguration pagesVisibilityConfiguration in pagesVisibilityConfigurations)
            {
                PageVisibilityController pageVisController = new PageVisibilityController(pagesVisibilityConfiguration);
                pageVisibilityControllers.Add(pageVisController);

                //Register the controller to get parameter notifications from the Physical unit
                pageVisController.Register(registry, pollingGroupProvider);
            }
            return pageVisibilityControllers;
        }
    }
}
