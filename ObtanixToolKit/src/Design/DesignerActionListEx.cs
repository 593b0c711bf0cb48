/*
 * Base class for component designer action lists. Property metadata is read by reflection from the
 * attributes declared on the component's property, and property values are written through
 * TypeDescriptor. A "Sharing..." item runs ShareControl, which opens a sharing dialog for the Node
 * held in the control's Tag.
 */
namespace Obtanix.ToolKit.Design
{
   using System;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Linq.Expressions;
   using System.Windows.Forms;
   using Obtanix.DataAccess;
   using Obtanix.ToolKit.Tool;
   using Obtanix.ToolKit.Tool.Sharing;
   using Obtanix.ToolKit.ToolGraph;

   public class DesignerActionListEx : DesignerActionList
   {
      public DesignerActionListEx(IComponent component)
         : base(component)
      {
      }

      /// <summary>
      /// The write goes through the PropertyDescriptor rather than reflection so the designer's
      /// change notifications run. An unknown name makes the indexer return null, and SetValue then
      /// throws.
      /// </summary>
      protected void SetProperty(Expression<Func<object>> property, object value)
      {
         string propertyName = BindingHelper.Name(property);
         PropertyDescriptor descriptor = TypeDescriptor.GetProperties(Component)[propertyName];
         descriptor.SetValue(Component, value);
      }

      protected string GetDisplayText(string propertyName)
      {
         // Only attributes declared directly on the property are read, because inherit is false. A
         // property name that does not exist gives null from GetProperty, and this line throws.
         var attribute =
             Component.GetType().GetProperty(propertyName).GetCustomAttributes(typeof (DisplayNameAttribute), false);
         // With no DisplayName attribute, the raw property name is the display text, so a caller
         // always gets a string.
         if (attribute.Length == 0) return propertyName;

         var firstAttribute = attribute[0];
         if (firstAttribute == null) return propertyName;

         return ((DisplayNameAttribute) firstAttribute).DisplayName;
      }

      protected string GetCategory(string propertyName)
      {
         var attribute =
            Component.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(CategoryAttribute), false);
         // Unlike GetDisplayText, a missing attribute gives null, so callers must accept that no
         // category is set.
         if (attribute.Length == 0) return null;

         var firstAttribute = attribute[0];
         if (firstAttribute == null) return null;

         return ((CategoryAttribute)firstAttribute).Category;
      }

      protected string GetDescription(string propertyName)
      {
         var attribute = Component.GetType().GetProperty(propertyName).GetCustomAttributes(typeof(DescriptionAttribute), false);
         // A missing attribute gives null, the same as in GetCategory.
         if (attribute.Length == 0) return null;

         var firstAttribute = attribute[0];
         if (firstAttribute == null) return null;

         return ((DescriptionAttribute)firstAttribute).Description;
      }

      protected void AddSharingItem(DesignerActionItemCollection items)
      {
         // The designer calls the method by its name string, so renaming ShareControl without
         // changing this string breaks the item.
         items.Add(new DesignerActionMethodItem(this, "ShareControl", "Sharing..."));
      }

      public void ShareControl()
      {
         // Both services must be available from the designer, or the calls below throw on null.
         var toolDocumentProvider = ((IToolDocumentProvider)GetService(typeof(IToolDocumentProvider)));
         var userInterface = (UIService)GetService(typeof(UIService));
         var sharingView = new SharingSelectionView();
         // The component must be a Control. A Tag that is not a Node is passed as null.
         var viewModel = new SharingSelectionViewModel(sharingView, toolDocumentProvider.ToolDocument, ((Control)Component).Tag as Node, userInterface.UserInteraction);
         viewModel.ShowDialog();
      }
   }
}
