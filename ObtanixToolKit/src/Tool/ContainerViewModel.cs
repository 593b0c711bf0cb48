/*
 * Base for view models that mirror the children of a container node as control descriptors.
 * Setting ContainerNode replays removals for the old node's children, raises ContainerNodeChanged,
 * then replays additions for the new node's children and follows that node's ChildAdded and
 * ChildRemoved events. A new ChildAdded subscriber is also handed every existing child when it
 * subscribes.
 */
using System;
using Obtanix.DataAccess;

namespace Obtanix.ToolKit.Tool
{
    using ToolGraph;
    using IControl = Shared.IBasicComponent;

    public abstract class ContainerViewModel: ComponentViewModelBase, IContainerViewModel
    {
        private Node _containerNode;

        public ContainerViewModel(Node containerNode, IServiceProvider serviceProvider)
            : base(containerNode, serviceProvider, false)
        {
            ContainerNode = containerNode;
        }

        public override void Dispose()
        {
            // Unloading first sends ChildRemoved for every current child and detaches from the
            // node before the base class is disposed.
            UnloadContainerNode();
            base.Dispose();
        }

        /// <summary>
        /// This constructor shares an existing registry and polling provider; the other constructor
        /// leaves both of them null.
        /// </summary>
        public ContainerViewModel(Node containerNode, ParameterDocumentUserRegistry registry, ParameterDocumentUserRegistry.PollingGroupProviderDelegate pollingGroupProvider, IServiceProvider serviceProvider)
            : base(containerNode, serviceProvider, false)
        {
            ContainerNode = containerNode;
            ParameterDocumentUserRegistry = registry;
            PollingGroupProvider = pollingGroupProvider;
        }
        public virtual ParameterDocumentUserRegistry ParameterDocumentUserRegistry { get; }
        public virtual ParameterDocumentUserRegistry.PollingGroupProviderDelegate PollingGroupProvider { get; }

        public event Action<IControlDescriptor> ChildAdded
        {
            add
            {
                _childAdded += value;

                // The new subscriber receives each existing child once; this relies on
                // ContainerNode being set.
                foreach (IControlDescriptor childNode in ContainerNode.Children)
                {
                    value(childNode);
                }
            }
            remove
            {
                _childAdded -= value;
            }
        }
        private event Action<IControlDescriptor> _childAdded;

        public event Action<IControlDescriptor> ChildRemoved;
        public event Action<Node> ContainerNodeChanged;

        public Node ContainerNode
        {
            get
            {
                return _containerNode;
            }
            protected set
            {
                // The old node is unloaded before the field changes, so its handlers come off the
                // node they were attached to.
                UnloadContainerNode();

                _containerNode = value;
                ContainerNodeChanged?.Invoke(ContainerNode);

                LoadContainerNode();
            }
        }

        private void LoadContainerNode()
        {
            if (_containerNode == null) return;

            // Existing children are announced before subscribing to the node's events.
            foreach (Node node in _containerNode.Children)
            {
                ContainerNodeChildAdded(node);
            }

            _containerNode.ChildAdded += ContainerNodeChildAdded;
            _containerNode.ChildRemoved += ContainerNodeChildRemoved;
        }

        private void UnloadContainerNode()
        {
            if (_containerNode == null) return;

            // Handlers are removed before the removal replay, so this node sends no further child
            // events.
            _containerNode.ChildAdded -= ContainerNodeChildAdded;
            _containerNode.ChildRemoved -= ContainerNodeChildRemoved;

            foreach (Node node in _containerNode.Children)
            {
                ContainerNodeChildRemoved(node);
            }
        }

        private void ContainerNodeChildAdded(Node node)
        {
            _childAdded?.Invoke((IControlDescriptor)node);
        }

        private void ContainerNodeChildRemoved(Node node)
        {
            ChildRemoved?.Invoke((IControlDescriptor)node);
        }
    }
}
