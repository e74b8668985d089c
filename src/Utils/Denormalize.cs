namespace NorsaVia.Utils
{
	/// <summary>
	/// The inverse of Normalize.Scope: turns a display form back into the stored Scope value.
	/// </summary>
	public static class Denormalize
	{
		public static string Scope(string ScopeContext, string Scope)
		{
			if (Scope == "( Local )") return "";
			if (Scope == "( Global )") return ScopeContext;
			if (Scope == "( View )") return "View";
			if (Scope.StartsWith("{ ") && Scope.EndsWith(" }")) return Scope.Substring(2, Scope.Length - 4);
			return Scope;
		}
	}
}
