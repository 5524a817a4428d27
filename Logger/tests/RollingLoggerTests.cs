using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Logger;
using Xunit;

namespace Logger.Tests
{
	public class RollingLoggerTests : IDisposable
	{
		/// <summary>
		/// 5 × 1024 × 1024 bytes. Padding a log by this much is what makes the next Write move to
		/// the other file.
		/// </summary>
		private const int MaxSize = 5242880;
		private readonly string _Dir = Path.Combine(Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if(Directory.Exists(_Dir))
				Directory.Delete(_Dir, true);
		}

		// A fresh logger each time: Instance is process-wide and keeps the file it picked.
		private static RollingLogger NewLogger(string saveDirectory)
		{
			// Passing true reaches the non-public constructor, so Instance is bypassed.
			var logger = (RollingLogger)Activator.CreateInstance(typeof(RollingLogger), true);
			logger.SaveDirectory = saveDirectory;
			return logger;
		}

		private static XElement[] Entries(string path)
		{
			// A log file is a run of <log> elements with no single root, so it is wrapped before
			// parsing.
			return XElement.Parse("<all>" + File.ReadAllText(path) + "</all>").Elements("log").ToArray();
		}

		private static string[] Messages(string path)
		{
			return Entries(path).Select(e => e.Descendants("message").Single().Value).ToArray();
		}

		private static string Entry(string time, string message)
		{
			// This has the same shape the logger writes, so a seeded file reads like one of its
			// own. Its time attribute is what picks the newest file on restart.
			return "<log time=\"" + time + "\">\n  <x>\n    <message>" + message + "</message>\n  </x>\n</log>\n";
		}

		private static void PadToMaxSize(string path)
		{
			// Spaces between elements leave the file parseable as XML.
			File.AppendAllText(path, new string(' ', MaxSize));
		}

		[Fact]
		public void WriteAppendsEntryInCreatedFolder()
		{
			var logger = NewLogger(_Dir);
			logger.LogBaseName = "Jig";
			logger.Write("Cls", "Proc", "first");
			logger.Write("Cls", "Proc", "second");

			var entries = Entries(Path.Combine(_Dir, "JigLog.1.log"));
			Assert.Equal(2, entries.Length);
			Assert.Matches(@"^\d{4}-\d\d-\d\dT\d\d:\d\d:\d\dZ$", entries[0].Attribute("time").Value);
			var body = entries[0].Element("Logger.Tests");
			Assert.Equal("Cls Proc", body.Element("event").Value);
			Assert.Equal("first", body.Element("message").Value);
			Assert.Equal("second", entries[1].Element("Logger.Tests").Element("message").Value);
		}

		[Fact]
		public void RollsToOtherFileAtMaxSizeAndRestartsInNewest()
		{
			var log1 = Path.Combine(_Dir, "Log.1.log");
			var log2 = Path.Combine(_Dir, "Log.2.log");
			var logger = NewLogger(_Dir);
			logger.Write("C", "P", "in log1");
			// "stale" is not XML, so Messages(log2) would fail if the roll appended to it instead
			// of starting the file over.
			File.WriteAllText(log2, "stale");
			PadToMaxSize(log1);
			logger.Write("C", "P", "in log2");
			Assert.Equal(new[] { "in log2" }, Messages(log2));
			Assert.DoesNotContain("in log2", File.ReadAllText(log1));

			// A new start goes on in the file whose last entry is newest.
			File.WriteAllText(log1, Entry("2001-01-01T00:00:00Z", "old"));
			File.WriteAllText(log2, Entry("2002-01-01T00:00:00Z", "new"));
			logger = NewLogger(_Dir);
			logger.Write("C", "P", "after restart");
			// Both files are written moments apart. Only the entry times make log2 the newest.
			Assert.Equal(new[] { "new", "after restart" }, Messages(log2));

			// ... and rolls back to log1, which starts over.
			PadToMaxSize(log2);
			logger.Write("C", "P", "back in log1");
			// "old" is gone, so rolling back truncates log1 as well.
			Assert.Equal(new[] { "back in log1" }, Messages(log1));
		}

		[Fact]
		public void EmptySaveDirectoryWritesFirstEntryHereAndBadPathThrowsNothing()
		{
			Directory.CreateDirectory(_Dir);
			var current = Environment.CurrentDirectory;
			try
			{
				// An empty SaveDirectory resolves against the current directory. That is
				// process-wide, so the finally block restores it.
				Environment.CurrentDirectory = _Dir;
				NewLogger(string.Empty).Write("C", "P", "first");
			}
			finally
			{
				Environment.CurrentDirectory = current;
			}
			Assert.Equal(new[] { "first" }, Messages(Path.Combine(_Dir, "Log.1.log")));

			var file = Path.Combine(_Dir, "a-file");
			File.WriteAllText(file, string.Empty);
			// A path below a file cannot be a directory. The test passes only if Write throws
			// nothing.
			NewLogger(Path.Combine(file, "sub")).Write("C", "P", "lost");
		}
	}
}
