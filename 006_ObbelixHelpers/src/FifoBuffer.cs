using System;
using System.Linq;

namespace Obbelix.Helpers
{
    /// <summary>
    /// First In First Out fixed-size buffer - source code
    /// </summary>
    public sealed class FifoBuffer<T>
    {
        #region Const

        #endregion

        #region Fields

        #endregion

        #region Constructor

        /// <summary>
        /// FifoBuffer object constructor
        /// </summary>
        /// <param name="size">Size of fixed-size buffer</param>
        public FifoBuffer(int size)
        {
            // check size
            if (size < 1)
            {
                // A buffer of size zero could never be readable or writeable, so at least one slot
                // is required.
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            // allocate buffer
            Buffer = new T[size];
        }

        #endregion

        #region Types

        #endregion

        #region Public

        #region Properties

        /// <summary>
        /// Fifo buffer
        /// </summary>
        public T[] Buffer
        {
            get;
        }

        /// <summary>
        /// Size of fifo filled data, '0' (zero) is empty
        /// </summary>
        public int FillSize
        {
            get;
            private set;
        }

        #endregion

        #region Events
        /// <summary>
        /// Fires if at least some portion of data 
        /// can be readed from the buffer (poped)
        /// </summary>
        public event Action Readable;

        /// <summary>
        /// Fires  if at least some portion of data 
        /// can be writed to buffer (pushed)
        /// </summary>
        public event Action Writeable;
        #endregion

        #region Methods

        /// <summary>
        /// Call from fifo pusher if fifo data is pushed by self
        /// </summary>
        /// <param name="size">Size of pushed data, if '0' (zero) then totaly empty</param>
        public void Pushed(int size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            if (size == 0)
            {
                return;
            }

            // The pusher must already have written at most FreeSize items at PushIndex; a larger
            // count throws and leaves FillSize unchanged.
            if (FillSize + size > Buffer.Length)
            {
                throw new OverflowException();
            }

            // store status of readable
            bool isWasReadable = this.IsEmpty();

            // increasing fill size
            FillSize += size;

            // is fifo became readable?
            if (isWasReadable)
            {
                // yes
                Readable?.Invoke();
            }
        }

        /// <summary>
        /// Call from fifo poper if fifo data is poped by self
        /// </summary>
        /// <param name="size">Size of poped data</param>
        public void Poped(int size)
        {
            if (size < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(size));
            }

            if (size == 0)
            {
                return;
            }

            // Popping more than is filled throws and leaves state unchanged, for example popping 5
            // of 3.
            if (FillSize < size)
            {
                throw new OverflowException();
            }

            // store status of writeable
            bool isWasWriteable = this.IsFull();

            // decrease fill size
            FillSize -= size;

            // shift already poped records
            DataHelper.Shift(Buffer, -size, FillSize, size);

            // is fifo became writeable?
            if (isWasWriteable)
            {
                // yes
                Writeable?.Invoke();
            }
        }

        /// <summary>
        /// Clear the buffer as fast as possible.
        /// It's just decrease the 'FillSize' to zero.
        /// Fifo pusher must to responsibility about rewrite of details in the buffer
        /// </summary>
        public void Reset()
        {
            // just reset fill size to zero
            FillSize = 0;
        }

        /// <summary>
        /// Clear the buffer by totally.
        /// Drop 'FillSize' to zero.
        /// Fires 'Writeable' event if is has been fulled.
        /// </summary>
        public void Clear()
        {
            // store status of writeable
            bool isWasWriteable = this.IsFull();

            // clear ordinary
            Reset();

            // if fifo has been fulled then
            if (isWasWriteable)
            {
                // call external handler
                Writeable?.Invoke();
            }
        }
        #endregion

        #endregion

        #region Internal

        #region Properties

        #endregion

        #region Methods

        #endregion

        #endregion
    }

