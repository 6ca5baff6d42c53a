/*
 * Handler signature for the clean-start callback, which carries no arguments.
 */
using System.Runtime.InteropServices;
namespace MemoryManagement
{
	[ComVisible(false)]
	public delegate void _IMemoryProcessEvents_OnCleanStartEventHandler();
}
