using System;
using System.Collections.Generic;
using System.Linq;

namespace ObdaFen.Core.Collections
{
    /// <summary>
    /// A generic hold buffer implementation
    /// </summary>
    public class HoldBuffer<T>
    {
        #region Fields

        /// <summary>
        /// Pointer to the backing store
        /// </summary>
        private T[] mBuffer;
        /// <summary>
        /// Pointer to the hold buffer
        /// </summary>
        private int mBufferPointer;

        #endregion //Fields

        #region Properties
        /// <summary>
        /// Whether the storage buffer is full
        /// </summary>
        public bool BufferFull
        {
            // Full means the write position has reached the end; the next write wraps to index 0
            // and overwrites from the start.
            get { return mBufferPointer == mBuffer.Length; }
        }

        /// <summary>
        /// The fixed size of the hold buffer
        /// </summary>
        public int BufferSize
        {
            get { return mBuffer.Length; }
        }


        #endregion //Properties

        #region Methods

        /// <summary>
        /// Initializes a new instance of <see cref="HoldBuffer{T}"/>
        /// </summary>
        /// <param name="size">The fixed backing store size</param>
        public HoldBuffer(int size)
        {
            // A zero size would make the modulo in WriteBuffer divide by zero, so it is rejected
            // here.
            if (size <= 0)
                throw new ArgumentOutOfRangeException("Hold buffer size must be greater than 0!");
            //initialize the backing store with a fixed size 
            mBuffer = new T[size];
        }

        /// <summary>
        /// Writes value to the hold buffer
        /// </summary>
        /// <param name="value">The value to write</param>
        public void WriteBuffer(T value)
        {
            //for safety and performance reserve the modulo operation for now
            mBufferPointer %= BufferSize;
            //write the message to the current buffer position
            mBuffer[mBufferPointer++] = value;
        }

        /// <summary>
        /// Read and return the message at the specified buffer index
        /// </summary>
        /// <param name="index">The buffer index to read from</param>
        /// <param name="value">The value read</param>
        /// <returns>True, if the message was read, otherwise false</returns>
        public bool ReadBuffer(int index, out T value)
        {
            //validate the index
            if (index >= 0 && index < mBufferPointer)
            {
                // Only slots below the write position count as written; after a wrap that covers
                // the whole store again only once it refills.
                value = mBuffer[index];
                return true;
            }
            else
            {
                // Out-of-range or not yet written indices yield the default of T rather than
                // throwing.
                value = default(T);
                return false;
            }
        }


        /// <summary>
        /// Flushes the hold buffer
        /// </summary>
        public void FlushBuffer()
        {
            // Only the position is reset; old values stay in the store and still appear in ToList
            // and the Append methods.
            mBufferPointer = 0;
        }

        /// <summary>
        /// Returns a list with all elements in the hold buffer
        /// </summary>
        /// <returns></returns>
        public List<T> ToList()
        {
            // Copies the whole fixed-size store, including slots never written or left from before
            // a flush, so the count always equals BufferSize.
            return mBuffer.ToList();
        }

        /// <summary>
        /// Adds the content of the hold buffer into the specified list and flushes the hold buffer
        /// </summary>
        /// <param name="list">The list to append the hold buffer contents</param>
        public void AppendBufferAndFlush(ref List<T> list)
        {
            // Copies all BufferSize slots regardless of the write position; with size 4 and two
            // writes, two default or stale entries are appended too.
            for (int i = 0; i < BufferSize; i++)
            {
                list.Add(this.mBuffer[i]);
            }

            //Hold buffer has been copied - flush it
            mBufferPointer = 0;
        }

        /// <summary>
        /// Append the hold buffer contents into list 
        /// </summary>
        /// <param name="list">The list to append the elements of the hold buffer to</param>
        public void AppendBuffer(ref List<T> list)
        {
            // Same full-store copy as AppendBufferAndFlush, but the write position is kept so
            // later writes continue where they left off.
            for (int i = 0; i < BufferSize; i++)
            {
                list.Add(this.mBuffer[i]);
            }
        }  

        #endregion //Methods
    }

}
