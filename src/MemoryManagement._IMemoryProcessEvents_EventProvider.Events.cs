/*
 * Maps each of the seven interface events onto the provider's own add_ and remove_ methods, so
 * subscribing through _IMemoryProcessEvents_Event reaches the same per-event logic as calling
 * those methods directly. Finalize tears down the whole connection in one go: under a lock on the
 * provider it unadvises every sink helper by its cookie, releases the connection point, and nulls
 * both fields.
 */
namespace MemoryManagement
{
    using System.Runtime.InteropServices;
    using System.Threading;

    internal sealed partial class _IMemoryProcessEvents_EventProvider
    {
        /// <summary>
        /// Explicit implementation: these events are reachable only through the interface type,
        /// which is why callers cast the created provider to _IMemoryProcessEvents_Event.
        /// </summary>
        event _IMemoryProcessEvents_OnErrorEventHandler _IMemoryProcessEvents_Event.OnError
        {
            add { this.add_OnError(value); }
            remove { this.remove_OnError(value); }
        }

        event _IMemoryProcessEvents_OnProgressEventHandler _IMemoryProcessEvents_Event.OnProgress
        {
            add { this.add_OnProgress(value); }
            remove { this.remove_OnProgress(value); }
        }

        event _IMemoryProcessEvents_OnScanStartEventHandler _IMemoryProcessEvents_Event.OnScanStart
        {
            add { this.add_OnScanStart(value); }
            remove { this.remove_OnScanStart(value); }
        }

        event _IMemoryProcessEvents_OnScaningItemEventHandler _IMemoryProcessEvents_Event.OnScaningItem
        {
            add { this.add_OnScaningItem(value); }
            remove { this.remove_OnScaningItem(value); }
        }

        event _IMemoryProcessEvents_OnScanFinishEventHandler _IMemoryProcessEvents_Event.OnScanFinish
        {
            add { this.add_OnScanFinish(value); }
            remove { this.remove_OnScanFinish(value); }
        }

        event _IMemoryProcessEvents_OnCleanStartEventHandler _IMemoryProcessEvents_Event.OnCleanStart
        {
            add { this.add_OnCleanStart(value); }
            remove { this.remove_OnCleanStart(value); }
        }

        event _IMemoryProcessEvents_OnCleanFinishEventHandler _IMemoryProcessEvents_Event.OnCleanFinish
        {
            add { this.add_OnCleanFinish(value); }
            remove { this.remove_OnCleanFinish(value); }
        }

        /// <summary>
        /// Called by Dispose. A plain method, since C# can neither override Object.Finalize nor
        /// call a destructor; it disconnects every sink as the last removal does.
        /// </summary>
        public void Finalize()
        {
            // Locks on the provider instance itself; the finally releases the lock even if an
            // Unadvise throws.
            Monitor.Enter(this);
            try
            {
                // After a first call the connection point is null, so a repeated Finalize does
                // nothing.
                if (this.m_ConnectionPoint != null)
                {
                    foreach (_IMemoryProcessEvents_SinkHelper helper in this.m_aEventSinkHelpers)
                    {
                        // Each helper keeps the cookie that identifies its sink on this connection
                        // point.
                        this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                    }
                    // Drops the runtime callable wrapper's reference to the connection point.
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    // Clearing the helper list together with the connection point keeps the two
                    // fields in step for later checks.
                    this.m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
    }
}
