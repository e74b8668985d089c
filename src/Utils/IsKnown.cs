using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Utils
{
	/// <summary>
	/// The built-in types and the built-in function scopes, read from IsKnown.xml, which is
	/// embedded in the assembly so that it is found without a running WPF Application.
	/// </summary>
	public static class IsKnown
	{
		static readonly XElement Table = XElement.Load(typeof(IsKnown).Assembly.GetManifestResourceStream("NorsaVia.Utils.IsKnown.xml"));

		public static readonly XElement KnownTypes = Table.Element("KnownTypes");
		public static readonly XElement KnownScopes = Table.Element("KnownScopes");

		/// <summary>
		/// True for a KnownScopes ID and for "T Functions" of a known type T with Scope="True".
		/// </summary>
		public static bool Scope(string Scope)
		{
			return KnownScopes.Elements().Any(S => S.Attribute("ID").Value == Scope)
				|| KnownTypes.Elements().Any(T => T.Attribute("ID").Value + " Functions" == Scope && T.Attribute("Scope").Value == "True");
		}
	}
}
