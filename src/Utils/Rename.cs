using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace NorsaVia.Utils
{
	/// <summary>
	/// Renames the objects of a project.
	/// </summary>
	public static class Rename
	{
		/// <summary>
		/// Renames the file of an element and rewrites the values that name it in every XML file
		/// of the folder, the renamed one included: for a Native (Kind, the root name) its Type
		/// and ReturnType values and the Scope "Name Functions", for the others a plain Scope.
		/// </summary>
		public static void Element(string InputFolder, string Kind, string OldName, string NewName)
		{
			File.Move(Path.Combine(InputFolder, OldName + ".xml"), Path.Combine(InputFolder, NewName + ".xml"));

			foreach (string FilePath in Directory.GetFiles(InputFolder, "*.xml"))
			{
				XElement Root;
				try { Root = XElement.Load(FilePath); }
				catch (XmlException) { continue; }

				bool Changed = false;
				foreach (XAttribute Attribute in Root.DescendantsAndSelf().Attributes())
				{
					string Name = Attribute.Name.LocalName;
					if (Kind == "Native" && Name == "Scope" && Attribute.Value == OldName + " Functions") { Attribute.Value = NewName + " Functions"; Changed = true; }
					else if ((Kind == "Native" ? Name == "Type" || Name == "ReturnType" : Name == "Scope") && Attribute.Value == OldName) { Attribute.Value = NewName; Changed = true; }
				}
				if (Changed) Root.Save(FilePath);
			}
		}
	}
}
