/*
 * Tests the engine's events end to end by recording each raised event as a short string and
 * checking the order and contents of that list. Each test connects its own provider in the
 * constructor, and Dispose disconnects it afterwards. The tests cover a full scan, aborting scan
 * and clean from inside handlers, a clean after a scan, a clean after ClearParams, and adding and
 * removing subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace MemoryManagement.Tests
{
	/// <summary>
	/// Each test creates the engine with new CMemoryProcess() and, as the CLR does on Windows,
	/// subscribes through the event provider that [ComEventInterface] names.
	/// </summary>
	public class MemoryProcessTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test gets a fresh engine, event
		/// list and provider.
		/// </summary>
		private readonly CMemoryProcess process = new CMemoryProcess();
		private readonly List<string> events = new List<string>();
		private readonly _IMemoryProcessEvents_Event provider;

		public MemoryProcessTests()
		{
			ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(_IMemoryProcessEvents_Event), typeof(ComEventInterfaceAttribute));
			// NonPublic is needed because the provider type is internal. The engine is passed as
			// the only constructor argument, so the provider serves that object's events.
			provider = (_IMemoryProcessEvents_Event)Activator.CreateInstance(attribute.EventProvider, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { process }, null);
		}

		/// <summary>
		/// xUnit calls this after each test. The cast is needed because _IMemoryProcessEvents_Event
		/// does not expose Dispose.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)provider).Dispose();
		}

		/// <summary>
		/// Tests call this at different points so that events raised earlier, such as those of a
		/// setup scan, stay out of the list.
		/// </summary>
		private void RecordAll()
		{
			provider.OnError += error => events.Add("error " + error);
			provider.OnProgress += progress => events.Add("progress " + progress);
			provider.OnScanStart += () => events.Add("scan start");
			provider.OnScaningItem += itemName => events.Add("item " + itemName);
			provider.OnScanFinish += isAbort => events.Add("scan finish " + isAbort);
			provider.OnCleanStart += () => events.Add("clean start");
			provider.OnCleanFinish += isAbort => events.Add("clean finish " + isAbort);
		}

		[Fact]
		public void ScanReportsRunningProcessesThenFinishes()
		{
			RecordAll();
			// Starts a process with a known name, so the scan has a process it must report. The
			// child is killed in finally even if the scan throws.
			using (Process sleep = Process.Start("sleep", "30"))
			{
				try
				{
					// Process.Start may return before the child has run exec and taken its name.
					while (File.ReadAllText("/proc/" + sleep.Id + "/comm") != "sleep\n")
					{
						Thread.Sleep(10);
					}
					process.ScaningStart();
				}
				finally
				{
					sleep.Kill();
				}
			}
			Assert.Equal("scan start", events[0]);
			Assert.Contains("item sleep", events);
			// The last progress report must reach 100, even if earlier ones came at other values.
			Assert.Equal("progress 100", events.FindLast(e => e.StartsWith("progress")));
			Assert.Equal("scan finish False", events[events.Count - 1]);
		}

		[Fact]
		public void AbortFromAHandlerEndsScanAndClean()
		{
			RecordAll();
			// Aborts the scan at its first item. Only four events should be recorded, the last one
			// with isAbort true.
			provider.OnScaningItem += itemName => process.ScaningAbort();
			process.ScaningStart();
			Assert.Equal(4, events.Count);
			Assert.StartsWith("item ", events[1]);
			Assert.Equal("scan finish True", events[3]);

			events.Clear();
			// Aborts the clean at its first progress report, which should leave clean start, one
			// progress event and clean finish True.
			provider.OnProgress += progress => process.CleaningAbort();
			process.CleaningStart();
			Assert.Equal(3, events.Count);
			Assert.Equal("clean start", events[0]);
			Assert.Equal("clean finish True", events[2]);
		}

		[Fact]
		public void CleanAfterScanRunsToTheEnd()
		{
			// Runs the scan before subscribing, so only the clean's own events are recorded.
			process.ScaningStart();
			RecordAll();
			process.CleaningStart();
			Assert.Equal("clean start", events[0]);
			Assert.Equal("progress 100", events[events.Count - 2]);
			Assert.Equal("clean finish False", events[events.Count - 1]);
		}

		[Fact]
		public void CleanAfterClearParamsRaisesError()
		{
			process.ScaningStart();
			process.ClearParams();
			RecordAll();
			process.CleaningStart();
			// After ClearParams the clean should raise exactly one error event with a nonzero code
			// and no start or finish events.
			Assert.Single(events);
			Assert.StartsWith("error ", events[0]);
			Assert.NotEqual("error 0", events[0]);
		}

		[Fact]
		public void SubscriptionsAddRemoveReconnectAndDispose()
		{
			int first = 0, second = 0;
			_IMemoryProcessEvents_OnScanStartEventHandler firstHandler = () => first++;
			_IMemoryProcessEvents_OnScanStartEventHandler secondHandler = () => second++;
			provider.OnScanStart += firstHandler;
			provider.OnScanStart += secondHandler;
			provider.OnScanStart -= firstHandler;
			// Removes a new delegate that was never added. This must change nothing, so first
			// stays unsubscribed.
			provider.OnScanStart -= () => first++;
			process.ScaningStart();
			Assert.Equal(0, first);
			Assert.Equal(1, second);

			// Removing the last handler and then adding one again checks that the subscription
			// still works after being emptied.
			provider.OnScanStart -= secondHandler;
			provider.OnScanStart += firstHandler;
			process.ScaningStart();
			Assert.Equal(1, first);
			Assert.Equal(1, second);

			((IDisposable)provider).Dispose();
			// After Dispose no handler should run, so first stays at 1.
			process.ScaningStart();
			Assert.Equal(1, first);
		}
	}
}
