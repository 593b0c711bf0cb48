namespace Obtanix.ToolKit.Design
{
   using System;
   using System.Collections.Generic;
   using System.ComponentModel;
   using System.ComponentModel.Design;
   using System.Linq;
   using System.Windows.Forms;
   using Obtanix.ToolKit.Design.ToolTree;
   using Obtanix.ToolKit.Tool;
   using Obtanix.ToolKit.ToolGraph;

   /// <summary>
   /// The ToolKit's tool explorer: reports each designer's selection to the tool tree as paths of graph nodes
   /// and shows the tool-wide selection in the properties.
   /// </summary>
   public class ToolKitToolExplorerPanelViewModel : ToolExplorerPanelViewModel
   {
      private readonly ToolDocument _toolDocument;
      private readonly ToolKitSelectionService _selectionService;
      private readonly List<ISelectionService> _designerSelectionServices = new List<ISelectionService>();
      private ISelectionService _currentSelectionService;

      public ToolKitToolExplorerPanelViewModel(ToolTreeFactory toolTreeFactory, ToolDocument toolDocument, ToolKitSelectionService selectionService, IUserInteraction userInteraction)
         : base(toolTreeFactory, selectionService, userInteraction)
      {
         _toolDocument = toolDocument;
         _selectionService = selectionService;
         _selectionService.SelectionChanged += SelectionChanged;
      }

      public override void AddSelectionService(IServiceProvider serviceProvider)
      {
         var designerSelectionService = (ISelectionService)serviceProvider.GetService(typeof(ISelectionService));
         if (designerSelectionService == null || _designerSelectionServices.Contains(designerSelectionService))
            return;

         _designerSelectionServices.Add(designerSelectionService);
         designerSelectionService.SelectionChanged += DesignerSelectionChanged;
         UpdateCurrentSelectionService(designerSelectionService);
      }

      public override void UpdateCurrentSelectionService(ISelectionService selectionService)
      {
         _currentSelectionService = selectionService;
      }

      public override void Dispose()
      {
         _selectionService.SelectionChanged -= SelectionChanged;
         foreach (var designerSelectionService in _designerSelectionServices)
            designerSelectionService.SelectionChanged -= DesignerSelectionChanged;
         _designerSelectionServices.Clear();
         base.Dispose();
      }

      /// <summary>
      /// The path of a designed control: its view on top, then its page, then the descriptors of the
      /// controls around it, the control's own descriptor last. Null for a control that shows no graph node.
      /// </summary>
      public static Stack<Node> SelectionPath(Control control, IEnumerable<BaseView> views)
      {
         var path = new Stack<Node>();
         for (var current = control; current != null; current = current.Parent)
         {
            var node = current.Tag as Node;
            if (node != null && (path.Count == 0 || path.Peek() != node))
               path.Push(node);
            if (current is PageView)
               break;
         }

         if (path.Count == 0)
            return null;

         var view = views.FirstOrDefault(baseView => baseView.Children.Contains(path.Peek()));
         if (view == null)
            return null;

         path.Push(view);
         return path;
      }

      private void DesignerSelectionChanged(object sender, EventArgs e)
      {
         var designerSelectionService = (ISelectionService)sender;
         UpdateCurrentSelectionService(designerSelectionService);

         var selections = new List<Stack<Node>>();
         foreach (var component in designerSelectionService.GetSelectedComponents().OfType<Control>())
         {
            var path = SelectionPath(component, _toolDocument.AllViews);
            if (path != null)
               selections.Add(path);
         }

         var primary = designerSelectionService.PrimarySelection as IComponent;
         PropertiesSite = primary != null ? primary.Site : null;
         _selectionService.SignalUserSelectionInDesignerChanged(selections);
      }

      private void SelectionChanged()
      {
         var selections = _selectionService.CurrentSelections;
         SelectedObjects = selections;
         SelectedObject = selections != null && selections.Length == 1 ? selections[0] : null;
      }
   }
}
