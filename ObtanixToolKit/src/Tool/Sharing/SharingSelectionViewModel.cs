/*
 * Drives the sharing selection dialog. Each constructor builds a SharingTree from all of the
 * document's views around a shared node or page, then raises a change notice so the already-bound
 * view picks up the tree. Applying the selection walks the tree, lets each node update the graph,
 * and signals the document once at the end.
 */
using System.ComponentModel;
using System.Windows;
using Obtanix.ToolKit.Design.ParameterTree;
using Obtanix.ToolKit.Tool;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.WpfUtility;

namespace Obtanix.ToolKit.Tool.Sharing
{
    public class SharingSelectionViewModel : DialogViewModel, INotifyPropertyChanged
    {
        private readonly ToolDocument _toolDocument;
        private readonly IUserInteraction _userInteraction;
        /// <summary>
        /// This is set only by the constructor that takes a page. It stays null otherwise, so the
        /// aggregation calls during apply are skipped.
        /// </summary>
        private readonly Page _pageSharingFrom;

        public SharingSelectionViewModel(Window view, ToolDocument toolDocument,
            Node sharedNode, IUserInteraction userInteraction) : base(view, userInteraction, true)
        {
            _userInteraction = userInteraction;
            // The wait indication covers tree building here, and StopWaiting closes it once the
            // fields are set.
            _userInteraction.Wait();
            SharingTree = new SharingTree(toolDocument.AllViews, sharedNode);
            // The view got its data context in the base constructor, before the tree was built.
            PropertyChanged.Notify(() => SharingTree);
            _toolDocument = toolDocument;
            _userInteraction.StopWaiting();
        }

        public SharingSelectionViewModel(Window view, ToolDocument toolDocument,
            Node sharedNode, IUserInteraction userInteraction, Page pageSharingFrom) : this(view, toolDocument, sharedNode, userInteraction)
        {
            _pageSharingFrom = pageSharingFrom;
        }

        public SharingSelectionViewModel(Window view, ToolDocument toolDocument,
            Page sharedPage, IUserInteraction userInteraction) : base(view, userInteraction, true)
        {
            SharingTree = new SharingTree(toolDocument.AllViews, sharedPage);
            PropertyChanged.Notify(() => SharingTree);
            _userInteraction = userInteraction;
            _toolDocument = toolDocument;
        }

        public SharingTree SharingTree { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool AllowUpdateSharingSelection()
        {
            _userInteraction.Wait();
            // With a source page, all node updates and the document signal are grouped into one
            // aggregated change operation named "Sharing", opened before the loop and closed after
            // the signal.
            _pageSharingFrom?.BeginAggregatingChangeOperations("Sharing");
            foreach (SharingTreeNode node in SharingTree)
            {
                node.UpdateGraph(_pageSharingFrom);
            }
            _toolDocument.SignalSharingUpdated();
            _pageSharingFrom?.EndAggregatingChangeOperations();
            _userInteraction.StopWaiting();

            // No failure path exists, so every call returns true.
            return true;
        }


    }
}
