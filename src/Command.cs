/*
 * Base for script commands: the parser sets MainParameter and PositionInScript and appends
 * Parameters, then Execute acts through a command adapter. CommandCollection keeps commands in the
 * order they were added.
 */
using System.Collections;
using System.Collections.Generic;

namespace DevExpress.EasyTest.Framework {
	public abstract class Command {
		MainParameter mainParameter;
		List<Parameter> parameters = new List<Parameter>();
		PositionInScript positionInScript;
		public MainParameter MainParameter {
			get { return mainParameter; }
			set { mainParameter = value; }
		}
		public List<Parameter> Parameters {
			get { return parameters; }
		}
		public PositionInScript PositionInScript {
			get { return positionInScript; }
			set { positionInScript = value; }
		}
		protected virtual bool NeedToNormalizeIndex() {
			return true;
		}
		/// <summary>
		/// Turns a written index into a zero-based one unless a subclass makes NeedToNormalizeIndex
		/// return false: Name[2] gives 1 by default.
		/// </summary>
		protected int GetIndex(Parameter parameter) {
			return NeedToNormalizeIndex() ? parameter.Index - 1 : parameter.Index;
		}
		public abstract void Execute(IEasyTestCommandAdapter adapter);
	}
	public class CommandCollection : CollectionBase {
		public Command this[int index] {
			get { return (Command)List[index]; }
		}
		public void Add(Command command) {
			List.Add(command);
		}
	}
}
