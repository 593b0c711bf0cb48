/*
 * Models one named panel as a node in the tool graph whose children are control descriptors, and
 * lets a view add, remove and build WinForms controls for them. A control is tied to its node
 * through Control.Tag: AddControl and RemoveControl look that tag up among Children, change the
 * graph, then raise ControlAdded or ControlRemoved so a listening view can react. GetContents
 * turns each child descriptor into a control through a PresentationFactory, in child order.
 * Serialization stores the name on top of the base node data; older streams also carry a control
 * list that is held until OnDeserialization appends it as children.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Runtime.Serialization;
using System.ComponentModel;
using Obtanix.DataAccess.Serialization;
using Obtanix.ToolKit;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.ToolKit.Search;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.Utility;

namespace Obtanix.ToolKit.Tool.SwitchablePanel
{
    [Serializable]
    public class SwitchablePanel : Node, ISerializable, IDeserializationCallback, ISearchable, IContainerControlDescriptor
    {
        private string _name;

        /// <summary>
        /// Holds controls read from older streams until OnDeserialization re-adds them, and is set
        /// to null once consumed. Field initializers run in the deserialization constructor too, so
        /// for newer streams and for new panels this stays an empty list and OnDeserialization adds
        /// nothing.
        /// </summary>
        private List<object> _deserializedControls = new List<object>();
       
        public SwitchablePanel(String name)
        {
            _name = name;
        }

        /// <summary>
        /// Shared by DeepCopy and ShallowCopy. A deep copy adds a DeepCopy of each child
        /// descriptor, while a shallow copy adds the same child node objects to the new panel.
        /// </summary>
        private SwitchablePanel(SwitchablePanel panel, bool isDeepCopy)
        {
           _name = panel._name;

            foreach (IControlDescriptor childDescriptor in panel.Children)
            {
                AddChild(isDeepCopy ? (childDescriptor.DeepCopy() as Node) : (childDescriptor as Node));
            }
        }

        public SwitchablePanel DeepCopy()
        {
            return new SwitchablePanel(this, true);
        }

        public Node ShallowCopy()
        {
            return new SwitchablePanel(this, false);
        }


        #region ISerializable Members

        /// <summary>
        /// Writes the base node data first, then the name under the key "_name", which the
        /// deserialization constructor reads back.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            info.AddValue("_name", _name);
        }

        protected SwitchablePanel(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DocumentSerializationContext docContext = context.Context as DocumentSerializationContext;

            _name = info.GetString("_name");

            // The old "_controls" list is read only when the stream comes with a
            // DocumentSerializationContext whose Version is below 29. Any other context leaves the
            // field as its empty initial list.
            if (docContext != null && docContext.Version < 29)
            {
                _deserializedControls = info.Get<List<object>>("_controls");
            }
        }
        #endregion


        #region IDeserializationCallback Members

        /// <summary>
        /// Runs after the whole object graph is deserialized, so the held controls are complete
        /// before they are added as children. Nulling the list afterwards makes a second call do
        /// nothing.
        /// </summary>
        public void OnDeserialization(Object sender)
        {
            if (_deserializedControls != null)
            {
                foreach (Node control in _deserializedControls)
                {
                    AddChild(control);
                }
                _deserializedControls = null;
            }
        }

        #endregion

        #region Public Events

        public event Action<Control> ControlAdded;

        public event Action<Control> ControlRemoved;

        #endregion Public Events

        #region Public Properties

        /// <summary>
        /// The setter ignores null or empty names. The EditOperation must be built before the
        /// assignment, because it captures the old _name alongside the new value before the change
        /// is signalled.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                if (!String.IsNullOrEmpty(value))
                {
                    var editOp = new EditOperation<string>(this, "Name", _name, value);
                    _name = value;
                    SignalPropertyChanged(editOp);
                }
            }
        }

        public SwitchablePanel Panel { get { return this; } }

        #endregion

        #region Public Function

        /// <summary>
        /// Builds one view per child descriptor through the factory, in Children order. The array
        /// length equals Children.Count, so an empty panel yields an empty array.
        /// </summary>
        public Control[] GetContents(bool isInDesignMode, IServiceProvider serviceProvider, PresentationFactory presentationFactory)
        {
            Control[] contents = new Control[Children.Count];

            int childCount = 0;
            foreach (IControlDescriptor childDescriptor in Children)
            {
                    var child = presentationFactory.BuildView(childDescriptor, serviceProvider, isInDesignMode);
                    contents[childCount] = child;
                    childCount++;
            }

            return contents;
        }

        /// <summary>
        /// The control's Tag must hold its graph node. A control whose node is already a child is
        /// ignored and raises no event, so repeated adds do not duplicate children.
        /// </summary>
        public void AddControl(Control control)
        {
           
            if (Children.Contains(control.Tag as Node))
            {
                return;
            }

            AddChild(control.Tag as Node);
            if (ControlAdded!=null)
            {
                ControlAdded(control);
            }   
        }

        /// <summary>
        /// Mirror of AddControl: a control whose Tag node is not a child is ignored. Otherwise the
        /// node is removed before ControlRemoved fires.
        /// </summary>
        public void RemoveControl(Control control)
        {
            if (!Children.Contains(control.Tag as Node))
            {
                return;
            }

            RemoveChild(control.Tag as Node);

            if (ControlRemoved != null)
            {
                ControlRemoved(control);
            }
        }
               
        /// <summary>
        /// Walks up Parent links recursively and returns the nearest ancestor that is a PageView,
        /// or null when the top of the chain is reached without one.
        /// </summary>
        private Obtanix.ToolKit.PageView GetPageView(Control control)
        {
            if (control.Parent == null)
            {
                return null;
            }
            else if (control.Parent is Obtanix.ToolKit.PageView)
            {
                return control.Parent as Obtanix.ToolKit.PageView;
            }
            else
            {
                return GetPageView(control.Parent);
            }

        }

        #endregion Public Function

        #region IGraphNodeRestrictions implementation

        /// <summary>
        /// Rejects nodes parented by a ParameterGroupDescriptor, nested switchable panels and
        /// pages; any other node may become a child.
        /// </summary>
        public bool CanParent(Node node)
        {
            return !node.IsParentedBy(typeof(ParameterGroupDescriptor)) && !(node is SwitchablePanel) && !(node is Page);
        }

        #endregion

        public string DisplayName { get { return _name; } }

        public override string ToString()
        {
            return _name;
        }

        /// <summary>
        /// Two panels are equal when their names match and ChildrenEqual holds for their children.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as SwitchablePanel;
            if (other == null)
            {
                return false;
            }

            return Name.Equals(other.Name) && ControlsEquals(other);
        }

        private bool ControlsEquals(SwitchablePanel other)
        {
            return ChildrenEqual(other);
        }


        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool ChildrenCanBeMoved
        {
            get { return true; }
        }

        /// <summary>
        /// Gathers matches only from children that implement ISearchable, concatenated in child
        /// order; the panel's own name is not searched.
        /// </summary>
        public List<SearchResultItem> SearchText(string searchExpression, System.Text.RegularExpressions.RegexOptions options, Obtanix.DataAccess.ISearchableParameterDocument parameterDocument)
        {
            List<SearchResultItem> result = new List<SearchResultItem>();
      
            foreach (Node child in Children)
            {
                if (child is ISearchable)
                {
                    result.AddRange((child as ISearchable).SearchText(searchExpression, options, parameterDocument));
                }   
            }
            return result;
        }

        /// <summary>
        /// Only the panel name is handed to the renderer.
        /// </summary>
        public override void Specify(IGraphRenderer formatter)
        {
            formatter.RenderSwitchablePanel(Name);
        }
    }
}
