namespace NorsaVia.Utils
{
	/// <summary>
	/// The kind of a project file, by its root name; Native files are user types.
	/// </summary>
	public enum ElementType { Library, Behavior, External, UserType }
}
