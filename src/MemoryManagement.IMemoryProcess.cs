/*
 * Declares the five operations of the memory process COM object: start or abort scanning, start or
 * abort cleaning, and clear parameters.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace MemoryManagement
{
	/// <summary>
	/// FDual makes these methods callable both through the vtable and through IDispatch using the
	/// DispIds below.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	[Guid("AFF21037-739A-4829-B656-FD35DD31B7E3")]
	public interface IMemoryProcess
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(1)]
		void ScaningStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(2)]
		void ScaningAbort();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(3)]
		void CleaningStart();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(4)]
		void CleaningAbort();

		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(50)]
		void ClearParams();
	}
}
