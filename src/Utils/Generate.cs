using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Utils
{
	/// <summary>
	/// Generates the builds of a project: gathers what Validate and the translators look up, then
	/// writes the source files of one build.
	/// </summary>
	public static class Generate
	{
		/// <summary>
		/// Adds the kind, variables and functions of one element file to the dictionaries, under
		/// the keys of Normalize.VariablePathRequest and Normalize.FunctionPathRequest.
		/// </summary>
		public static void Gather(string File, XElement Element, Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo, Dictionary<string, FunctionInfo> FunctionsInfo)
		{
			switch (Element.Name.LocalName)
			{
				case "Library":
					ElementsType[File] = ElementType.Library;
					foreach (XElement Variable in Element.Element("Variables").Elements())
						VariablesInfo[Normalize.VariablePathRequest(File, "", File, Variable.Attribute("ID").Value)] = new VariableInfo { Public = Variable.Attribute("Public").Value == "True" };
					GatherCode(File, Element, VariablesInfo, FunctionsInfo);
					break;
				case "Behavior":
					ElementsType[File] = ElementType.Behavior;
					foreach (XElement Binding in Element.Element("Bindings").Elements())
						FunctionsInfo[Normalize.FunctionPathRequest(File, "View", Binding.Attribute("ID").Value)] = new FunctionInfo { Public = true, ParameterCount = Binding.Elements().Count() };
					foreach (XElement Variable in Element.Element("Variables").Elements())
						VariablesInfo[Normalize.VariablePathRequest(File, "", File, Variable.Attribute("ID").Value)] = new VariableInfo { Public = false };
					GatherCode(File, Element, VariablesInfo, FunctionsInfo);
					break;
				case "External":
					ElementsType[File] = ElementType.External;
					foreach (XElement Variable in Element.Element("Variables").Elements())
						VariablesInfo[Normalize.VariablePathRequest(File, "", File, Variable.Attribute("ID").Value)] = new VariableInfo { Public = true };
					foreach (XElement Function in Element.Elements("Functions").Elements())
						FunctionsInfo[Normalize.FunctionPathRequest(File, File, Function.Attribute("ID").Value)] = new FunctionInfo { Public = true, ParameterCount = Function.Elements().Count() };
					break;
				case "Native":
					ElementsType[File] = ElementType.UserType;
					foreach (XElement Function in Element.Elements())
						FunctionsInfo[Normalize.FunctionPathRequest(File, File, Function.Attribute("ID").Value)] = new FunctionInfo { Public = true, ParameterCount = Function.Elements().Count() };
					break;
			}
		}

		/// <summary>
		/// The Initialization variables and the Functions, with their parameters and variables, of
		/// a Library or Behavior.
		/// </summary>
		private static void GatherCode(string File, XElement Element, Dictionary<string, VariableInfo> VariablesInfo, Dictionary<string, FunctionInfo> FunctionsInfo)
		{
			foreach (XElement Variable in Element.Element("Initialization").Element("Variables").Elements())
				VariablesInfo[Normalize.VariablePathRequest(File, "Initialization", "", Variable.Attribute("ID").Value)] = new VariableInfo { Public = false };
			foreach (XElement Function in Element.Element("Functions").Elements())
			{
				string ID = Function.Attribute("ID").Value;
				FunctionsInfo[Normalize.FunctionPathRequest(File, File, ID)] = new FunctionInfo { Public = Function.Attribute("Public").Value == "True", ParameterCount = Function.Element("Parameters").Elements().Count() };
				foreach (XElement Variable in Function.Element("Parameters").Elements().Concat(Function.Element("Variables").Elements()))
					VariablesInfo[Normalize.VariablePathRequest(File, ID, "", Variable.Attribute("ID").Value)] = new VariableInfo { Public = false };
			}
		}

		/// <summary>
		/// Writes every Library, Behavior and Native of Elements into the build's Folder, in Java
		/// for the Android platforms and in C# for the others. Externals generate nothing.
		/// </summary>
		public static void Build(XElement Build, Dictionary<string, XElement> Elements, Dictionary<string, ElementType> ElementsType, Dictionary<string, VariableInfo> VariablesInfo)
		{
			string Folder = Build.Attribute("Folder").Value;
			string Namespace = Build.Attribute("Namespace").Value;
			bool Java = Build.Attribute("Platform").Value == "Android 2.1 Or Later" || Build.Attribute("Platform").Value == "Android 3.0 Or Later";
			// The translators join the folder and the file name by plain concatenation.
			if (!Folder.EndsWith(Path.DirectorySeparatorChar.ToString())) Folder += Path.DirectorySeparatorChar;
			Directory.CreateDirectory(Folder);

			foreach (KeyValuePair<string, XElement> Element in Elements)
				switch (Element.Value.Name.LocalName)
				{
					case "Library":
						if (Java) Translators.Java.Library.Translate(ElementsType, VariablesInfo, Namespace, Element.Key, Element.Value, Folder);
						else Translators.CSharp.Library.Translate(ElementsType, VariablesInfo, Namespace, Element.Key, Element.Value, Folder);
						break;
					case "Behavior":
						if (Java) Translators.Java.Behavior.Translate(ElementsType, VariablesInfo, Namespace, Element.Key, Element.Value, Folder);
						else Translators.CSharp.Behavior.Translate(ElementsType, VariablesInfo, Namespace, Element.Key, Element.Value, Folder);
						break;
					case "Native":
						if (Java) Translators.Java.Native.Translate(ElementsType, VariablesInfo, Namespace, Element.Key, Element.Value, Folder);
						else Translators.CSharp.Native.Translate(ElementsType, VariablesInfo, Namespace, Element.Key, Element.Value, Folder);
						break;
				}
		}
	}
}
