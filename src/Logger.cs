/*
 * Keeps results in static, process-wide state: each run adds a LogTest to the shared LogTests, and
 * Save writes all of them to TestsLog.xml under LogPath. The XML has a Tests root with one Test
 * element per result, each holding attributes; Load reads it back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace DevExpress.EasyTest.Framework {
	public class LogTest {
		[XmlAttribute]
		public string Name { get; set; }
		[XmlAttribute]
		public string Result { get; set; }
		[XmlAttribute]
		public string Error { get; set; }
		[XmlAttribute]
		public string ApplicationView { get; set; }
	}
	[XmlRoot("Tests")]
	public class LogTests {
		List<LogTest> tests = new List<LogTest>();
		[XmlElement("Test")]
		public List<LogTest> Tests {
			get { return tests; }
		}
		public static LogTests Load(string xml) {
			return (LogTests)new XmlSerializer(typeof(LogTests)).Deserialize(new StringReader(xml));
		}
	}
	public static class Logger {
		/// <summary>
		/// Read from the current directory when the class is first used, so later changes of the
		/// current directory do not move the log; set LogPath instead.
		/// </summary>
		static string logPath = Environment.CurrentDirectory;
		static LogTests logTests = new LogTests();
		public static string LogPath {
			get { return logPath; }
			set { logPath = value; }
		}
		public static LogTests LogTests {
			get { return logTests; }
		}
		public static void Save() {
			// The file is overwritten, not appended, so it holds exactly the results in memory at
			// the time of the call.
			using(StreamWriter writer = new StreamWriter(Path.Combine(LogPath, "TestsLog.xml")))
				new XmlSerializer(typeof(LogTests)).Serialize(writer, LogTests);
		}
		public static void AddMessage(string message) {
			Console.WriteLine(message);
		}
	}
}
