/*
 * Exposes a COM-created memory process object to managed code. The runtime creates the coclass
 * identified by the Guid, and each extern method is forwarded through its DispId to the COM object
 * instead of running C# code. The seven events match the callbacks of _IMemoryProcessEvents:
 * error, progress, scan start, scanned item, scan finish, clean start and clean finish.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	/// <summary>
	/// FCanCreate lets clients construct the class with new, and ClassInterfaceType.None means no
	/// separate class interface is exposed.
	/// </summary>
	[ComImport]
	[Guid("CFFA5067-4D6A-4ED1-8484-415A1D649932")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComSourceInterfaces("MemoryManagement._IMemoryProcessEvents\0\0")]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class CMemoryProcessClass : IMemoryProcess, CMemoryProcess, _IMemoryProcessEvents_Event
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		public virtual extern void ScaningStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		public virtual extern void ScaningAbort();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		public virtual extern void CleaningStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		public virtual extern void CleaningAbort();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(50)]
		public virtual extern void ClearParams();

		/// <summary>
		/// Subscribing and unsubscribing are handled by the runtime through the event source named
		/// in ComSourceInterfaces, not by C# code.
		/// </summary>
		public virtual extern event _IMemoryProcessEvents_OnErrorEventHandler OnError;

		public virtual extern event _IMemoryProcessEvents_OnProgressEventHandler OnProgress;

		public virtual extern event _IMemoryProcessEvents_OnScanStartEventHandler OnScanStart;

		public virtual extern event _IMemoryProcessEvents_OnScaningItemEventHandler OnScaningItem;

		public virtual extern event _IMemoryProcessEvents_OnScanFinishEventHandler OnScanFinish;

		public virtual extern event _IMemoryProcessEvents_OnCleanStartEventHandler OnCleanStart;

		public virtual extern event _IMemoryProcessEvents_OnCleanFinishEventHandler OnCleanFinish;
	}
}
