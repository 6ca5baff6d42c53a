/*
 * Describes the outgoing callback interface the COM object invokes to report errors, progress,
 * each scanned item, and the start and finish of scan and clean runs. The sink helper implements
 * it.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MemoryManagement
{
	/// <summary>
	/// Because this is a pure IDispatch interface, calls arrive by DispId, so these numbers must
	/// match the object's type library.
	/// </summary>
	[ComImport]
	[Guid("BFF4FFA3-BFA0-46F9-BE48-DC5A69A3FE4E")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _IMemoryProcessEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(100)]
		void OnError([In] int error);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(110)]
		void OnProgress([In] int progress);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(120)]
		void OnScanStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(130)]
		void OnScaningItem([In][MarshalAs(UnmanagedType.BStr)] string itemName);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(140)]
		void OnScanFinish([In] bool isAbort);

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(150)]
		void OnCleanStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(160)]
		void OnCleanFinish([In] bool isAbort);
	}
}
