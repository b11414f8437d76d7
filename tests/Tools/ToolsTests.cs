/*
 * Checks the shared tool library. It covers ErrorLog line formatting and archiving when the log is
 * full, the reentrant CriticalSection with its cross-thread failure and its state after binary
 * serialization, and IniFile values written and read back under a German culture. It also covers
 * hex conversion, MyXmlFormatter's tag reading and end-tag skipping, and the refusal of malformed
 * licence strings. Tests that change the process-wide log or the thread's culture put it back in
 * finally.
 */
namespace SmartGraph3.Tests.Tools
{
	using System;
	using System.Globalization;
	using System.IO;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Threading;
	using System.Xml;
	using Lorlelio.Tools.IniFile;
	using Lorlelio.Tools.Locking;
	using Lorlelio.Tools.Logging;
	using Lorlelio.Tools.SigAndEnc;
	using Lorlelio.Tools.StringUtils;
	using Lorlelio.Tools.XML;
	using SmartGraph3.Tests.Engine;
	using Xunit;

	/// <summary>In the settings' collection: a test here sets the process-wide log aside for a while.</summary>
	[Collection("ErrorLogSettings")]
	public class ToolsTests : IDisposable
	{
		private readonly TempDir m_temp = new TempDir();

		public void Dispose()
		{
			m_temp.Dispose();
		}

