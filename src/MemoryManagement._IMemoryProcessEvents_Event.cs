using System.Runtime.InteropServices;
namespace MemoryManagement
{
	/// <summary>
	/// Managed events of the source interface; the attribute names the provider that serves them
	/// for a COM object.
	/// </summary>
	[ComEventInterface(typeof(_IMemoryProcessEvents), typeof(_IMemoryProcessEvents_EventProvider))]
	public interface _IMemoryProcessEvents_Event
	{
		event _IMemoryProcessEvents_OnErrorEventHandler OnError;

		event _IMemoryProcessEvents_OnProgressEventHandler OnProgress;

		event _IMemoryProcessEvents_OnScanStartEventHandler OnScanStart;

		event _IMemoryProcessEvents_OnScaningItemEventHandler OnScaningItem;

		event _IMemoryProcessEvents_OnScanFinishEventHandler OnScanFinish;

		event _IMemoryProcessEvents_OnCleanStartEventHandler OnCleanStart;

		event _IMemoryProcessEvents_OnCleanFinishEventHandler OnCleanFinish;
	}
}
