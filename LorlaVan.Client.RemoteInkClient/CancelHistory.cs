using System;
using System.Collections.Generic;
using System.Linq;

namespace LorlaVan.Client.RemoteInkClient
{
    internal class CancelHistory
    {
        /// <summary>
        /// Stores a history of IInkObjects that the host user cancelled.
        /// Keeps track of the 10 (default) most-recently cancelled IInkObjects. 
        /// This is a first-in, first-out history, not total possible history.
        /// Also returns false if the object is not present (for any reason, 
        /// including the object never having been cancelled in the first place).
        /// </summary>
        private const int DefaultHistorySize = 10;
        /// <summary>
        /// Lazily created on first access with no locking, so two threads touching Instance at once
        /// could each build a history; the default size is 10.
        /// </summary>
        private static CancelHistory instance;
        private int capacity;
        private Queue<object> canceled;

        public static CancelHistory Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CancelHistory(DefaultHistorySize);
                }
                return instance;
            }
        }

        /// <param name="size">Constructor specifies size of cancelled item history to preserve</param>
        protected CancelHistory(int size)
        {
            if (size <= 0)
            {
                throw new ArgumentOutOfRangeException(string.Format("Cancel history size must be greater than 0 (invalid value: '{0}')", size));
            }

            // Capacity hint only; the queue may briefly hold size + 1 items inside Cancel before
            // the oldest is dropped.
            this.canceled = new Queue<Object>(size);
            this.capacity = size;
        }

        /// <param name="obj">The IInkObject that has been cancelled.</param>
        public void Cancel(object obj)
        {
            this.canceled.Enqueue(obj);
            // Keeps at most capacity items: with 10 stored, the 11th cancel pushes out the oldest,
            // which then reports false from Contains.
            if (this.canceled.Count > this.capacity)
            {
                this.canceled.Dequeue();
            }
        }

        /// <param name="obj">The IInkObject we want to know whether it's cancelled.</param>
        /// <return>Returns whether or not the IInkObject is currently among those considered cancelled.</return>
        public bool Contains(object obj)
        {
            // Linear scan using the objects' own equality, at most capacity comparisons.
            return this.canceled.Contains(obj);
        }
    }
}
