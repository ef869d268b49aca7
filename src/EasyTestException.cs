using System;

namespace DevExpress.EasyTest.Framework {
	[Serializable]
	public class PositionInScript {
		string fileName;
		int lineNumber;
		public PositionInScript(string fileName, int lineNumber) {
			this.fileName = fileName;
			this.lineNumber = lineNumber;
		}
		public string FileName {
			get { return fileName; }
		}
		public int LineNumber {
			get { return lineNumber; }
		}
		public override string ToString() {
			return string.Format("{0}, line {1}", fileName, lineNumber);
		}
	}
	public class EasyTestException : Exception {
		public EasyTestException(string message) : base(message) { }
	}
	public class ParserException : EasyTestException {
		public ParserException(string message, PositionInScript position)
			: base(string.Format("{0} ({1})", message, position)) { }
	}
}
