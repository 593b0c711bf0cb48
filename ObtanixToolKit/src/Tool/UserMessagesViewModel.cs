/*
 * Dialog view model that collects text messages for display and passes service requests on to the
 * provider given at construction. DisplayMessages becomes true once the first message is added.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool
{
    public class UserMessagesViewModel : DialogViewModel, IUserMessages, IServiceProvider
    {
        private readonly IServiceProvider _serviceProvider;

        public UserMessagesViewModel(Window view, Window owner, IServiceProvider serviceProvider)
            : base(view, owner)
        {
            Messages = new List<string>();
            _serviceProvider = serviceProvider;
        }

        public object GetService(Type serviceType)
        {
            // Forwards every request to the constructor's provider.
            return _serviceProvider.GetService(serviceType);
        }

        /// <summary>
        /// Messages keep the order in which they were added, and duplicates are kept.
        /// </summary>
        public IList<string> Messages { get; private set; }

        public bool DisplayMessages
        {
            get { return Messages.Count > 0; }
        }

        public void AddMessage(string message)
        {
            Messages.Add(message);
        }
    }
}
