using System;
using System.Reflection;
using System.Runtime.InteropServices;
using MemoryManagement;

namespace Scan
{
	/// <summary>
	/// Scans the running processes, cleans them and clears the engine's parameters, printing every
	/// event. Mono has no COM event glue, so this does the host's part: it creates the event
	/// provider that [ComEventInterface] names and subscribes through it.
	/// </summary>
	internal static class Program
	{
		private static void Main()
		{
			CMemoryProcess process = new CMemoryProcess();
			ComEventInterfaceAttribute events = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IMemoryProcessEvents_Event), typeof(ComEventInterfaceAttribute));
			_IMemoryProcessEvents_Event provider = (_IMemoryProcessEvents_Event)Activator.CreateInstance(events.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { process }, null);
			provider.OnError += error => Console.WriteLine("error " + error);
			provider.OnProgress += progress => Console.WriteLine("progress " + progress + "%");
			provider.OnScanStart += () => Console.WriteLine("scan started");
			provider.OnScaningItem += itemName => Console.WriteLine("item " + itemName);
			provider.OnScanFinish += isAbort => Console.WriteLine("scan finished, aborted: " + isAbort);
			provider.OnCleanStart += () => Console.WriteLine("clean started");
			provider.OnCleanFinish += isAbort => Console.WriteLine("clean finished, aborted: " + isAbort);
			process.ScaningStart();
			process.CleaningStart();
			process.ClearParams();
			((IDisposable)provider).Dispose();
		}
	}
}
