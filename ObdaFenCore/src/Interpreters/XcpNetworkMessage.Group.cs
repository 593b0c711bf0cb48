/*
 * Pairs an XCP command message with its response, either of which may be null, plus an optional
 * set of child messages. Enumeration and Count cover only the children. With no children given,
 * the internal list stays null, and the static empty array makes enumeration yield nothing.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.Interpreters
{
    public class XcpNetworkMessageGroup : IEnumerable<XcpNetworkMessage>
    {
        private XcpNetworkMessage mCommand;

        private XcpNetworkMessage mResponse;

        private List<XcpNetworkMessage> mChildren;

        /// <summary>
        /// Shared zero-length array that lets groups without children return an enumerator.
        /// </summary>
        private static XcpNetworkMessage[] EMPTY = new XcpNetworkMessage[0];

        public XcpNetworkMessage Command
        {
            get { return mCommand; }
        }
        public XcpNetworkMessage Response
        {
            get { return mResponse; }
        }
        public bool HasResponse
        {
            get { return mResponse != null; }
        }
        public bool HasCommand
        {
            get { return mCommand != null; }
        }
        public bool HasChildren
        {
            get { return mChildren != null && mChildren.Count > 0; }
        }

        /// <summary>
        /// Counts children only, so Command and Response never add to it; returns 0 when no
        /// children were supplied.
        /// </summary>
        public int Count
        {
            get { return mChildren == null ? 0 : mChildren.Count; }
        }
        public bool IsReadOnly
        {
            get { return false; }
        }

        public XcpNetworkMessageGroup(XcpNetworkMessage command, XcpNetworkMessage response,
            IEnumerable<XcpNetworkMessage> children = null)
        {
            mCommand = command;
            mResponse = response;

            if (children != null)
            {
                // The list constructor copies the sequence, so later changes to the caller's
                // collection don't reach the group.
                mChildren = new List<XcpNetworkMessage>(children);
            }            
        }

        public IEnumerator<XcpNetworkMessage> GetEnumerator()
        {
            if (mChildren != null)
            {
                return mChildren.GetEnumerator() as IEnumerator<XcpNetworkMessage>;
            }
            return EMPTY.AsEnumerable().GetEnumerator();
        }

        /// <summary>
        /// Non-generic enumeration delegates to the generic one, so both yield the same children.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

    }
}
