/*
 * Builds sorted lists of names for choices. It merges entries from IsKnown's KnownTypes and
 * KnownScopes with the XML files in NorsaViaWindow.InputFolder, and classes each file by its root
 * element's local name: Native, Library, Behavior or External. The list builders rescan the folder
 * on every call and skip files whose FileBroker.Validate result is nonzero. Variables, Functions
 * and FunctionParameters instead open the one file named by a scope string and walk into its
 * Variables, Functions, Bindings or Parameters children. A missing element, attribute or ID throws
 * instead of giving an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Utils
{
	public static class Discover
	{
		/// <summary>
		/// Returns every known type ID plus the name of each valid input file rooted at Native,
		/// with no Declarable filter. Duplicates are kept, so a Native file named like a known type
		/// appears twice.
		/// </summary>
		public static List<string> ReturnTypes()
		{
			List<string> list = new List<string>();
			foreach (XElement XmlKnownType in IsKnown.KnownTypes.Elements())
			{
				list.Add(XmlKnownType.Attribute("ID").Value);
			}
			// Only the top level of the folder is searched, and nothing is cached, so files added
			// since the last call are picked up.
			string[] files = Directory.GetFiles(NorsaViaWindow.InputFolder, "*.xml");
			foreach (string FilePath in files)
			{
				// Files that fail validation are skipped without any error reaching the caller.
				if (FileBroker.Validate(FilePath) == 0)
				{
					XElement xmlDocument = FileBroker.PeekFile(FilePath);
					string localName;
					// Only the root's local name is compared, so an XML namespace on the root does
					// not change its kind.
					if ((localName = xmlDocument.Name.LocalName) != null && localName == "Native")
					{
						list.Add(Path.GetFileNameWithoutExtension(FilePath));
					}
					xmlDocument = null;
				}
			}
			// The default string comparer sorts by the current culture.
			list.Sort();
			return list;
		}

		/// <summary>
		/// Same as ReturnTypes, except that a known type is kept only when its Declarable attribute
		/// is exactly "True". "true" does not count, and a known type without the attribute throws.
		/// </summary>
		public static List<string> Types()
		{
			List<string> list = new List<string>();
			IEnumerable<XElement> enumerable = IsKnown.KnownTypes.Elements().Where(T => T.Attribute("Declarable").Value == "True");
			foreach (XElement current in enumerable)
			{
				list.Add(current.Attribute("ID").Value);
			}
			string[] files = Directory.GetFiles(NorsaViaWindow.InputFolder, "*.xml");
			foreach (string FilePath in files)
			{
				if (FileBroker.Validate(FilePath) == 0)
				{
					XElement xmlDocument = FileBroker.PeekFile(FilePath);
					string localName;
					if ((localName = xmlDocument.Name.LocalName) != null && localName == "Native")
					{
						list.Add(Path.GetFileNameWithoutExtension(FilePath));
					}
					xmlDocument = null;
				}
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Only known types are used here, with no folder scan.
		/// </summary>
		public static List<string> ValueTypes()
		{
			List<string> list = new List<string>();
			IEnumerable<XElement> enumerable = IsKnown.KnownTypes.Elements().Where(T => T.Attribute("ValueType").Value == "True");
			foreach (XElement current in enumerable)
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Like ValueTypes, but filtered on the ConstantType attribute.
		/// </summary>
		public static List<string> ConstantTypes()
		{
			List<string> list = new List<string>();
			IEnumerable<XElement> enumerable = IsKnown.KnownTypes.Elements().Where(T => T.Attribute("ConstantType").Value == "True");
			foreach (XElement current in enumerable)
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Offers "( Local )" only when InFunction is set, and "( Global )" always. It then lists
		/// every valid External file and every Library file except the one named by Scope.
		/// </summary>
		public static List<string> VariableScopes(string Scope, bool InFunction)
		{
			List<string> list = new List<string>();
			if (InFunction)
			{
				list.Add("( Local )");
			}
			list.Add("( Global )");
			string[] files = Directory.GetFiles(NorsaViaWindow.InputFolder, "*.xml");
			foreach (string FilePath in files)
			{
				if (FileBroker.Validate(FilePath) == 0)
				{
					XElement xmlDocument = FileBroker.PeekFile(FilePath);
					string localName;
					if ((localName = xmlDocument.Name.LocalName) != null)
					{
						if (localName == "External")
						{
							list.Add(Path.GetFileNameWithoutExtension(FilePath));
							continue;
						}
						if (!(localName == "Library"))
						{
							continue;
						}
						string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(FilePath);
						// The Library named by Scope is left out, but an External file with that
						// same name is still listed.
						if (fileNameWithoutExtension != Scope)
						{
							list.Add(fileNameWithoutExtension);
						}
					}
				}
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Builds these entries: "( Global )"; each known scope ID in braces; each known type with
		/// Scope="True" as "{ ID Functions }"; each Native file as "{ name Functions }"; Library
		/// files other than Scope, bare; and External files, bare. It adds "( View )" only when a
		/// Behavior file's name equals Scope. Example: Scope "Door" with Door.xml rooted at
		/// Behavior and Lib.xml rooted at Library adds "( View )" and "Lib".
		/// </summary>
		public static List<string> FunctionScopes(string Scope)
		{
			List<string> list = new List<string>();
			list.Add("( Global )");
			foreach (XElement current in IsKnown.KnownScopes.Elements())
			{
				// Known scopes get braces but no " Functions" suffix.
				list.Add("{ " + current.Attribute("ID").Value + " }");
			}
			IEnumerable<XElement> enumerable = IsKnown.KnownTypes.Elements().Where(T => T.Attribute("Scope").Value == "True");
			foreach (XElement current in enumerable)
			{
				list.Add("{ " + current.Attribute("ID").Value + " Functions }");
			}
			string[] files = Directory.GetFiles(NorsaViaWindow.InputFolder, "*.xml");
			foreach (string FilePath in files)
			{
				if (FileBroker.Validate(FilePath) == 0)
				{
					XElement xmlDocument = FileBroker.PeekFile(FilePath);
					string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(FilePath);
					string localName;
					if ((localName = xmlDocument.Name.LocalName) != null)
					{
						if (localName == "Native")
						{
							list.Add("{ " + fileNameWithoutExtension + " Functions }");
							continue;
						}
						if (localName == "Library")
						{
							if (fileNameWithoutExtension != Scope)
							{
								list.Add(fileNameWithoutExtension);
							}
							continue;
						}
						if (localName == "Behavior")
						{
							if (fileNameWithoutExtension == Scope)
							{
								list.Add("( View )");
							}
							continue;
						}
						if (localName == "External")
						{
							list.Add(fileNameWithoutExtension);
						}
					}
				}
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// An empty Scope means the variables come from the function FunctionContext inside the
		/// ScopeContext file. Any other Scope names a file whose top-level Variables are listed.
		/// Paths are built with a hard-coded backslash separator.
		/// </summary>
		public static List<string> Variables(string ScopeContext, string FunctionContext, string Scope)
		{
			List<string> result;
			if (Scope == "")
			{
				XElement xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + ScopeContext + ".xml");
				// The name "Initialization" is routed to the Initialization block, so it is never
				// looked up among the Functions children.
				if (FunctionContext == "Initialization")
				{
					result = Discover.GetInitializationFunctionVariables(xmlScope);
				}
				else
				{
					result = Discover.GetFunctionParametersAndVariables(xmlScope, FunctionContext);
				}
			}
			else
			{
				XElement xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + Scope + ".xml");
				result = Discover.GetElementVariables(xmlScope);
			}
			return result;
		}

		/// <summary>
		/// Only Behavior, Library and External roots are accepted. Other roots throw
		/// ArgumentOutOfRangeException, and a root without a Variables child throws on the null
		/// element.
		/// </summary>
		private static List<string> GetElementVariables(XElement Scope)
		{
			List<string> list = new List<string>();
			IEnumerable<XElement> enumerable;
			switch (Scope.Name.LocalName)
			{
				case "Behavior":
				case "Library":
				case "External":
					enumerable = Scope.Element("Variables").Elements();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			foreach (XElement current in enumerable)
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// External roots are rejected here because only Behavior and Library are read as having an
		/// Initialization block.
		/// </summary>
		private static List<string> GetInitializationFunctionVariables(XElement Scope)
		{
			List<string> list = new List<string>();
			IEnumerable<XElement> enumerable;
			switch (Scope.Name.LocalName)
			{
				case "Behavior":
				case "Library":
					enumerable = Scope.Element("Initialization").Element("Variables").Elements();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			foreach (XElement current in enumerable)
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// First throws InvalidOperationException when no function has the given ID.
		/// </summary>
		private static List<string> GetFunctionParametersAndVariables(XElement Scope, string Function)
		{
			List<string> list = new List<string>();
			XElement xmlFunction;
			IEnumerable<XElement> enumerable;
			switch (Scope.Name.LocalName)
			{
				case "Behavior":
				case "Library":
					xmlFunction = Scope.Element("Functions").Elements().First(E => E.Attribute("ID").Value == Function);
					// XElement does not override equality, so Union compares nodes by reference. A
					// variable and a parameter that share an ID are therefore both listed.
					enumerable = xmlFunction.Element("Variables").Elements().Union(xmlFunction.Element("Parameters").Elements());
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			foreach (XElement current in enumerable)
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// A scope ending in " Functions" is first tried as a known scope. If it is not one, the
		/// suffix is cut off to get a file name; for example, "Door Functions" reads Door.xml.
		/// "View" reads the Bindings of the ScopeContext file, and any other value is used directly
		/// as a file name.
		/// </summary>
		public static List<string> Functions(string ScopeContext, string Scope)
		{
			bool SearchInBindings;
			XElement xmlScope;
			if (Scope.EndsWith(" Functions"))
			{
				if (IsKnown.Scope(Scope))
				{
					return Discover.GetKnownScopeFunctions(Scope);
				}
				// Only the " Functions" suffix is cut off, so a file whose own name contains it keeps
				// its path.
				xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + Scope.Substring(0, Scope.Length - " Functions".Length) + ".xml");
				SearchInBindings = false;
			}
			else if (Scope == "View")
			{
				xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + ScopeContext + ".xml");
				SearchInBindings = true;
			}
			else
			{
				xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + Scope + ".xml");
				SearchInBindings = false;
			}
			return Discover.GetElementFunctions(xmlScope, SearchInBindings);
		}

		/// <summary>
		/// A known scope matches when its ID equals the whole Scope string, suffix included.
		/// Otherwise the code falls back to a known type whose ID plus " Functions" equals Scope
		/// and whose Scope attribute is "True". First throws if neither matches. Each child of the
		/// matched element is a function, named by its ID.
		/// </summary>
		private static List<string> GetKnownScopeFunctions(string Scope)
		{
			XElement xmlScope = (from S in IsKnown.KnownScopes.Elements()
			where S.Attribute("ID").Value == Scope
			select S).FirstOrDefault<XElement>() ?? (from T in IsKnown.KnownTypes.Elements()
			where T.Attribute("ID").Value + " Functions" == Scope && T.Attribute("Scope").Value == "True"
			select T).First<XElement>();
			List<string> list = new List<string>();
			foreach (XElement current in xmlScope.Elements())
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Behavior roots list Bindings or Functions depending on the flag, Native roots list their
		/// direct children, and Library and External roots list their Functions children.
		/// </summary>
		private static List<string> GetElementFunctions(XElement Scope, bool SearchInBindings)
		{
			List<string> list = new List<string>();
			IEnumerable<XElement> elements;
			switch (Scope.Name.LocalName)
			{
				case "Behavior":
					elements = (SearchInBindings ? Scope.Element("Bindings").Elements() : Scope.Element("Functions").Elements());
					break;
				case "Native":
					elements = Scope.Elements();
					break;
				case "Library":
				case "External":
					elements = Scope.Element("Functions").Elements();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			foreach (XElement current in elements)
			{
				list.Add(current.Attribute("ID").Value);
			}
			list.Sort();
			return list;
		}

		/// <summary>
		/// Uses the same scope dispatch as Functions. For a file-backed "X Functions" scope, the
		/// pair (X, X) is put first as a self parameter whose type is X. For example, "Vector
		/// Functions" not known as a scope yields ("Vector", "Vector") followed by the parameters
		/// from Vector.xml. "View" and plain file scopes get no self entry.
		/// </summary>
		public static List<StringPair> FunctionParameters(string ScopeContext, string Scope, string Function)
		{
			bool SearchInBindings;
			XElement xmlScope;
			string SelfParam = null;
			if (Scope.EndsWith(" Functions"))
			{
				if (IsKnown.Scope(Scope))
				{
					return Discover.GetKnownScopeFunctionParameters(Scope, Function);
				}
				SelfParam = Scope.Substring(0, Scope.Length - " Functions".Length);
				xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + SelfParam + ".xml");
				SearchInBindings = false;
			}
			else if (Scope == "View")
			{
				xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + ScopeContext + ".xml");
				SearchInBindings = true;
			}
			else
			{
				xmlScope = FileBroker.PeekFile(NorsaViaWindow.InputFolder + "\\" + Scope + ".xml");
				SearchInBindings = false;
			}
			List<StringPair> list = Discover.GetElementFunctionParameters(xmlScope, Function, SearchInBindings);
			if (SelfParam != null)
			{
				list.Insert(0, new StringPair(SelfParam, SelfParam));
			}
			return list;
		}

		/// <summary>
		/// Scopes found in KnownScopes get no self parameter. Those found through KnownTypes get
		/// the type ID as self, which matches the file-backed case in FunctionParameters. The
		/// function element's direct children are its parameters.
		/// </summary>
		private static List<StringPair> GetKnownScopeFunctionParameters(string Scope, string Function)
		{
			string SelfParam = null;
			XElement xmlScope = (from S in IsKnown.KnownScopes.Elements()
			where S.Attribute("ID").Value == Scope
			select S).FirstOrDefault<XElement>();
			if (xmlScope == null)
			{
				xmlScope = (from T in IsKnown.KnownTypes.Elements()
				where T.Attribute("ID").Value + " Functions" == Scope && T.Attribute("Scope").Value == "True"
				select T).First<XElement>();
				SelfParam = xmlScope.Attribute("ID").Value;
			}
			IEnumerable<XElement> enumerable = xmlScope.Elements().First(M => M.Attribute("ID").Value == Function).Elements();
			List<StringPair> list = new List<StringPair>();
			if (SelfParam != null)
			{
				list.Add(new StringPair(SelfParam, SelfParam));
			}
			foreach (XElement current in enumerable)
			{
				list.Add(new StringPair(current.Attribute("ID").Value, current.Attribute("Type").Value));
			}
			return list;
		}

		/// <summary>
		/// Where parameters sit depends on the root. Behavior bindings, Native functions and
		/// External functions hold them as direct children, while Behavior and Library functions
		/// nest them under a Parameters element.
		/// </summary>
		private static List<StringPair> GetElementFunctionParameters(XElement Scope, string Function, bool SearchInBindings)
		{
			IEnumerable<XElement> enumerable;
			switch (Scope.Name.LocalName)
			{
				case "Behavior":
					if (SearchInBindings)
					{
						enumerable = Scope.Element("Bindings").Elements().First(F => F.Attribute("ID").Value == Function).Elements();
					}
					else
					{
						enumerable = Scope.Element("Functions").Elements().First(F => F.Attribute("ID").Value == Function).Element("Parameters").Elements();
					}
					break;
				case "Native":
					enumerable = Scope.Elements().First(F => F.Attribute("ID").Value == Function).Elements();
					break;
				case "Library":
					enumerable = Scope.Element("Functions").Elements().First(F => F.Attribute("ID").Value == Function).Element("Parameters").Elements();
					break;
				case "External":
					enumerable = Scope.Element("Functions").Elements().First(F => F.Attribute("ID").Value == Function).Elements();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
			List<StringPair> list = new List<StringPair>();
			foreach (XElement current in enumerable)
			{
				// Each pair is (ID, Type), kept in document order without sorting. A parameter
				// lacking either attribute throws.
				list.Add(new StringPair(current.Attribute("ID").Value, current.Attribute("Type").Value));
			}
			return list;
		}
	}
}
