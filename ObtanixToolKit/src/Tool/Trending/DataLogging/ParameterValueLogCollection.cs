/*
 * Presents the children of a container node as a typed list of ParameterValueLog. It holds no
 * items of its own, so every read and write goes to the node, and changes show through the node at
 * once. Serialization stores only the node reference. Insert, RemoveAt and Add use the node's own
 * methods, while the indexer setter, Clear, Contains, Count and CopyTo act on the node's Children
 * collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using System.Xml.Linq;
using Obtanix.DataAccess;
using Obtanix.DataAccess.Serialization;
using Obtanix.Localize;
using Obtanix.Sid;
using Obtanix.Sid.Descriptors;
using Obtanix.ToolKit.Design.ToolSpecification;
using Obtanix.ToolKit.ToolGraph;
using Obtanix.ToolKit.Tool.UndoRedo;
using Obtanix.Utility;


namespace Obtanix.ToolKit.Tool.Trending.DataLogging
{
	/// <summary>
	/// This is a list implementation that wraps the children graph of a tree node to allow
	/// typed access to those elements.
	/// <para>This design is similar to the TemplateComponentCollection class.</para>
	/// </summary>
	[Serializable]
	internal class ParameterValueLogCollection : IList<ParameterValueLog>, ISerializable
	{
		/// <summary>
		/// The only state; all list contents live in this node's children.
		/// </summary>
		private readonly Node _containerNode;

		public ParameterValueLogCollection(Node containerNode)
		{
			_containerNode = containerNode;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("_containerNode", _containerNode);
		}

		public ParameterValueLogCollection(SerializationInfo info, StreamingContext context)
		{
			_containerNode = info.Get<Node>("_containerNode");
		}

		/// <summary>
		/// This is a linear scan in child order using Equals. It returns the first match, or null
		/// when nothing matches or the node has no children.
		/// </summary>
		public ParameterValueLog GetLogWithName(ToolParameterName toolParameterName)
		{
			foreach (ParameterValueLog log in this)
			{
				if (log.ToolParameterName.Equals(toolParameterName)) return log;
			}
			return null;
		}

		#region IList<ParameterValueLog> members
		public void Remove(ParameterValueLog item)
		{
			// Absent items are ignored, so IndexOf is only asked for an item known to be present.
			if (!Contains(item)) return;
		    RemoveAt(IndexOf(item));
		}

		public int IndexOf(ParameterValueLog item)
		{
			return _containerNode.IndexOf(item);
		}

		public void Insert(int index, ParameterValueLog item)
		{
		    _containerNode.InsertChild(item, index);
		}

		public void RemoveAt(int index)
		{
			_containerNode.RemoveChildAt(index);
		}

		ParameterValueLog IList<ParameterValueLog>.this[int index]
		{
			get { return this[index]; }
			set { this[index] = value; }
		}

		public ParameterValueLog this[int index]
		{
			// This throws InvalidCastException if the child at that index is not a
			// ParameterValueLog.
			get { return (ParameterValueLog)_containerNode.Children[index]; }
		    set { _containerNode.Children[index] = value; }
		}
		#endregion

		#region ICollection<ParameterValueLog> members
		public void Add(ParameterValueLog parameterValueLog)
		{
			_containerNode.AddChild(parameterValueLog);
		}

		public void Clear()
		{
		    // This clears the Children collection in one call, rather than removing each child
		    // through RemoveChild.
		    _containerNode.Children.Clear();
		}

		public int Count
		{
			get { return _containerNode.Children.Count; }
		}

		public bool IsReadOnly
		{
			// Always false, so callers may add, insert and remove.
			get { return false; }
		}

		public bool Contains(ParameterValueLog item)
		{
			return _containerNode.Children.Contains(item);
		}

		public void CopyTo(ParameterValueLog[] array, int arrayIndex)
		{
            _containerNode.Children.CopyTo(array, arrayIndex);
        }

		bool ICollection<ParameterValueLog>.Remove(ParameterValueLog item)
		{
			// Unlike the public Remove, this reports false for an absent item and removes by item
			// through RemoveChild, not by index.
			if (!_containerNode.Children.Contains(item)) return false;
			_containerNode.RemoveChild(item);
			return true;
		}
		#endregion

		#region IEnumerable<ParameterValueLog> members
		IEnumerator<ParameterValueLog> IEnumerable<ParameterValueLog>.GetEnumerator()
		{
			return (IEnumerator<ParameterValueLog>)GetEnumerator();
		}

		public IEnumerator GetEnumerator()
		{
			// Enumeration follows the node's child order, and the generic enumerator above reuses
			// this one.
			return _containerNode.Children.GetEnumerator();
		}
		#endregion
	}
}
