/*
 * Handler signature for the scanned-item callback, receiving the BSTR-marshaled item name.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[ComVisible(false)]
	public delegate void _IMemoryProcessEvents_OnScaningItemEventHandler([In][MarshalAs(UnmanagedType.BStr)] string itemName);
}
