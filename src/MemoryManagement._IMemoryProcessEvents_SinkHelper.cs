/*
 * Receives callbacks from the COM object and passes each one to the managed delegate stored for
 * it. Each of the seven callback methods checks its own field first, so a notification with no
 * handler attached is dropped instead of throwing a NullReferenceException. The constructor starts
 * every delegate as null and the cookie at zero, and the handlers are attached afterwards by
 * assigning the public fields.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _IMemoryProcessEvents_SinkHelper : _IMemoryProcessEvents
	{
		/// <summary>
		/// The fields are public so code outside this class can set or clear handlers, and
		/// assigning one replaces any earlier delegate.
		/// </summary>
		public _IMemoryProcessEvents_OnErrorEventHandler m_OnErrorDelegate;

		public _IMemoryProcessEvents_OnProgressEventHandler m_OnProgressDelegate;

		public _IMemoryProcessEvents_OnScanStartEventHandler m_OnScanStartDelegate;

		public _IMemoryProcessEvents_OnScaningItemEventHandler m_OnScaningItemDelegate;

		public _IMemoryProcessEvents_OnScanFinishEventHandler m_OnScanFinishDelegate;

		public _IMemoryProcessEvents_OnCleanStartEventHandler m_OnCleanStartDelegate;

		public _IMemoryProcessEvents_OnCleanFinishEventHandler m_OnCleanFinishDelegate;

		public int m_dwCookie;

		public void OnError(int error)
		{
			if (m_OnErrorDelegate != null)
			{
				m_OnErrorDelegate(error);
			}
		}

		public void OnProgress(int progress)
		{
			if (m_OnProgressDelegate != null)
			{
				m_OnProgressDelegate(progress);
			}
		}

		public void OnScanStart()
		{
			if (m_OnScanStartDelegate != null)
			{
				m_OnScanStartDelegate();
			}
		}

		public void OnScaningItem(string itemName)
		{
			if (m_OnScaningItemDelegate != null)
			{
				m_OnScaningItemDelegate(itemName);
			}
		}

		public void OnScanFinish(bool isAbort)
		{
			if (m_OnScanFinishDelegate != null)
			{
				m_OnScanFinishDelegate(isAbort);
			}
		}

		public void OnCleanStart()
		{
			if (m_OnCleanStartDelegate != null)
			{
				m_OnCleanStartDelegate();
			}
		}

		public void OnCleanFinish(bool isAbort)
		{
			if (m_OnCleanFinishDelegate != null)
			{
				m_OnCleanFinishDelegate(isAbort);
			}
		}

		/// <summary>
		/// The constructor is internal, so only code in this assembly can create a sink.
		/// </summary>
		internal _IMemoryProcessEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_OnErrorDelegate = null;
			m_OnProgressDelegate = null;
			m_OnScanStartDelegate = null;
			m_OnScaningItemDelegate = null;
			m_OnScanFinishDelegate = null;
			m_OnCleanStartDelegate = null;
			m_OnCleanFinishDelegate = null;
		}
	}
}
