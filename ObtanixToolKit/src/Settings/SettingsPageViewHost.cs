using System;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows;
using System.Windows.Forms.Design;
using Obtanix.ToolKit.Design;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Settings
{
	/// <summary>
	/// A settings editor's page view: a plain page view in run mode; in design mode the root of a designer
	/// surface, whose selection the design tools follow.
	/// </summary>
	internal sealed class SettingsPageViewHost : IDisposable
	{
		private readonly DesignSurface _designSurface;

		public SettingsPageViewHost(PagesViewModel pagesViewModel, IServiceProvider serviceProvider, PresentationFactory presentationFactory,
			Window owner, IUserInteraction userInteraction, bool designing)
		{
			if (!designing)
			{
				PageView = new SettingsPageView(pagesViewModel, serviceProvider, presentationFactory);
				Content = new FixedWindowsFormsHost { Child = PageView };
				return;
			}

			_designSurface = new HostSurfaceManager().CreateDesignSurface(serviceProvider);
			var host = (IDesignerHost)_designSurface.GetService(typeof(IDesignerHost));
			host.AddService(typeof(DragDropComponentsService), new DragDropComponentsService());
			host.AddService(typeof(System.Drawing.Design.IToolboxService), new ToolKitToolboxService());
			host.AddService(typeof(INameCreationService), new NameCreationService());
			host.AddService(typeof(IUIService), new UIService(new WindowWrapper(owner), userInteraction));
			_designSurface.BeginLoad(typeof(SettingsPageView));
			PageView = (SettingsPageView)host.RootComponent;
			PageView.Initialize(pagesViewModel, serviceProvider, presentationFactory);
			Content = new FixedWindowsFormsHost { Child = (System.Windows.Forms.Control)_designSurface.View };

			var designTools = DesignTools(serviceProvider);
			if (designTools != null)
				designTools.AddSelectionService(_designSurface);
		}

		public SettingsPageView PageView { get; private set; }

		public FrameworkElement Content { get; private set; }

		/// <summary>
		/// The design tools of the main window, while they are open.
		/// </summary>
		public static DesignToolsViewModel DesignTools(IServiceProvider serviceProvider)
		{
			var view = serviceProvider.GetService(typeof(DesignToolsView)) as Window;
			return view == null ? null : view.DataContext as DesignToolsViewModel;
		}

		public void Dispose()
		{
			if (_designSurface != null)
				_designSurface.Dispose();
			else
				PageView.Dispose();
		}
	}
}
