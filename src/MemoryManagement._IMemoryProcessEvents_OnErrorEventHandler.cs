/*
 * Handler signature for the error callback, receiving its integer error value.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[ComVisible(false)]
	public delegate void _IMemoryProcessEvents_OnErrorEventHandler([In] int error);
}