		private static string ReadShared(string file_name)
		{
			// Shares ReadWrite and Delete, so the file can be read while the logger may still hold
			// it open.
			using (StreamReader reader = new StreamReader(new FileStream(file_name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
				return reader.ReadToEnd();
		}

		[Fact]
		public void LogLinesWithAndWithoutArgs()
		{
			// A fresh marker ties each asserted line to this run, since the log file is shared
			// with other tests.
			string marker = Guid.NewGuid().ToString("N");

			ErrorLog.WriteLog("ToolsTests: plain {braces} " + marker);
			ErrorLog.WriteLog("ToolsTests: value {0} of {1} " + marker, 42, "x");
			// One argument for two placeholders: the line is written unformatted, with the
			// argument appended in brackets, rather than throwing.
			ErrorLog.WriteLog("ToolsTests: bad {0} {1} " + marker, 7);

			string text = ReadShared(ErrorLog.LogFileName);
			Assert.Contains("ToolsTests: plain {braces} " + marker, text);
			Assert.Contains("ToolsTests: value 42 of x " + marker, text);
			Assert.Contains("ToolsTests: bad {0} {1} " + marker + " [7]", text);
			// Each line starts with a timestamp to the millisecond and a space-padded number in
			// brackets before the text.
			Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[ *\d+\] ToolsTests: value 42", text);
		}

		[Fact]
		public void LogIsArchivedWhenFull()
		{
			string old_file = ErrorLog.LogFileName;
			string log_file = Path.Combine(m_temp.Path, "Log", "test.txt");
			try
			{
				// A small limit that ten lines exceed. Afterwards the live file stays under 300
				// bytes, and at least one test_*.txt archive sits beside it.
				ErrorLog.Configure(log_file, 200, true, false);
				for (int i = 0; i < 10; i++)
					ErrorLog.WriteLog("ToolsTests: filling line {0} of the log file", i);
			}
			finally
			{
				ErrorLog.Configure(old_file, 0, false, false);
			}
			Assert.True(File.Exists(log_file));
			Assert.True(new FileInfo(log_file).Length < 300);
			Assert.NotEmpty(Directory.GetFiles(Path.GetDirectoryName(log_file), "test_*.txt"));
		}

		private static bool OnOtherThread(Func<bool> action)
		{
			bool result = false;
			Exception error = null;
			// Exceptions are caught on the thread and asserted null after Join, so a failure shows
			// in the test.
			Thread thread = new Thread(() => { try { result = action(); } catch (Exception ex) { error = ex; } });
			thread.Start();
			thread.Join();
			Assert.Null(error);
			return result;
		}

		[Fact]
		public void LockTimesOutOnOtherThreadAndIsReentrant()
		{
			CriticalSection section = new CriticalSection("ToolsTest", 200, DebugFlags.DebugMsg);

			// Locked twice by the same thread, both times with success: the section is reentrant.
			Assert.True(section.LockSection("outer"));
			Assert.True(section.LockSection("inner"));

			Func<bool> lock_and_release = () =>
			{
				bool locked = section.LockSection("other");
				section.ReleaseSection("other");	// also after a failed lock: must not throw
				return locked;
			};
			// Held by this thread, so the other thread's lock fails.
			Assert.False(OnOtherThread(lock_and_release));

			// a copy by value (remoting) holds a lock of its own, free
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			// The binary round trip yields a separate CriticalSection whose lock is not held, so
			// another thread can take it.
			formatter.Serialize(stream, section);
			stream.Position = 0;
			CriticalSection copy = (CriticalSection)formatter.Deserialize(stream);
			Assert.True(OnOtherThread(() => copy.LockSection("copy")));

			section.ReleaseSection("inner");
			section.ReleaseSection("outer");
			// With both nested locks released, another thread can take the section.
			Assert.True(OnOtherThread(lock_and_release));
		}

		[Fact]
		public void IniValuesReadBackByNewInstance()
		{
			string file_name = Path.Combine(m_temp.Path, "sub", "test.ini");
			CultureInfo old_culture = Thread.CurrentThread.CurrentCulture;
			try
			{
				// A culture with a decimal comma: 1.5 must still come back as 1.5.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
				IniFile writer = new IniFile(file_name);
				Assert.True(writer.IniWriteInt32("Main", "Count", 1));
				Assert.True(writer.IniWriteDouble("Main", "Factor", 1.5));
				Assert.True(writer.IniWriteUniString("Main", "Name", " Grüße µm "));
				// Overwrites Count, so the reader sees -7, not 1.
				Assert.True(writer.IniWriteInt32("Main", "Count", -7));
				Assert.True(writer.IniWriteByteArray("Main", "Blob", new byte[] { 0x00, 0xAB }));

				IniFile reader = new IniFile(file_name);
				// Section and key names match regardless of case.
				Assert.Equal(-7, reader.IniReadInt32("main", "count", 0));
				Assert.Equal(1.5, reader.IniReadDouble("Main", "Factor", 0.0));
				Assert.Equal(" Grüße µm ", reader.IniReadUniString("Main", "Name", ""));
				Assert.Equal(new byte[] { 0x00, 0xAB }, reader.IniReadByteArray("Main", "Blob"));
				Assert.Equal(5, reader.IniReadInt32("Main", "Missing", 5));
				// A missing file yields the default as well.
				Assert.Equal((ushort)9, new IniFile(Path.Combine(m_temp.Path, "none.ini")).IniReadUInt16("Main", "Count", 9));
				Assert.Equal((byte)3, reader.IniReadByte("Main", "Count", 3));	// -7 does not fit
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = old_culture;
			}
		}

		[Fact]
		public void HexRoundTrip()
		{
			StringUtility util = new StringUtility();
			byte[] data = { 0x00, 0x1F, 0xA0, 0xFF };

			Assert.Equal("001FA0FF", util.Byte2Hex(data));
			// Hex input is accepted in upper or lower case.
			Assert.Equal(data, util.Hex2Byte("001fa0FF"));
			// An odd number of digits or a non-hex character gives null.
			Assert.Null(util.Hex2Byte("001"));
			Assert.Null(util.Hex2Byte("00G1"));
			// The length argument 3 limits the dump to the first three bytes, separated by spaces.
			Assert.Equal("00 1F A0", util.HexDump(data, 3));
		}

		[Fact]
		public void XmlReadEndTagSkipsRestOfElement()
		{
			XmlReader reader = XmlReader.Create(new StringReader(
				"<list><A><x>1</x><junk><A>inner</A></junk></A><B><x>2</x></B></list>"));
			MyXmlFormatter formatter = new MyXmlFormatter();
			string value = "";

			reader.ReadStartElement("list");
			reader.ReadStartElement("A");
			// No match for y, and x is still read next.
			Assert.False(formatter.GetXmlTag(reader, "y", ref value));
			Assert.True(formatter.GetXmlTag(reader, "x", ref value));
			Assert.Equal("1", value);
			// Skips the rest of the first A, including the nested A inside junk, up to its closing
			// tag.
			Assert.True(formatter.ReadEndTag(reader, "A", "A", "B"));

			reader.ReadStartElement("B");
			Assert.False(formatter.ReadEndTag(reader, "B", "B", "x"));	// stops at the next <x>
			Assert.True(formatter.GetXmlTag(reader, "x", ref value));
			Assert.Equal("2", value);
		}

		[Fact]
		public void LicenceRefusesMalformedAndForeignKeys()
		{
			SG3License license = new SG3License();
			SG3LicenseType license_type;

			// A key of the wrong length is refused as InvalidLicense.
			Assert.False(license.CheckLicenseString("0123-4567", 4711, out license_type));
			Assert.Equal(SG3LicenseType.InvalidLicense, license_type);
			// A non-hex character is refused.
			Assert.False(license.CheckLicenseString("0123456X-89ABCDEF-01234567-89ABCDEF", 4711, out license_type));
			// Well-formed hex of the full length is still refused for this number.
			Assert.False(license.CheckLicenseString("01234567-89ABCDEF-01234567-89ABCDEF", 4711, out license_type));
			Assert.Equal(SG3LicenseType.InvalidLicense, license_type);
		}
	}
}
