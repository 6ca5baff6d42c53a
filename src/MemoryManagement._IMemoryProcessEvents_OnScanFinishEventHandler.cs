/*
 * Handler signature for the scan-finish callback, receiving its isAbort flag.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[ComVisible(false)]
	public delegate void _IMemoryProcessEvents_OnScanFinishEventHandler([In] bool isAbort);
}
