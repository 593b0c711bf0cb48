/*
 * Keeps a design dialog's components panel showing the tool document's current online view, and
 * raises View change notifications so bindings read it again. The constructor subscribes to the
 * document's CurrentOnlineViewChanged and to the culture and localization add-in events of
 * LocalizationProvider. Dispose removes those handlers, disposes both panel view models, clears
 * IsInDesignMode and closes the window. The explorer panel receives the selection-service calls,
 * and the components panel stores the view.
 */
using Obtanix.ToolKit.ToolGraph;
namespace Obtanix.ToolKit.Design
{
   using System;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Globalization;
   using System.Linq.Expressions;
   using System.Windows;
   using Obtanix.Localize;
   using Obtanix.ToolKit.Tool;
   using Obtanix.ToolKit.WpfUtility;

   public class DesignToolsViewModel : DialogViewModel, INotifyPropertyChanged, IDisposable
   {
      private readonly IServiceProvider _serviceProvider;
      private readonly ISynchronizeInvoke _synchronizingObject;
      private ToolExplorerPanelViewModel _toolExplorerPanelViewModel;
      private ComponentsPanelViewModel _componentsPanelViewModel;
      private ToolDocument _toolDocument;

      public event PropertyChangedEventHandler PropertyChanged;

      public DesignToolsViewModel(Window view, ToolDocument toolDocument, IServiceProvider serviceProvider, ISynchronizeInvoke synchronizingObject, ComponentsPanelViewModel componentsPanelViewModel, ToolExplorerPanelViewModel toolExplorerPanelViewModel, WpfUserInteraction userInteraction, ToolKitSelectionService selectionService)
         : base(view)
      {
         IsInDesignMode = true;
         _toolDocument = toolDocument;
         _synchronizingObject = synchronizingObject;
         _serviceProvider = serviceProvider;
         _toolExplorerPanelViewModel = toolExplorerPanelViewModel;
         _componentsPanelViewModel = componentsPanelViewModel;

         // This must come after _componentsPanelViewModel is assigned, because the View setter
         // writes into that panel.
         View = _toolDocument.CurrentOnlineView;

         // These are static events, so they keep this instance reachable until Dispose removes the
         // handlers.
         LocalizationProvider.CurrentCultureChanged += new Action<CultureInfo>(CurrentCultureChanged);
         LocalizationProvider.LocalizationAddInChanged += new Action<bool>(LocalizationAddInChanged);
         _toolDocument.CurrentOnlineViewChanged += new Action<BaseView>(CurrentOnlineViewChanged);
      }

      public void Dispose()
      {
         // Removing a newly created delegate works because delegates with the same target and
         // method compare equal.
         LocalizationProvider.CurrentCultureChanged -= new Action<CultureInfo>(CurrentCultureChanged);
         LocalizationProvider.LocalizationAddInChanged -= new Action<bool>(LocalizationAddInChanged);

         if (_toolExplorerPanelViewModel != null)
         {
            _toolExplorerPanelViewModel.Dispose();
            _toolExplorerPanelViewModel = null;
         }

         if (_componentsPanelViewModel != null)
         {
            _componentsPanelViewModel.Dispose();
            _componentsPanelViewModel = null;
         }

         if (_toolDocument != null)
         {
            // The handler is removed before the reference is cleared, since the document outlives
            // this dialog and would otherwise keep calling it.
            _toolDocument.CurrentOnlineViewChanged -= new Action<BaseView>(CurrentOnlineViewChanged);
            _toolDocument = null;
         }

         IsInDesignMode = false;
         CloseWindow();
      }

      public bool IsInDesignMode
      {
         get;
         private set;
      }

      public BaseView View
      {
         get { return _componentsPanelViewModel.View; }
         set
         {
            // A disposed view is stored as null, the same as a missing one, so the panel never
            // holds a view whose IsDisposed is true.
            _componentsPanelViewModel.View = value == null || value.IsDisposed ? null : value;
            SignalPropertyChanged(() => View);
         }
      }

      public ToolExplorerPanelViewModel ToolExplorerPanelViewModel
      {
         get { return _toolExplorerPanelViewModel; }
      }

      public ComponentsPanelViewModel ComponentsPanelViewModel
      {
         get { return _componentsPanelViewModel; }
      }

      public ISynchronizeInvoke SynchronizingObject
      {
         get { return _synchronizingObject; }
      }

      public void AddSelectionService(IServiceProvider serviceProvider)
      {
         _toolExplorerPanelViewModel.AddSelectionService(serviceProvider);
      }

      public void UpdateCurrentSelectionService(ISelectionService selectionService)
      {
         _toolExplorerPanelViewModel.UpdateCurrentSelectionService(selectionService);
      }

      private void CurrentOnlineViewChanged(BaseView view)
      {
         View = view;
      }

      private void SignalPropertyChanged(Expression<Func<object>> property)
      {
         // The handler list is copied to a local, so a handler removed between the null check and
         // the call cannot cause a null dereference.
         var propertyChanged = PropertyChanged;
         if (propertyChanged == null)
         {
            return;
         }

         propertyChanged.Notify(property);
      }

      /// <summary>
      /// The view itself does not change here. The notification only makes bindings read View again
      /// after the culture changes.
      /// </summary>
      private void CurrentCultureChanged(CultureInfo obj)
      {
         SignalPropertyChanged(() => View);
      }

      /// <summary>
      /// The add-in flag is ignored, and a View notification is raised on every change.
      /// </summary>
      private void LocalizationAddInChanged(bool changed)
      {
         SignalPropertyChanged(() => View);
      }
   }
}
