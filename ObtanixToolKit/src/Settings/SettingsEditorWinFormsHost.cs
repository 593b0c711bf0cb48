/*
 * SettingsEditorWinFormsHost is a WPF element that hosts a SettingsEditorPanel and forwards four
 * dependency properties to it: descriptors, settings file, number precision and full-name display.
 * Rows are rebuilt with Clear followed by AddRows when descriptors change after a settings file is
 * set, or when a settings file arrives after descriptors. The host is also the panel's service
 * provider and passes each request on to its DataContext.
 */
namespace Obtanix.ToolKit.Settings
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Forms.Integration;
    using DataAccess;
    using Sid;
    using Tool;

    public class SettingsEditorWinFormsHost : WindowsFormsHost, IServiceProvider
    {
        /// <summary>
        /// Holds the latest descriptor list so that a later settings file can rebuild the rows from
        /// it.
        /// </summary>
        private IList<IParameterDescriptor> _descriptors;

        public SettingsEditorWinFormsHost()
        {
            // Passing the host as service provider means services are looked up through its
            // DataContext each time they are requested.
            Child = new SettingsEditorPanel(this);
        }

        public IList<IParameterDescriptor> ParameterDescriptors
        {
            get
            {
                return (IList<IParameterDescriptor>)GetValue(ParameterDescriptorsProperty);
            }

            set
            {
                SetValue(ParameterDescriptorsProperty, value);
            }
        }

        /// <summary>
        /// The registered type is IList&lt;IParameterDescriptor&gt;, so WPF accepts any IList type
        /// that the property is declared to take.
        /// </summary>
        public static readonly DependencyProperty ParameterDescriptorsProperty =
            DependencyProperty.Register(
                "ParameterDescriptors",
                typeof(IList<IParameterDescriptor>),
                typeof(SettingsEditorWinFormsHost),
                new PropertyMetadata(ParameterDescriptorsPropertyChanged));

        /// <summary>
        /// Descriptors and settings file can arrive in either order. Descriptors that arrive first
        /// are held until SettingsFile is set. After that, each new list goes straight to the panel
        /// and is also held for the next settings file.
        /// </summary>
        private static void ParameterDescriptorsPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SettingsEditorWinFormsHost host = sender as SettingsEditorWinFormsHost;
            if (host == null)
            {
                return;
            }

            if (host.SettingsEditorPanel.Settings == null)
            {
                // Save this until the settings file property is set.
                host._descriptors = (IList<IParameterDescriptor>)e.NewValue;
            }
            else
            {
                host._descriptors = (IList<IParameterDescriptor>)e.NewValue;
                // Clearing first disposes the old rows and empties the registry, so only rows for
                // the new list are listening.
                host.SettingsEditorPanel.Clear();
                host.SettingsEditorPanel.AddRows((IList<IParameterDescriptor>)e.NewValue);
            }
        }

        public ISettingsFile SettingsFile
        {
            get
            {
                return (ISettingsFile)GetValue(SettingsFileProperty);
            }

            set
            {
                SetValue(SettingsFileProperty, value);
            }
        }

        public static readonly DependencyProperty SettingsFileProperty =
            DependencyProperty.Register(
                "SettingsFile",
                typeof(ISettingsFile),
                typeof(SettingsEditorWinFormsHost),
                new PropertyMetadata(SettingsFilePropertyChanged));

        private static void SettingsFilePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SettingsEditorWinFormsHost host = sender as SettingsEditorWinFormsHost;
            if (host == null)
            {
                return;
            }

            // The panel gets the new file before rebuilding, so the ParametersAvailable call in
            // AddRows announces this file.
            host.SettingsEditorPanel.Settings = (ISettingsFile)e.NewValue;
            if (host._descriptors != null)
            {
                host.SettingsEditorPanel.Clear();
                host.SettingsEditorPanel.AddRows(host._descriptors);
            }
        }

        //Used for the format of numbers in TextRow
        public NumberFormat Precision
        {
            get
            {
                return (NumberFormat)GetValue(PrecisionProperty);
            }

            set
            {
                SetValue(PrecisionProperty, value);
            }
        }

        public static readonly DependencyProperty PrecisionProperty =
            DependencyProperty.Register(
                "Precision",
                typeof(NumberFormat),
                typeof(SettingsEditorWinFormsHost),
                new PropertyMetadata(PrecisionPropertyChanged));

        private static void PrecisionPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SettingsEditorWinFormsHost host = sender as SettingsEditorWinFormsHost;
            if (host == null)
            {
                return;
            }

            // Setup the number formatter for the editor panel.
            host.SettingsEditorPanel.SetNumberFormat(host.Precision);
        }

        public bool DisplayFullParameterName
        {
            get
            {
                return (bool)GetValue(DisplayFullParameterNameProperty);
            }

            set
            {
                SetValue(DisplayFullParameterNameProperty, value);
            }
        }

        public static readonly DependencyProperty DisplayFullParameterNameProperty =
            DependencyProperty.Register(
            "DisplayFullParameterName",
            typeof(bool),
            typeof(SettingsEditorWinFormsHost),
            new PropertyMetadata(DisplayFullParameterNamePropertyChanged));

        private static void DisplayFullParameterNamePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SettingsEditorWinFormsHost host = sender as SettingsEditorWinFormsHost;
            if (host == null)
            {
                return;
            }

            // The panel is not rebuilt here, so the setting shows only on rows created by the next
            // rebuild. The property defaults to false, which means short names.
            host.SettingsEditorPanel.DisplayFullParameterName = host.DisplayFullParameterName;
        }

        /// <summary>
        /// Returns null if Child has been replaced by something other than a SettingsEditorPanel.
        /// </summary>
        private SettingsEditorPanel SettingsEditorPanel
        {
            get
            {
                return Child as SettingsEditorPanel;
            }
        }

        /// <summary>
        /// Returns null when DataContext does not implement IServiceProvider. Because DataContext
        /// is read on each call, a change to it takes effect for later requests.
        /// </summary>
        public object GetService(Type serviceType)
        {
            IServiceProvider provider = DataContext as IServiceProvider;
            if (provider == null)
            {
                return null;
            }

            return provider.GetService(serviceType);
        }
    }
}
