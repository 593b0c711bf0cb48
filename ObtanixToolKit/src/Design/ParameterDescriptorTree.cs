/*
 * Builds a folder tree of parameter descriptors from their delimited names, adding leaves in
 * culture-aware string-sort order of their display names. Leaf nodes from the factory are
 * subscribed to selection changes, which update SelectedItem and raise SelectedItemChanged.
 * SetSelectedItem searches the tree depth-first for a leaf that equals the given descriptor. It
 * marks that leaf selected and stores it without raising the event.
 */
namespace Obtanix.ToolKit.Design
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;
   using System.Globalization;
   using System.Linq;
   using Sid = Obtanix.Sid;
   using Obtanix.Sid.Descriptors;
   using Obtanix.ToolKit.Design.ParameterTree;

   public class ParameterDescriptorTree : DelimitedNameTree
   {
      private TreeNode _selectedItem;

      /// <summary>
      /// The default factories create folder nodes for name segments and one leaf factory per
      /// descriptor.
      /// </summary>
      public ParameterDescriptorTree(IEnumerable<Sid.IParameterDescriptor> parameterDescriptors)
         : this(parameterDescriptors, new FolderTreeNodeFactory(), (parameterDescriptor) => new ParameterDescriptorTreeNodeFactory(parameterDescriptor))
      {
      }

      public ParameterDescriptorTree(IEnumerable<Sid.IParameterDescriptor> parameterDescriptors, IParameterTreeNodeFactory folderTreeNodeFactory, Func<Sid.IParameterDescriptor, IParameterTreeNodeFactory> createLeafNodeFactory)
         : base(folderTreeNodeFactory)
      {
         // Sorting uses the display name, but AddNode is given the Name object itself. The
         // ordering only decides the order in which nodes are added.
         var orderedParameterDescriptors = parameterDescriptors.OrderBy(paramDscrptr => paramDscrptr.Name.DisplayName, new StringSortComparer());
         foreach (Sid.IParameterDescriptor parameterDescriptor in orderedParameterDescriptors)
         {
            AddNode(parameterDescriptor.Name, createLeafNodeFactory(parameterDescriptor));
         }
      }

      public event Action SelectedItemChanged;

      public TreeNode SelectedItem
      {
         get { return _selectedItem; }
         private set
         {
            _selectedItem = value;
            if (SelectedItemChanged != null)
            {
               SelectedItemChanged();
            }
         }
      }

      public void SetSelectedItem(ParameterDescriptor parameterDescriptor)
      {
         // Every root is searched even after a match. If several leaves are equal, each is
         // initialized as selected and the last one found is kept.
         foreach (TreeNode treeNode in this)
         {
            ExpandParentNodesAndSelectChild(treeNode, parameterDescriptor);
         }
      }

      private void ExpandParentNodesAndSelectChild(TreeNode treeNode, ParameterDescriptor parameterDescriptor)
      {
         var leafNode = treeNode as ParameterDescriptorTreeNode;
         if (leafNode != null && leafNode.ParameterDescriptor.Equals(parameterDescriptor))
         {
            treeNode.InitializeAsSelected();
            // The field is set directly, bypassing the setter, so SelectedItemChanged is not
            // raised for a programmatic selection.
            _selectedItem = treeNode;
            // A matching leaf's children are not searched.
            return;
         }

         foreach (TreeNode childNode in treeNode.Nodes)
         {
            ExpandParentNodesAndSelectChild(childNode, parameterDescriptor);
         }
      }

      protected override TreeNode BuildLeafNode(IParameterTreeNodeFactory leafTreeNodeFactory, string[] nameElements, TreeNode node, TreeNode parent, ObservableCollection<TreeNode> parentCollection)
      {
         // The base may return null. Only real leaves get the selection handler.
         var leafNode = base.BuildLeafNode(leafTreeNodeFactory, nameElements, node, parent, parentCollection);
         if (leafNode != null)
         {
            leafNode.SelectionChanged += new Action<TreeNode>(SelectedNodeChanged);
         }

         return leafNode;
      }

      /// <summary>
      /// A deselection sets SelectedItem to null and a selection sets it to the node. Both go
      /// through the setter and raise SelectedItemChanged.
      /// </summary>
      private void SelectedNodeChanged(TreeNode node)
      {
         if (node.IsSelected == false)
         {
            SelectedItem = null;
            return;
         }

         SelectedItem = node;
      }

      private class StringSortComparer : IComparer<string>
      {
         public int Compare(string x, string y)
         {
            // StringSort treats hyphens and apostrophes as symbols that sort before letters. For
            // example, "co-op" sorts before "coat", whereas the default word sort ignores the
            // hyphen and puts "coat" first.
            return CultureInfo.CurrentCulture.CompareInfo.Compare(x, y, CompareOptions.StringSort);
         }
      }
   }
}
