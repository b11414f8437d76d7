/*
 * Exercises the protocol manager of a test engine. Each event added through it is raised to
 * subscribers at once, and events flagged for logging are written to a per-day XML file. A fresh
 * manager over the same engine reads that file back by time range. A second test plants an
 * unparsable day file first, then checks that adding an event moves the file aside with an .error
 * extension and starts the day's list anew. xunit makes a new class instance for each test, so
 * every test gets its own EngineParts, released in Dispose.
 */
namespace SmartGraph3.Tests.Engine
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Lorlelio.SmartGraph3.BackgroundServices.ProtocolManager.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Common.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.GuiClient.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Implementation;
	using Lorlelio.SmartGraph3.BusinessLayer.Protocol.Model;
	using Xunit;

	public class ProtocolManagerTests : IDisposable
	{
		private readonly EngineParts m_engine = new EngineParts();

		public void Dispose()
		{
			m_engine.Dispose();
		}

		[Fact]
		public void EventsAreRaisedWrittenAndReadBackByTimeRange()
		{
			ISG3ProtocolManager manager = m_engine.ProtocolManager;
			var raised = new List<IProtocolEvent>();
			manager.ProtocolEventAdded += (sender, e) => raised.Add(e);
			var client = new SG3GuiClient(true) { UserId = Guid.NewGuid() };
			Guid device_id = Guid.NewGuid();
			// One second back, so the read range surely covers the events added next, even within
			// the same clock second.
			DateTime start = DateTime.Now.AddSeconds(-1);

			manager.AddEvent(client, true, ElementTypeEnum.Device, device_id, EventTypeEnum.DeviceIOError,
				SG3ErrorCodeEnum.ErrorSocketRead, "COM3", "no answer", true);
			// This call has one more false at the end. The event is still raised, so it counts
			// toward the two raised events, but it is kept out of the day file.
			manager.AddEvent(null, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramStarted,
				SG3ErrorCodeEnum.NoError, "", "", false, false);
			Assert.Equal(2, raised.Count);

			// read back from disk by a new manager: the event that was not to be logged is not there
			List<IProtocolEvent> entries = null;
			// A second manager over the same engine returns what it reads from the day file. The
			// ref list starts null and is filled by the call.
			Assert.True(new SG3ProtocolManager(m_engine).GetProtocolEntries(start, DateTime.Now.AddSeconds(1), ref entries));
			IProtocolEvent entry = Assert.Single(entries);
			Assert.True(entry.IsError);
			Assert.Equal(client.UserId, entry.UserId);
			Assert.Equal(ElementTypeEnum.Device, entry.EventObject.ElementType.ElementType);
			Assert.Equal(device_id, entry.EventObject.ElementId);
			Assert.Equal(EventTypeEnum.DeviceIOError, entry.EventType.EventType);
			Assert.Equal("COM3", entry.AdditionalObjectInfo);
			Assert.Equal("no answer", entry.AdditionalErrorInfo);

			entries = new List<IProtocolEvent>();
			// A window two days back holds nothing, so the list, passed in non-null here, comes
			// back empty.
			Assert.True(manager.GetProtocolEntries(start.AddDays(-2), start.AddDays(-1), ref entries));
			Assert.Empty(entries);
		}

		/// <summary>
		/// A day file that is no XML is set aside, and the day's protocol starts again.
		/// </summary>
		[Fact]
		public void CorruptDayFileIsMovedAsideAndLoggingGoesOn()
		{
			string path = m_engine.BackgroundSettings.ProgramSettings.ProtocolPath;
			Directory.CreateDirectory(path);
			string day_file = Path.Combine(path, String.Format("Protocol_{0:yyyyMMdd}.xml", DateTime.Now));
			// Cut off mid-tag, so the file cannot be parsed as XML.
			File.WriteAllText(day_file, "<ProtocolEventList><Protoc");

			m_engine.ProtocolManager.AddEvent(null, false, ElementTypeEnum.System, Guid.Empty, EventTypeEnum.ProgramStopped,
				SG3ErrorCodeEnum.NoError, "", "", false);

			List<IProtocolEvent> entries = null;
			Assert.True(m_engine.ProtocolManager.GetProtocolEntries(DateTime.Today, DateTime.Today.AddDays(1), ref entries));
			Assert.Equal(EventTypeEnum.ProgramStopped, Assert.Single(entries).EventType.EventType);
			// The corrupt file remains in the protocol folder as the only file with the .error
			// extension.
			Assert.Single(Directory.GetFiles(path, "*.error"));
		}
	}
}