    /// <summary>
    /// Helper methods for FifoBuffer
    /// </summary>
    public static class FifoBufferHelper
    {
        /// <summary>
        /// Get index where new data to push will placed
        /// </summary>
        /// <returns>Pushed index</returns>
        public static int PushIndex<T>(this FifoBuffer<T> fifo)
        {
            // Data always starts at index 0, so the next free slot is at FillSize.
            return fifo.FillSize;
        }

        /// <summary>
        /// Return free size of the fifo
        /// </summary>
        public static int FreeSize<T>(this FifoBuffer<T> fifo)
        {
            return fifo.Buffer.Length - fifo.FillSize;
        }

        /// <summary>
        /// Return true if fifo buffer is empty
        /// </summary>
        public static bool IsEmpty<T>(this FifoBuffer<T> fifo)
        {
            return fifo.FillSize <= 0;
        }

        /// <summary>
        /// Return true if fifo buffer is full
        /// </summary>
        public static bool IsFull<T>(this FifoBuffer<T> fifo)
        {
            return fifo.FreeSize() <= 0;
        }

        /// <summary>
        /// Return true if at least some data can be poped from the fifo
        /// </summary>
        public static bool IsReadable<T>(this FifoBuffer<T> fifo)
        {
            return fifo.FillSize > 0;
        }

        /// <summary>
        /// Return true if at least some data can be pushed to the fifo
        /// </summary>
        public static bool IsWriteable<T>(this FifoBuffer<T> fifo)
        {
            return fifo.FreeSize() > 0;
        }

        /// <summary>
        /// Push data to the fifo buffer
        /// </summary>
        /// <param name="fifo">Fifo object</param>
        /// <param name="source">Data source</param>
        /// <param name="offset">From offset index of source firstly readed element stored</param>
        /// <param name="size">Size of push data</param>
        /// <returns>Actualy pushed size</returns>
        public static int Push<T>(this FifoBuffer<T> fifo, T[] source, int offset, int size)
        {
            // limit size of push data
            if (size > fifo.FreeSize())
            {
                // Push writes only what fits and returns the count; the caller must push the
                // remaining items later.
                size = fifo.FreeSize();
            }

            // push data
            fifo.PushExactly(source, offset, size);

            // return actualy pushed size
            return size;
        }

        /// <summary>
        /// Push data to the fifo buffer exctictly
        /// </summary>
        /// <param name="fifo">Fifo object</param>
        /// <param name="source">Data source</param>
        /// <param name="offset">From offset index of source firstly readed element stored</param>
        /// <param name="size">Size of push data</param>
        public static void PushExactly<T>(this FifoBuffer<T> fifo, T[] source, int offset, int size)
        {
            // push data
            System.Array.Copy(source, offset, fifo.Buffer, fifo.PushIndex(), size);

            // tell fifo that pushing is finished
            fifo.Pushed(size);
        }

        /// <summary>
        /// Pop data from the fifo buffer
        /// </summary>
        /// <param name="fifo">Fifo object</param>
        /// <param name="dest">Data destination</param>
        /// <param name="offset">From offset index of destination fifo elements will stored</param>
        /// <param name="size">Size of pop data</param>
        /// <returns>Actualy poped size</returns>
        public static int Pop<T>(this FifoBuffer<T> fifo, T[] dest, int offset, int size)
        {
            // limit size of pop data
            if (size > fifo.FillSize)
            {
                // Pop returns fewer items when less is filled, and 0 on an empty buffer.
                size = fifo.FillSize;
            }

            // pop data
            fifo.PopExactly(dest, offset, size);

            // return actualy poped size
            return size;
        }

        /// <summary>
        /// Pop data from the fifo buffer exctictly
        /// </summary>
        /// <param name="fifo">Fifo object</param>
        /// <param name="dest">Data destination</param>
        /// <param name="offset">From offset index of destination fifo elements will stored</param>
        /// <param name="size">Size of pop data</param>
        public static void PopExactly<T>(this FifoBuffer<T> fifo, T[] dest, int offset, int size)
        {
            // pop data
            System.Array.Copy(fifo.Buffer, 0, dest, offset, size);

            // tell fifo that poping is finished
            fifo.Poped(size);
        }
    }
}
