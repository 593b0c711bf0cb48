/*
 * Batches reads of several parameters into one request. The request is each element's handle in
 * turn, and the reply is split by letting each element consume its own status byte and value in
 * the same order. Create fills a batch from a queue until the connection's request or reply size
 * limit would be exceeded. SignalFinished then passes each result on to the elements' parameters.
 */
using System;
using System.Collections.Generic;
using Obtanix.Utility;

namespace Obtanix.Servlink.Request
{
    internal sealed class ReadMultipleValues : Request
    {
        private readonly IList<MultiReadElement> _multiReadElements;
        
        public ReadMultipleValues(IList<MultiReadElement> multiReadElements, FinishedDelegate finished)
            : base(finished)
        {
            // Empty batches are rejected here, so every request sends at least one handle.
            if (multiReadElements.Count < 1)
                throw new ArgumentException(GetType().Name + " requires at least one MultiReadElement");

            // Copied, so later changes to the caller's list do not alter the batch.
            _multiReadElements = new List<MultiReadElement>(multiReadElements);
        }

        protected override byte Identifier { get { return ReadMultipleValuesId; } }

        protected override void ReadReplyArguments(DataStream inStream)
        {
            // Reply order must match request order, because each element reads its slot in
            // sequence from the shared stream.
            foreach (MultiReadElement elem in _multiReadElements)
                elem.ReadReplyArguments(inStream);
        }

        protected override void WriteRequestArguments(DataStream outStream)
        {
            foreach (MultiReadElement elem in _multiReadElements)
                elem.WriteRequestArguments(outStream);
        }

        /// <summary>
        /// Separate from the base callback: the elements' caches are updated only when this is
        /// called.
        /// </summary>
        public void SignalFinished()
        {
            foreach (MultiReadElement elem in _multiReadElements)
                elem.SignalFinished();
        }

        public override bool IsLarge { get { return true; } }

        /// <summary>
        /// Create a ReadMultipleValues request with as many parameters as possible from the queue.
        /// </summary>
        /// <param name="connection">The connection to base the limits on (determines how many requests will be made from the queue).</param>
        public static ReadMultipleValues Create(Queue<MultiReadElement> elements, IConnection connection, FinishedDelegate finished)
        {
            int requestLimit = connection.RequestByteCountLimit;
            int replyLimit = connection.ReplyByteCountLimit;
            List<MultiReadElement> elems = new List<MultiReadElement>();
            // The count check runs before each add, so a batch holds at most 31 elements.
            while (elements.Count > 0 && elems.Count <= 30)
            {
                MultiReadElement elem = elements.Peek();
                // Both budgets shrink before the element is taken. With a 20-byte reply limit and
                // 5-byte replies, four elements fit exactly, and the fifth drives the budget to
                // -5, so it stays queued for the next batch.
                replyLimit -= elem.ReplySize;
                requestLimit -= elem.RequestArgumentsSize;
                if (replyLimit < 0 || requestLimit < 0)
                    break;
                elements.Dequeue();
                elems.Add(elem);
            }

            // If even the first element does not fit, nothing was dequeued, and the caller gets an
            // exception instead of an empty batch.
            if (elems.Count < 1)
                throw new InvalidOperationException("Parameter value can't be read with the connection: a device buffer is probably too small.");

            return new ReadMultipleValues(elems, finished);
        }
    }
}
