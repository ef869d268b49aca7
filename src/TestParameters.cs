/*
 * Holds the data of a test run: logins, applications with their loose XML attributes, aliases
 * filtered by profile, and parsed script parameters. Applications and aliases are plain
 * XML-serializable objects kept in typed collections. TestApplicationList indexes applications by
 * name, and TestAliasList narrows its aliases to one profile in place. MainParameter splits a
 * command string into a main value and a parenthesized argument. Parameter parses a 'name = value'
 * or 'name != value' script line into a name, an optional array index, the comparison kind and a
 * comma-separated value list with single-quote escaping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.ComponentModel;
using System.ServiceProcess;

namespace DevExpress.EasyTest.Framework {
	[Serializable]
	public class TestLogin {
		string userID;
		string password;
		public TestLogin(string userID, string password) {
			this.userID = userID;
			this.password = password;
		}
		public TestLogin() { }
		[XmlAttribute]
		public string UserID {
			get { return userID; }
			set { userID = value; }
		}
		[XmlAttribute]
		public string Password {
			get { return password; }
			set { password = value; }
		}
	}
	[Serializable]
	public class ApplicationLogin : TestLogin {
		string databaseName;
		public string DatabaseName {
			get { return databaseName; }
			set { databaseName = value; }
		}
	}
	[Serializable]
	public class TestApplication {
		string name;
		string adapterFileName;
		bool ignored;
		/// <summary>
		/// Filled by the four-argument constructor, or built lazily from AdditionalAttributes by
		/// FindParamValue. StringDictionary lowercases keys, so lookups ignore case.
		/// </summary>
		StringDictionary attributes;
		XmlAttribute[] additionalAttributes;
		[XmlAttribute]
		public string Name {
			get { return name; }
			set { name = value; }
		}
		[XmlAttribute]
		public string AdapterFileName {
			get { return adapterFileName; }
			set { adapterFileName = value; }
		}
		[XmlAttribute]
		public bool Ignored {
			get { return ignored; }
			set { ignored = value; }
		}
		public TestApplication() { }
		/// <summary>
		/// Each path and each argument string is stored under two keys (FileName and PhysicalPath,
		/// Arguments and Url), so either name reads the same value.
		/// </summary>
		public TestApplication(string appName, string fileName, string argumentsOrUrl, string adapterFileName)
			: this() {
			Name = appName;
			attributes = new StringDictionary();
			attributes["FileName"] = fileName;
			attributes["PhysicalPath"] = fileName;
			attributes["Arguments"] = argumentsOrUrl;
			attributes["Url"] = argumentsOrUrl;
			AdapterFileName = adapterFileName;
		}
		/// <summary>
		/// Receives every XML attribute not mapped to a property during deserialization;
		/// FindParamValue later copies them into the attribute dictionary.
		/// </summary>
		[XmlAnyAttribute, EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public XmlAttribute[] AdditionalAttributes {
			get { return additionalAttributes; }
			set { additionalAttributes = value; }
		}
		public void AddParam(string name, string value) {
			// Called first so that on a deserialized instance the dictionary exists and already
			// holds the XML attributes; without it the indexer below would hit a null dictionary.
			FindParamValue(name);
			attributes[name] = value;
		}
		/// <summary>
		/// Unlike FindParamValue, this throws EasyTestException for an absent name. A key that is
		/// present with a null value still returns null.
		/// </summary>
		public string GetParamValue(string name) {
			String result = FindParamValue(name);
			if(!attributes.ContainsKey(name))
				throw new EasyTestException(string.Format("Cannot retrieve the '{0}' attribute's value for the '{1}' application", 
					name, Name));
			return result;
		}
		/// <summary>
		/// On first use after deserialization, copies AdditionalAttributes in under lowercased
		/// names; a null array gives an empty dictionary. Unknown names return null.
		/// </summary>
		public string FindParamValue(string name) {
			if(attributes == null) {
				attributes = new StringDictionary();
				foreach(XmlAttribute attr in additionalAttributes ?? new XmlAttribute[0])
					attributes[attr.Name.ToLower()] = attr.Value;
			}
			if(attributes != null)
				return attributes[name];
			return null;
		}
	}
	/// <summary>
	/// Keeps each application twice: in the list for index access and in a hashtable keyed by its
	/// case-sensitive name.
	/// </summary>
	public class TestApplicationList : CollectionBase {
		private Hashtable hash = new Hashtable();
		public TestApplication this[int index] {
			get { return (TestApplication)List[index]; }
		}
		public TestApplication this[string appName] {
			get {
				TestApplication app = (TestApplication)hash[appName];
				if(app == null)
					throw new Exception(string.Format("Application '{0}' not defined within configuration file", appName));
				return app;
			}
		}
		public void Add(TestApplication app) {
			// Hashtable.Add throws on a duplicate or null name before the list is touched, so the
			// two stores stay in step.
			hash.Add(app.Name, app);
			base.List.Add(app);
		}
	}

	public class TestAlias {
		private string name;
		private string aliasValue;
		private string profileName;

		[XmlAttribute]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}
		[XmlAttribute]
		public string Value
		{
			get { return aliasValue; }
			set { aliasValue = value; }
		}
		[XmlAttribute]
		public string ProfileName
		{
			get { return profileName; }
			set { profileName = value; }
		}
		public override string ToString() {
			return string.Format("Name: {0}, Value: {1}, ProfileName: {2}", Name, Value, ProfileName);
		}
	}
	public class ProfileValues : CollectionBase
	{
		public void Add(ProfileValue item)
		{
			InnerList.Add(item);
		}

		public ProfileValue this[int item]
		{
			get { return (ProfileValue)InnerList[item]; }
		}
	}
	
	public class ProfileValue
	{
		private string profileName;
		private string aliasValue;

		[XmlAttribute]
		public string ProfileName
		{
			get { return profileName; }
			set { profileName = value; }
		}
		[XmlAttribute]
		public string Value
		{
			get { return aliasValue; }
			set { aliasValue = value; }
		}
	}

	public class TestAliasList : CollectionBase {
		/// <summary>
		/// Keeps the aliases of the given profile, plus the profile-less aliases that this profile
		/// does not override. Example: A(no profile)=1, A(dev)=2, B(no profile)=3, C(prod)=4 with
		/// "dev" leaves A=2 and B=3.
		/// </summary>
		public void SetProfile(string profileName)
		{
			Hashtable profileAliasNames = new Hashtable();
			foreach(TestAlias alias in InnerList)
				if(alias.ProfileName == profileName)
					profileAliasNames[alias.Name] = alias;
			// A snapshot is needed because InnerList is cleared and refilled. Order is preserved,
			// and aliases of other profiles are removed for good.
			ArrayList aliases = new ArrayList(InnerList);
			InnerList.Clear();
			foreach(TestAlias alias in aliases)
				if(alias.ProfileName == profileName || (string.IsNullOrEmpty(alias.ProfileName) && !profileAliasNames.ContainsKey(alias.Name)))
					InnerList.Add(alias);
		}

		public TestAlias this[int index] {
			get { return (TestAlias)InnerList[index]; }
		}
		public void Add(TestAlias alias) {
			InnerList.Add(alias);
		}
	}

	[Serializable]
	public class MainParameter {
        protected string paramValue;
        private string argument;
        /// <summary>
        /// Skips the first whitespace-delimited token and takes the text after it, up to '(', '|'
        /// or a line break. Example: "Action Save (x)" gives "Save". With no match it returns an
        /// empty string.
        /// </summary>
        protected string GetMethodParameter(string parameterStr)
        {
            Regex re = new Regex(@"([^\s]+)\s(?<Parameter>[^\(|\n]+)");
            Match match = re.Match(parameterStr);
            return match.Groups["Parameter"].ToString().Trim();
        }
        /// <summary>
        /// Returns the text between the first '(' and the last ')', so "Run (a(b))" gives "a(b)".
        /// "()" gives an empty string, and missing or reversed brackets give null.
        /// </summary>
        protected string GetMethodExtraParameter(string parameterStr)
        {
            int openIndex = parameterStr.IndexOf('(');
            int closeIndex = parameterStr.LastIndexOf(')');
            if (openIndex > -1 && closeIndex > openIndex)
                return parameterStr.Substring(openIndex + 1, closeIndex - openIndex - 1);
            return null;
        }
        public MainParameter() { }
        public MainParameter(string paramValue)
        {
            this.paramValue = paramValue;
        }
        /// <summary>
        /// Value and Argument are both taken from the first string.
        /// </summary>
        public MainParameter(string paramValue, string argument) {
            this.paramValue = GetMethodParameter(paramValue);
            this.argument = GetMethodExtraParameter(paramValue);
		}


		public string Value {
			get { return paramValue; }
            set { paramValue = value; } 
		}
        public string Argument
        {
            get { return argument; }
            set { argument = value; }
        }
	}

	[Serializable]
	public class Parameter {
		string name;
		bool isEqual;
		PositionInScript positionInScript;
		bool isArray;
		int index;

		protected string initParamValue;
		protected string paramValue;
		
        /// <summary>
        /// Needs whitespace before the name and on both sides of the operator. The value runs to
        /// the end of the line, and the name may not contain operator characters.
        /// </summary>
        static string RegExString(string delimiter) {
            return @"\s(?<ParameterName>[^" + delimiter + @"]+)\s(" + delimiter + @")\s(?<ParameterValue>[^\n]+)";
		}
        static public bool IsValid(string line) {
            // Accepts either '!=' or '=' as the operator.
            Regex re = new Regex(RegExString(@"\!\=|\="), RegexOptions.Singleline | RegexOptions.Multiline);
			Match match = re.Match(line);
			return match.Success;
		}
		public Parameter(string line, PositionInScript position) {
			positionInScript = position;
			Parse(line);
		}
		public Parameter(string name, string paramValue, bool isEqual, PositionInScript position) {
			this.name = name;
			this.paramValue = paramValue;
			this.isEqual = isEqual;
			positionInScript = position;
		}
		/// <summary>
		/// Turns "Rows[2]" into the name "Rows" with index 2. If the brackets do not hold a
		/// parseable int, as in "Rows[x]" or "Rows[]", the name is left whole and IsArray stays
		/// false.
		/// </summary>
		private void ExtractIndex() {
			int indexStart = name.LastIndexOf('[');
			if(indexStart != -1 && name[name.Length - 1] == ']') {
				try {
					index = int.Parse(name.Substring(indexStart + 1, name.Length - indexStart - 2));
					isArray = true;
					name = name.Substring(0, indexStart);
				} catch(Exception) {
					isArray = false;
				}
			}
		}
		/// <summary>
		/// Throws ParserException carrying the script position when the line has no operator form.
		/// </summary>
		private void Parse(string line) {
            if (Parameter.IsValid(line)) {
                Regex re = new Regex(RegExString(@"\!\=|\="), RegexOptions.Singleline | RegexOptions.Multiline);
				Match match = re.Match(line);
				name = match.Groups["ParameterName"].ToString().Trim();
				ExtractIndex(); 
				initParamValue = match.Groups["ParameterValue"].ToString().Trim();
				paramValue = initParamValue;
				// If there is a single item, Value becomes its unquoted form. With several items,
				// Value keeps the whole text, with escaped line breaks expanded.
				string[] valueArray = ParseValue();
				if(valueArray.Length == 1)
					paramValue = valueArray[0];
				// Retries with '=' only, so IsEqual is true for ' = ' lines and false for ' != '
				// lines.
				re = new Regex(RegExString(@"\="), RegexOptions.Singleline | RegexOptions.Multiline);
				match = re.Match(line);
				isEqual = match.Success;
			} else {
				throw new ParserException("Invalid parameter string", positionInScript);
			}
		}

		enum ParserState { WaitForValue, Value, QuotedValue, EndQuotedValue };

		/// <summary>
		/// Strips the enclosing single quotes, then unescapes \\ before \'. Example: 'it\'s'
		/// becomes it's. Unquoted non-empty text is unescaped too.
		/// </summary>
		string ExtractQuotedValue(string value) {
			string paramValue = value;
			if(!string.IsNullOrEmpty(value)) {
				if(value.Length > 1 && value[0] == '\'' && value[value.Length - 1] == '\'')
					paramValue = value.Substring(1, value.Length - 2);
                paramValue = paramValue.Replace(@"\\", @"\");
                paramValue = paramValue.Replace(@"\'", @"'");
			}
			return paramValue;
		}
		public string Name {
			get { return name; }
		}
		public bool IsArray {
			get { return isArray; }
		}
		public int Index {
			get { return index; }
		}
		public PositionInScript PositionInScript {
			get { return positionInScript; }
		}
		/// <summary>
		/// Splits the raw value on commas outside single quotes. Example: "'a,b', c" gives ["a,b",
		/// "c"]. It needs initParamValue, which only the line-parsing constructor sets, and it
		/// overwrites Value as a side effect.
		/// </summary>
		public string[] ParseValue() {
			List<string> list = new List<string>();
			string temp = "";
			bool isQuoted = false;
			// Turns the literal four characters \r\n into a real line break before splitting.
			Value = initParamValue.Replace("\\r\\n", "\r\n");
			ParserState parserState = ParserState.WaitForValue;
			for(int i = 0; i < Value.Length; i++) {
				switch(parserState) {
					case ParserState.WaitForValue: {
						switch(Value[i]) {
							case '\'':
								parserState = ParserState.QuotedValue;
								temp += Value[i];
								break;
							case ',':
								// A comma with no pending value records an empty item, so ",x"
								// gives ["", "x"].
								list.Add("");
								break;
							default:
								if(char.IsWhiteSpace(Value[i]))
									continue;
								parserState = ParserState.Value;
								temp += Value[i];
								break;
						}
						break;
					}
					case ParserState.Value: {
						if(Value[i] == ',') {
							parserState = ParserState.WaitForValue;
							list.Add(temp.Trim());
							temp = "";
						} else
							temp += Value[i];
						break;
					}
					case ParserState.QuotedValue: {
						switch(Value[i]) {
							case '\'': {
								// A quote that is not preceded by an escaping backslash closes the
								// quoted text.
								if(!isQuoted)
									parserState = ParserState.EndQuotedValue;
								temp += Value[i];
								isQuoted = false;
								break;
							}
							case '\\': {
								// Toggling makes \\ cancel out, so in 'a\\' the final quote still
								// closes.
								isQuoted = !isQuoted;
								temp += Value[i];
								break;
							}
							default:
								temp += Value[i];
								isQuoted = false;
								break;
						}
						break;
					}
					// After a closing quote, a comma yields the unquoted item. Any other
					// non-whitespace character turns the whole item into a plain value kept
					// verbatim.
					default: {
						if(Value[i] == ',') {
							parserState = ParserState.WaitForValue;
							list.Add(ExtractQuotedValue(temp.Trim()));
							temp = "";
						} else {
							if(!char.IsWhiteSpace(Value[i]))
								parserState = ParserState.Value;
							temp += Value[i];
						}
						break;
					}
				}
			}
			// Flushes the last item. An unterminated quote is kept raw, and empty input or a
			// trailing comma adds a final empty item.
			switch(parserState) {
				case ParserState.Value: {
					list.Add(temp.Trim());
					break;
				}
				case ParserState.QuotedValue: {
					list.Add(temp.Trim());
					break;
				}
				case ParserState.EndQuotedValue: {
					list.Add(ExtractQuotedValue(temp.Trim()));
					break;
				}
				case ParserState.WaitForValue: {
					list.Add("");
					break;
				}
			}
			return list.ToArray();
		}
		public bool IsEqual {
			get { return isEqual; }
		}
		public string Value {
			get { return paramValue; }
			set { paramValue = value; }
		}
	}
}
