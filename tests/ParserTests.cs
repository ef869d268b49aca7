/*
 * Unit tests of parsing: they cover how Parameter and MainParameter split script lines, how config
 * XML maps to applications, how SetProfile filters aliases, and how GetIndex treats indexes for
 * plain and parametrized commands. Each test builds its objects directly, with no script file and
 * no application.
 */
using System.IO;
using System.Xml.Serialization;
using DevExpress.EasyTest.Framework;
using DevExpress.EasyTest.Framework.Commands;
using Xunit;

namespace DevExpress.EasyTest.Framework.Tests {
	public class ParserTests {
		static PositionInScript position = new PositionInScript("test.ets", 7);

		[Fact]
		public void ParameterSplitsQuotedAndEscapedValues() {
			// Expected: commas split values, single quotes keep a comma inside a value, \' gives a
			// literal quote, and a trailing comma gives an empty last value.
			Parameter parameter = new Parameter(@" Values = a, 'b, c', 'it\'s', ", position);
			Assert.Equal(new[] { "a", "b, c", "it's", "" }, parameter.ParseValue());
		}
		[Fact]
		public void ParameterReadsArrayIndexAndNotEqual() {
			// Expected: name Cell, an array index of 2 as written, IsEqual false for !=, and value
			// x.
			Parameter parameter = new Parameter(" Cell[2] != x", position);
			Assert.Equal("Cell", parameter.Name);
			Assert.True(parameter.IsArray);
			Assert.Equal(2, parameter.Index);
			Assert.False(parameter.IsEqual);
			Assert.Equal("x", parameter.Value);
		}
		[Fact]
		public void ParameterWithoutEqualSignNamesItsLine() {
			ParserException e = Assert.Throws<ParserException>(() => new Parameter(" Value x", position));
			Assert.Contains("test.ets, line 7", e.Message);
		}
		[Fact]
		public void MainParameterSplitsValueAndArgument() {
			// The word after the signature is expected as Value and the text in parentheses as
			// Argument.
			MainParameter parameter = new MainParameter("*Action Save(arg)", null);
			Assert.Equal("Save", parameter.Value);
			Assert.Equal("arg", parameter.Argument);
		}
		[Fact]
		public void ApplicationsComeFromConfig() {
			// Missing attributes are expected not to fail at load. GetParamValue is expected to
			// throw EasyTestException for an absent value, FindParamValue to return added params,
			// and an unknown application name to throw in the indexer.
			Options options = (Options)new XmlSerializer(typeof(Options)).Deserialize(new StringReader(
				"<Options><Applications><Application Name='App' FileName='App.exe' AdapterFileName='Adapter.dll' /><Application Name='Bare' /></Applications></Options>"));
			TestApplication application = options.Applications["App"];
			application.AddParam("Arguments", "-x");
			Assert.Equal("-x", application.FindParamValue("Arguments"));
			Assert.Equal("Adapter.dll", application.AdapterFileName);
			Assert.Equal("App.exe", application.GetParamValue("FileName"));
			Assert.Throws<EasyTestException>(() => application.GetParamValue("Url"));
			Assert.Throws<EasyTestException>(() => options.Applications["Bare"].GetParamValue("FileName"));
			Assert.ThrowsAny<System.Exception>(() => options.Applications["Other"]);
		}
		[Fact]
		public void SetProfilePrefersTheProfileAndDropsOthers() {
			TestAliasList aliases = new TestAliasList();
			// Each entry is name, value and profile. With profile Other, A=2 is expected to
			// replace the profile-less A=1, B=3 to stay and C of profile Third to be dropped,
			// which leaves two aliases in that order.
			foreach(string[] alias in new[] { new[] { "A", "1", null }, new[] { "A", "2", "Other" }, new[] { "B", "3", null }, new[] { "C", "4", "Third" } })
				aliases.Add(new TestAlias { Name = alias[0], Value = alias[1], ProfileName = alias[2] });
			aliases.SetProfile("Other");
			Assert.Equal(2, aliases.Count);
			Assert.Equal("2", aliases[0].Value);
			Assert.Equal("3", aliases[1].Value);
		}

		/// <summary>
		/// Both helpers store GetIndex's result in a public field for the test to read; Execute
		/// ignores the adapter, so null is passed.
		/// </summary>
		class IndexCommand : TestControlCreatorCommand {
			public int Index;
			public override void Execute(IEasyTestCommandAdapter adapter) {
				Index = GetIndex(Parameters[0]);
			}
		}
		class ParametrizedIndexCommand : TestControlCreatorParametrizedCommand {
			public int Index;
			public override void Execute(IEasyTestCommandAdapter adapter) {
				Index = GetIndex(Parameters[0]);
			}
		}
		[Fact]
		public void ParametrizedCommandKeepsIndexAsWritten() {
			IndexCommand command = new IndexCommand();
			ParametrizedIndexCommand parametrizedCommand = new ParametrizedIndexCommand();
			command.Parameters.Add(new Parameter(" Name[2] = x", position));
			parametrizedCommand.Parameters.Add(new Parameter(" Name[2] = x", position));
			command.Execute(null);
			parametrizedCommand.Execute(null);
			// For Name[2] the plain command is expected to give 1 (zero-based) and the
			// parametrized command to keep 2.
			Assert.Equal(1, command.Index);
			Assert.Equal(2, parametrizedCommand.Index);
		}
	}
}
