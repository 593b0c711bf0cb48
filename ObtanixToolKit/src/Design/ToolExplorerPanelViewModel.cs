/*
 * Abstract base for the tool explorer panel. It creates and owns a ToolTreeViewModel built from
 * the given factory, selection service and user interaction, and disposes it. It holds the
 * selected object, the selected objects and the properties site, and each setter raises
 * PropertyChanged. Subclasses must implement AddSelectionService and may override
 * UpdateCurrentSelectionService, which does nothing by default.
 */
namespace Obtanix.ToolKit.Design
{
   using System;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Linq.Expressions;
   using Obtanix.ToolKit.Design.ToolTree;
   using Obtanix.ToolKit.Tool;

   public abstract class ToolExplorerPanelViewModel : INotifyPropertyChanged, IDisposable
   {
      private object _selectedObject;
      private object[] _selectedObjects;
      private ISite _propertiesSite;

      private readonly ToolTreeViewModel _toolTreeViewModel;


      public abstract void AddSelectionService(IServiceProvider serviceProvider);


      public event PropertyChangedEventHandler PropertyChanged;


      public ToolExplorerPanelViewModel(ToolTreeFactory toolTreeFactory, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
      {
         _toolTreeViewModel = new ToolTreeViewModel(toolTreeFactory, selectionService, userInteraction);
      }

      /// <summary>
      /// Overrides must call base.Dispose, or the tool tree view model is never disposed.
      /// </summary>
      public virtual void Dispose()
      {
         _toolTreeViewModel.Dispose();
      }

      public virtual void UpdateCurrentSelectionService(ISelectionService selectionService)
      {
      }

      public ToolTreeViewModel ToolTreeViewModel
      {
         get { return _toolTreeViewModel; }
      }

      public object SelectedObject
      {
         get { return _selectedObject; }
         set
         {
            // The notification is raised even when the new value equals the old one.
            _selectedObject = value;
            SignalPropertyChanged(() => SelectedObject);
         }
      }

      public object[] SelectedObjects
      {
         get { return _selectedObjects; }
         set
         {
            _selectedObjects = value;
            SignalPropertyChanged(() => SelectedObjects);
         }
      }

      public ISite PropertiesSite
      {
         get { return _propertiesSite; }
         set
         {
            _propertiesSite = value;
            SignalPropertyChanged(() => PropertiesSite);
         }
      }

      protected void SignalPropertyChanged(Expression<Func<object>> property)
      {
         // The handler list is copied to a local, so a handler removed after the check cannot
         // cause a null dereference. The method is protected so subclasses can raise notifications
         // for their own properties.
         var propertyChanged = PropertyChanged;
         if (propertyChanged == null)
         {
            return;
         }

         propertyChanged.Notify(property);
      }
   }
}
