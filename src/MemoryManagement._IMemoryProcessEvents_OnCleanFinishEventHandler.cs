/*
 * Handler signature for the clean-finish callback, receiving its isAbort flag.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[ComVisible(false)]
	public delegate void _IMemoryProcessEvents_OnCleanFinishEventHandler([In] bool isAbort);
}
