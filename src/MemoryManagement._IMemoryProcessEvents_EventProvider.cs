/*
 * Bridges the events of a COM object's connection point to .NET delegates. Each add_ method looks
 * up the connection point for the _IMemoryProcessEvents interface if none is held yet, creates a
 * fresh _IMemoryProcessEvents_SinkHelper, advises it with the COM source and stores the handler on
 * it. Helpers for every event kind share one list. Each remove_ method finds the first helper
 * holding an equal delegate for its event, unadvises it by cookie, and releases the connection
 * point once the list has emptied, so the next add looks it up again. The add and remove methods
 * change the list and connection point only while holding a lock on this instance.
 */
namespace MemoryManagement
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;

    internal sealed partial class _IMemoryProcessEvents_EventProvider : _IMemoryProcessEvents_Event, IDisposable
    {
        // Fields
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Set once by the constructor and never cleared here; Init asks it for the connection
        /// point each time one is needed.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Null until the first add and again after the last remove. The add methods test this
        /// field, not the list, to decide whether Init must run.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        // Methods
        public _IMemoryProcessEvents_EventProvider(object pUnk)
        {
            // A cast of an object that doesn't support IConnectionPointContainer throws
            // InvalidCastException here. No connection point is looked up until a handler is
            // added.
            this.m_ConnectionPointContainer = (IConnectionPointContainer)pUnk;
        }

        /// <summary>
        /// Each call makes its own COM subscription, so adding the same handler twice advises two
        /// helpers and fires it twice.
        /// </summary>
        public void add_OnCleanFinish(_IMemoryProcessEvents_OnCleanFinishEventHandler handler)
        {
            // Locking the instance keeps Init from running twice and keeps the list consistent
            // with the advised helpers when several threads subscribe at once.
            Monitor.Enter(this);
            try
            {
                // In the normal flow this is null exactly when the list is null, so Init creates
                // both together.
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                // A new helper per handler keeps each subscription's cookie separate, so one
                // handler can later be unadvised without touching the others.
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                // Advise writes the cookie the source assigns straight into the helper's field;
                // the remove methods need it to unadvise this exact helper.
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnCleanFinishDelegate = handler;
                // The list entry is what keeps the helper reachable from managed code while the
                // source holds its sink.
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                // Released in finally so that an exception from Init or Advise doesn't leave the
                // instance locked.
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_OnCleanFinish; only the delegate field set on the helper differs.
        /// </summary>
        public void add_OnCleanStart(_IMemoryProcessEvents_OnCleanStartEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnCleanStartDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_OnCleanFinish, storing the handler in the helper's error delegate.
        /// </summary>
        public void add_OnError(_IMemoryProcessEvents_OnErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnErrorDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_OnCleanFinish, storing the handler in the helper's progress delegate.
        /// </summary>
        public void add_OnProgress(_IMemoryProcessEvents_OnProgressEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnProgressDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_OnCleanFinish, storing the handler in the helper's
        /// m_OnScaningItemDelegate.
        /// </summary>
        public void add_OnScaningItem(_IMemoryProcessEvents_OnScaningItemEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnScaningItemDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_OnCleanFinish, storing the handler in the helper's scan-finish
        /// delegate.
        /// </summary>
        public void add_OnScanFinish(_IMemoryProcessEvents_OnScanFinishEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnScanFinishDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same steps as add_OnCleanFinish, storing the handler in the helper's scan-start
        /// delegate.
        /// </summary>
        public void add_OnScanStart(_IMemoryProcessEvents_OnScanStartEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                _IMemoryProcessEvents_SinkHelper helper = new _IMemoryProcessEvents_SinkHelper();
                this.m_ConnectionPoint.Advise(helper, out helper.m_dwCookie);
                helper.m_OnScanStartDelegate = handler;
                this.m_aEventSinkHelpers.Add(helper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// GC.SuppressFinalize comes after the cleanup call, so the runtime doesn't run the
        /// finalizer again for this object.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Callers must hold the lock. The list is replaced along with the connection point, so a
        /// fresh cycle starts with no helpers.
        /// </summary>
        private void Init()
        {
            // The GUID of the events interface identifies which outgoing interface of the
            // container to connect to.
            Guid riid = typeof(_IMemoryProcessEvents).GUID;
            // FindConnectionPoint fills the field through the out parameter. If the container has
            // no such interface, this throws and the add method never creates its helper.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref riid, out m_ConnectionPoint);
            this.m_aEventSinkHelpers = new ArrayList();
        }

        /// <summary>
        /// A handler that was never added, or a call before any add, leaves everything unchanged.
        /// </summary>
        public void remove_OnCleanFinish(_IMemoryProcessEvents_OnCleanFinishEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                // A null list means nothing is subscribed, either before the first add or after
                // the last remove.
                if (this.m_aEventSinkHelpers != null)
                {
                    // This is the count before removal, across all event kinds.
                    int count = this.m_aEventSinkHelpers.Count;
                    // Scans in list order and stops at the first match. If one handler was added
                    // twice, it takes two removes to drop both subscriptions.
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        // Delegate Equals is true for the same method on the same target. Helpers
                        // created by other event kinds have this field null and are skipped.
                        if ((helper.m_OnCleanFinishDelegate != null) && helper.m_OnCleanFinishDelegate.Equals(handler))
                        {
                            // Removing while the loop runs is only safe because the break below
                            // ends the loop straight after.
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            // Unadvise uses the cookie recorded at Advise time, so only this
                            // helper stops receiving calls.
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            // count was taken before RemoveAt, so a value of 1 means the list is
                            // now empty. For example, with two helpers count is 2 and the
                            // connection is kept; removing the remaining one later sees count 1
                            // and releases it.
                            if (count <= 1)
                            {
                                // Fields are cleared after the release so that the next add sees
                                // null and calls Init to get a new connection point.
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            // Exits after one match, which also avoids reading past the shortened
                            // list.
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same search and release steps as remove_OnCleanFinish, matching on the clean-start
        /// delegate.
        /// </summary>
        public void remove_OnCleanStart(_IMemoryProcessEvents_OnCleanStartEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_OnCleanStartDelegate != null) && helper.m_OnCleanStartDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnCleanFinish, matching helpers by their error delegate.
        /// </summary>
        public void remove_OnError(_IMemoryProcessEvents_OnErrorEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_OnErrorDelegate != null) && helper.m_OnErrorDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnCleanFinish, matching helpers by their progress delegate.
        /// </summary>
        public void remove_OnProgress(_IMemoryProcessEvents_OnProgressEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_OnProgressDelegate != null) && helper.m_OnProgressDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnCleanFinish, matching helpers by m_OnScaningItemDelegate.
        /// </summary>
        public void remove_OnScaningItem(_IMemoryProcessEvents_OnScaningItemEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_OnScaningItemDelegate != null) && helper.m_OnScaningItemDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnCleanFinish, matching helpers by their scan-finish delegate.
        /// </summary>
        public void remove_OnScanFinish(_IMemoryProcessEvents_OnScanFinishEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_OnScanFinishDelegate != null) && helper.m_OnScanFinishDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Same as remove_OnCleanFinish, matching helpers by their scan-start delegate. Because the
        /// list is shared, the connection point outlives this event while handlers of other kinds
        /// remain.
        /// </summary>
        public void remove_OnScanStart(_IMemoryProcessEvents_OnScanStartEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    for (int i = 0; i < count; i++)
                    {
                        _IMemoryProcessEvents_SinkHelper helper = (_IMemoryProcessEvents_SinkHelper)this.m_aEventSinkHelpers[i];
                        if ((helper.m_OnScanStartDelegate != null) && helper.m_OnScanStartDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                            if (count <= 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Released in finally, so an exception from Unadvise or ReleaseComObject doesn't
                // leave the instance locked.
                Monitor.Exit(this);
            }
        }
    }
}
