namespace NorsaVia.Utils
{
	/// <summary>
	/// Turns stored Scope values into the display forms that Discover offers, and builds the keys
	/// of the VariablesInfo and FunctionsInfo dictionaries.
	/// </summary>
	public static class Normalize
	{
		/// <summary>
		/// "" gives "( Local )", the file's own name "( Global )", "View" "( View )" and
		/// "X Functions" "{ X Functions }"; any other file name is shown as it is.
		/// </summary>
		public static string Scope(string ScopeContext, string Scope)
		{
			if (Scope == "") return "( Local )";
			if (Scope == ScopeContext) return "( Global )";
			if (Scope == "View") return "( View )";
			if (Scope.EndsWith(" Functions")) return "{ " + Scope + " }";
			return Scope;
		}

		/// <summary>
		/// A local variable or parameter is keyed by its file and function, any other variable by
		/// the file that holds it.
		/// </summary>
		public static string VariablePathRequest(string ScopeContext, string FunctionContext, string Scope, string Variable)
		{
			if (Scope == "") return ScopeContext + "/" + FunctionContext + "/" + Variable;
			return Scope + "/" + Variable;
		}

		/// <summary>
		/// "View" names the Bindings of the Behavior being checked; any other scope is the file
		/// that holds the function.
		/// </summary>
		public static string FunctionPathRequest(string ScopeContext, string Scope, string Function)
		{
			if (Scope == "View") return ScopeContext + "/View/" + Function;
			return Scope + "/" + Function;
		}
	}
}
