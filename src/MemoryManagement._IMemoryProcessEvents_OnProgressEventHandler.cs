/*
 * Handler signature for the progress callback, receiving its integer progress value.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[ComVisible(false)]
	public delegate void _IMemoryProcessEvents_OnProgressEventHandler([In] int progress);
}
