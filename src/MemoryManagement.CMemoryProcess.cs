using System.Runtime.InteropServices;
namespace MemoryManagement
{
	/// <summary>
	/// Coclass interface: new CMemoryProcess() creates a CMemoryProcessClass.
	/// </summary>
	[ComImport]
	[Guid("AFF21037-739A-4829-B656-FD35DD31B7E3")]
	[CoClass(typeof(CMemoryProcessClass))]
	public interface CMemoryProcess : IMemoryProcess, _IMemoryProcessEvents_Event
	{
	}
}
