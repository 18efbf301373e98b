/*
 * Event data that links to the event that caused it, forming a singly linked chain through
 * ParentEventArgs. RootEventArgs walks that chain to its end. MergeLists splices two chains that
 * are each ordered newest first by CreateTimeStamp into one chain with the same order. Because the
 * class is serializable and the parent is an ordinary field, serializing an instance carries its
 * whole parent chain with it.
 */
using System.Data.SqlClient;
using DALREVO.Automation.Management;
using System;
using Microsoft.Win32;
using System.Management;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Microsoft.SPOT.Automation.System.Common
{
    /// <summary>
    /// An EventArgs that has a reference to it's parent and root EventArgs
    /// </summary>
    [Serializable]
    public class MFEventArgs : EventArgs, IComparable<MFEventArgs>
    {
        /// <summary>
        /// Pointer to our parent event
        /// </summary>
        private MFEventArgs m_ParentEventArgs = null;

        /// <summary>
        /// General purpose info blob
        /// </summary>
        private String m_Info = null;

        /// <summary>
        /// Who requested the event
        /// </summary>
        private String m_EventRequester = null;

        /// <summary>
        /// Set by the constructor; MergeLists and CompareTo order events by this value.
        /// </summary>
        private DateTime m_CreateTimeStamp;

        /// <summary>
        /// Constructor.  Sets the request time and requester
        /// </summary>
        public MFEventArgs()
            : base()
        {
            // Set the userid and time stamp for creation.
            this.EventRequester = Environment.UserName;
            // Local time of the creating machine; this is the value MergeLists sorts on.
            this.CreateTimeStamp = DateTime.Now;
        }

        /// <summary>
        /// The MFEventArgs for the event that this event was generated
        /// as a result of.
        /// </summary>
        public MFEventArgs ParentEventArgs
        {
            get { return this.m_ParentEventArgs; }
            set { m_ParentEventArgs = value; }
        }

        /// <summary>
        /// The event that started this chain of events.  So if this event
        /// is Build, which is caused by TestPass, which was caused by RunTask,
        /// RootEventArgs for this event would be RunTask.
        /// </summary>
        public MFEventArgs RootEventArgs
        {
            get
            {
                if (this.ParentEventArgs == null)
                {
                    // this is the root
                    return this;
                }

                // Recurses once per ancestor, so a chain of n events costs n calls and ends at the
                // event with no parent.
                return this.ParentEventArgs.RootEventArgs;
            }
        }

        /// <summary>
        /// General purpose info blob
        /// </summary>
        public String Info
        {
            get
            {
                return m_Info;
            }
            set
            {
                m_Info = value;
            }
        }

        /// <summary>
        /// Who requested the event
        /// </summary>
        public String EventRequester
        {
            get
            {
                return m_EventRequester;
            }
            set
            {
                m_EventRequester = value;
            }
        }

        public DateTime CreateTimeStamp
        {
            get
            {
                return this.m_CreateTimeStamp;
            }
            set
            {
                this.m_CreateTimeStamp = value;
            }
        }

        /// <summary>
        /// Merges two lists.
        /// </summary>
        /// <param name="a">The "left" list</param>
        /// <param name="b">The "right" list</param>
        /// <returns></returns>
        public static MFEventArgs MergeLists(MFEventArgs a, MFEventArgs b)
        {
            // put the lastest events first
            if (b.CreateTimeStamp > a.CreateTimeStamp)
            {
                // Both arguments must be non-null. After the swap a is the newer head; with equal
                // timestamps no swap happens and the first argument stays the head.
                Swap(ref a, ref b);
            }

            // if the left has no Parent, then set it to the right
            if (a.ParentEventArgs == null)
            {
                a.ParentEventArgs = b;
                return a;
            }

            // if the parent of the left is already the right, just return the left
            if (a.ParentEventArgs == b)
            {
                return a;
            }

            // if the parent of the left event is more recent than the right,
            // do the merge in the parent of the left (which in turn might do some swaps
            // to make sure we preserve the order correctly)
            if (a.ParentEventArgs.CreateTimeStamp > b.CreateTimeStamp)
            {
                // merge the parent of the left with the right
                MergeLists(a.ParentEventArgs, b);
            }
            // the right event is more recent than the parent of the left
            else
            {
                // Keeps b's old tail before b is inserted between a and a's old parent; that tail
                // is merged back afterwards.
                MFEventArgs parentEventArgs = b.ParentEventArgs;
                // make the parent of the left the parent of the right
                b.ParentEventArgs = a.ParentEventArgs;
                // replace the old parent of the left with the right (to preserver order)
                a.ParentEventArgs = b;

                // if there is nothing more to do, return
                if (parentEventArgs == null)
                {
                    return a;
                }

                // otherwise merge the list with whatever the list was on the 
                // right before we switched it.
                MergeLists(b, parentEventArgs);
            }

            // Worked example with timestamps: a = 5→2 and b = 4→1. a is newer and its parent 2 is
            // older than 4, so b is inserted, giving 5→4→2. The old tail 1 is then merged into
            // 4→2, where 2 > 1 recurses into MergeLists(2, 1) and appends 1. The result is
            // 5→4→2→1, with 5 returned as the head. The recursive calls' return values are not
            // needed because their first argument is already the newer head and stays linked in
            // place.
            return a;
        }

        private static void Swap(ref MFEventArgs a, ref MFEventArgs b)
        {
            MFEventArgs c = a;
            a = b;
            b = c;
        }

        public int CompareTo(MFEventArgs b)
        {
            // Orders ascending by creation time, so sorting a list of events puts the oldest
            // first.
            return this.CreateTimeStamp.CompareTo(b.CreateTimeStamp);
        }

    }
}
