/*
 * Walks the parsed XML of library, native, behavior and external definitions and appends one
 * readable error line to a OneColumnList for each problem it finds, rather than stopping at the
 * first. Each public entry point builds a context prefix from the file name and section, checks
 * declared types and return types, and passes every statement to the Instruction validator.
 * Instruction recurses into ValueExpression and LogicalExpression, which call each other, so a
 * comparison can sit inside a value and a value inside a comparison. Names resolve against three
 * caller-supplied dictionaries and the IsKnown built-in tables, which are only read. Semantic
 * problems become list entries, but a missing required element, attribute or child makes the XML
 * lookups throw.
 */
using NorsaVia.UserControls;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace NorsaVia.Utils
{
	/// <summary>
	/// Holds no state: every check takes its inputs as parameters and reports only by appending to
	/// the passed list. Nothing is cleared, so calls that share one list accumulate their entries
	/// in call order.
	/// </summary>
	public static class Validate
	{
		/// <summary>
		/// Checks a library in a fixed order: top-level variables and constants, then the
		/// initialization code, then each function. Errors appear in the list in that order.
		/// Variables, Initialization/Code and Functions must exist, and each function needs
		/// Parameters, Variables and Code children; otherwise Element returns null and the
		/// following Elements call throws.
		/// </summary>
		public static void Library( OneColumnList OCLValidationErros, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string File, XElement Library )
		{
			// Every message starts with this prefix. For a file named Main.lib, a bad type on
			// variable Total reads "Main.lib [Library] / Total [Variable/Constant] - Unknown
			// type".
			string Contexto = File + " [Library] / ";

			// Variables and constants share the Variables element. The element name, not an
			// attribute, tells them apart.
			foreach( XElement Variable in Library.Element( "Variables" ).Elements() )
			{
				string ContextoDentro = Contexto + Variable.Attribute( "ID" ).Value + " [Variable/Constant]";
				// The type check runs independently of the value check below. A constant with an
				// unrecognized Type therefore gets both "Unknown type" and "Invalid library
				// constant type".
				Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro, Variable.Attribute( "Type" ).Value );
				// Only constants have their literal value parsed. Plain library variables get no
				// initializer check at this level.
				if( Variable.Name.LocalName == "Constant" )
				{ Validate.LibraryConstantExpression.Validate( OCLValidationErros, ContextoDentro, Variable ); }
			}

			{ int Count = 1; foreach( XElement Instruction in Library.Element( "Initialization" ).Element( "Code" ).Elements() ) { Validate.Instruction.Validate( OCLValidationErros, Contexto + "Initialization / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, File, "Initialization", Instruction ); Count++; } }

			// The initialization code above is validated with the literal function context
			// "Initialization". Function bodies below use the function's ID, so Normalize receives
			// a different function part for each.
			foreach( XElement Function in Library.Element( "Functions" ).Elements() )
			{
				// The function ID is passed as FunctionContext to every local initializer and
				// statement of this function. Statement numbers count the direct children of Code
				// from 1, so the third statement reads "... / Instruction 3"; nested blocks
				// restart their own count.
				string ContextoDentro = Contexto + Function.Attribute( "ID" ).Value + " [Function]";

				// Return types go through ReturnType, which accepts any built-in ID. Parameters
				// and locals go through Type, which also requires the built-in to be declarable.
				Validate.ReturnType.Validate( OCLValidationErros, ElementsType, ContextoDentro, Function.Attribute( "ReturnType" ).Value );
				foreach( XElement Parameter in Function.Element( "Parameters" ).Elements() )
				{ Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro + " / " + Parameter.Attribute( "ID" ).Value + " [Parameter]", Parameter.Attribute( "Type" ).Value ); }
				foreach( XElement Variable in Function.Element( "Variables" ).Elements() )
				{
					string ContextoVariavel = ContextoDentro + " / " + Variable.Attribute( "ID" ).Value + " [Variable]";
					Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoVariavel, Variable.Attribute( "Type" ).Value );
					// Only the first child of a local variable is taken as its initial value, and
					// any further children are ignored. A variable with no children has no
					// initializer to check.
					if( Variable.HasElements )
					{ Validate.ValueExpression.Validate( OCLValidationErros, ContextoVariavel, ElementsType, VariablesInfo, FunctionsInfo, File, Function.Attribute( "ID" ).Value, Variable.Elements().First() ); }
				}
				{ int Count = 1; foreach( XElement Instruction in Function.Element( "Code" ).Elements() ) { Validate.Instruction.Validate( OCLValidationErros, ContextoDentro + " / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, File, Function.Attribute( "ID" ).Value, Instruction ); Count++; } }
			}
		}

		/// <summary>
		/// Native entries carry only signatures. Each child of the Native element is a function,
		/// and all of that function's own children are read as parameters. No Parameters wrapper is
		/// expected, and no bodies or variables are checked.
		/// </summary>
		public static void Native( OneColumnList OCLValidationErros, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string File, XElement Native )
		{
			string Contexto = File + " [Native] / ";

			// Every child counts as a function and must have ID and ReturnType attributes.
			foreach( XElement Function in Native.Elements() )
			{
				string ContextoDentro = Contexto + Function.Attribute( "ID" ).Value + " [Function]";
				Validate.ReturnType.Validate( OCLValidationErros, ElementsType, ContextoDentro, Function.Attribute( "ReturnType" ).Value );
				// Each child of the function must carry ID and Type attributes, because all of
				// them are read as parameters.
				foreach( XElement Parameter in Function.Elements() )
				{ Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro + " / " + Parameter.Attribute( "ID" ).Value + " [Parameter]", Parameter.Attribute( "Type" ).Value ); }
			}
		}

		/// <summary>
		/// Checks a behavior in this order: view bindings, behavior variables, initialization code,
		/// then functions. Bindings have the native shape, with parameters as direct children.
		/// Functions use the library shape, with Parameters, Variables and Code wrappers.
		/// </summary>
		public static void Behavior( OneColumnList OCLValidationErros, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string File, XElement Behavior )
		{
			string Contexto = File + " [Behavior] / ";

			foreach( XElement Function in Behavior.Element( "Bindings" ).Elements() )
			{
				// Binding messages carry a View segment, which separates them from messages about
				// a function with the same ID under Functions.
				string ContextoDentro = Contexto + " View / " + Function.Attribute( "ID" ).Value + " [Function]";
				Validate.ReturnType.Validate( OCLValidationErros, ElementsType, ContextoDentro, Function.Attribute( "ReturnType" ).Value );
				foreach( XElement Parameter in Function.Elements() )
				{ Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro + " / " + Parameter.Attribute( "ID" ).Value + " [Parameter]", Parameter.Attribute( "Type" ).Value ); }
			}
			// Behavior-level variables get only a type check. Unlike the function locals further
			// down, any child elements they have are not validated.
			foreach( XElement Variable in Behavior.Element( "Variables" ).Elements() )
			{
				string ContextoDentro = Contexto + Variable.Attribute( "ID" ).Value + " [Variable]";
				Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro, Variable.Attribute( "Type" ).Value );
			}

			{ int Count = 1; foreach( XElement Instruction in Behavior.Element( "Initialization" ).Element( "Code" ).Elements() ) { Validate.Instruction.Validate( OCLValidationErros, Contexto + "Initialization / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, File, "Initialization", Instruction ); Count++; } }

			foreach( XElement Function in Behavior.Element( "Functions" ).Elements() )
			{
				string ContextoDentro = Contexto + Function.Attribute( "ID" ).Value + " [Function]";
				// This prefix is built inline rather than from ContextoDentro. It produces the
				// same text today, but a change to the ContextoDentro format does not reach this
				// message.
				Validate.ReturnType.Validate( OCLValidationErros, ElementsType, File + " [Behavior] / " + Function.Attribute( "ID" ).Value + " [Function]", Function.Attribute( "ReturnType" ).Value );
				foreach( XElement Parameter in Function.Element( "Parameters" ).Elements() )
				{ Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro + " / " + Parameter.Attribute( "ID" ).Value + " [Parameter]", Parameter.Attribute( "Type" ).Value ); }
				foreach( XElement Variable in Function.Element( "Variables" ).Elements() )
				{
					string ContextoVariavel = ContextoDentro + " / " + Variable.Attribute( "ID" ).Value + " [Variable]";
					Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoVariavel, Variable.Attribute( "Type" ).Value );
					// Local initializers follow the same rule as in libraries: only the first
					// child is checked, under the variable's own prefix.
					if( Variable.HasElements )
					{ Validate.ValueExpression.Validate( OCLValidationErros, ContextoVariavel, ElementsType, VariablesInfo, FunctionsInfo, File, Function.Attribute( "ID" ).Value, Variable.Elements().First() ); }
				}
				{ int Count = 1; foreach( XElement Instruction in Function.Element( "Code" ).Elements() ) { Validate.Instruction.Validate( OCLValidationErros, ContextoDentro + " / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, File, Function.Attribute( "ID" ).Value, Instruction ); Count++; } }
			}
		}

		/// <summary>
		/// Checks external declarations: variable types first, then function signatures in the
		/// native shape, where every child of a function is a parameter. Variables is required.
		/// Functions are gathered with Elements("Functions"), which yields nothing when the element
		/// is absent and yields the children of every Functions element when more than one exists.
		/// </summary>
		public static void External( OneColumnList OCLValidationErros, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string File, XElement External )
		{
			string Contexto = File + " [External] / ";

			foreach( XElement Variable in External.Element( "Variables" ).Elements() )
			{
				string ContextoDentro = Contexto + Variable.Attribute( "ID" ).Value + " [Variable]";
				Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro, Variable.Attribute( "Type" ).Value );
			}
			foreach( XElement Function in External.Elements( "Functions" ).Elements() )
			{
				string ContextoDentro = Contexto + Function.Attribute( "ID" ).Value + " [Function]";
				Validate.ReturnType.Validate( OCLValidationErros, ElementsType, ContextoDentro, Function.Attribute( "ReturnType" ).Value );
				foreach( XElement Parameter in Function.Elements() )
				{ Validate.Type.Validate( OCLValidationErros, ElementsType, ContextoDentro + " / " + Parameter.Attribute( "ID" ).Value + " [Parameter]", Parameter.Attribute( "Type" ).Value ); }
			}
		}

		/// <summary>
		/// Parses a library constant's Value attribute according to its Type attribute, using the
		/// invariant culture so the decimal point is "." whatever the machine's locale. A
		/// recognized type whose value fails to parse falls out of the switch to the shared value
		/// error. An unrecognized type reports its own error and returns, so each constant yields
		/// at most one message here.
		/// </summary>
		private static class LibraryConstantExpression
		{
			public static void Validate( OneColumnList OCLValidationErros, string Prefix, XElement Expression )
			{
				switch( Expression.Attribute( "Type" ).Value )
				{
					// Text constants skip parsing entirely, so their Value attribute is not even
					// read.
					case "Text": return;
					// AllowLeadingSign alone rejects surrounding spaces, thousands separators and
					// decimals. "-128" passes for Integer8, while "128" overflows sbyte and " 5"
					// or "1.0" fail; all of these reach the value error below.
					case "Integer8": sbyte SB; if( sbyte.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out SB ) ) { return; } break;
					case "Integer16": short S; if( short.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out S ) ) { return; } break;
					// The same sign-only rule applies, so "2147483648" overflows Integer32 and is
					// reported as an invalid value.
					case "Integer32": int I; if( int.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out I ) ) { return; } break;
					case "Integer64": long L; if( long.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out L ) ) { return; } break;
					// A decimal point is allowed but not an exponent or thousands separators.
					// Under the invariant culture, "-3.25" parses while "3,25" and "1e5" do not.
					case "Real32": float F; if( float.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out F ) ) { return; } break;
					case "Real64": double D; if( double.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out D ) ) { return; } break;
					// The comparison is ordinal and case-sensitive, so "true" or "TRUE" is
					// rejected.
					case "TrueFalse": if( Expression.Attribute( "Value" ).Value == "True" || Expression.Attribute( "Value" ).Value == "False" ) { return; } break;
					// An unknown Type returns right after its own message, so the value error
					// below is not added as well.
					default: OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Invalid library constant type" ) ); return;
				}
				// This line is reached only through a break, that is, when a recognized numeric or
				// TrueFalse value failed to parse.
				OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Invalid library constant value" ) );
			}
		}

		/// <summary>
		/// Dispatches one statement by element name and recurses into nested blocks. ScopeContext
		/// (the file name given to the entry points) and FunctionContext pass unchanged to every
		/// level, so name lookups stay the same throughout a body.
		/// </summary>
		private static class Instruction
		{
			/// <summary>
			/// Prefix grows by one path segment per nesting level. The two context strings are only
			/// carried along for the name lookups made by SetVariable, CallFunction and the
			/// expressions inside them.
			/// </summary>
			public static void Validate( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				switch( Instruction.Name.LocalName )
				{
					case "If": ValidateIf( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction ); break;
					case "Loop": ValidateLoop( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction ); break;
					case "SetVariable": ValidateSetVariable( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction ); break;
					case "CallFunction": ValidateCallFunction( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction ); break;
					case "Return": ValidateReturn( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction ); break;
					case "TryCatch": ValidateTryCatch( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction ); break;
					// Continue and Break are accepted without any check of their position or
					// contents.
					case "Continue": // No elements neeeded
					case "Break": break; // No elements neeeded
					default:
						// Unrecognized statements are reported but not descended into, so errors
						// inside them stay hidden until the element name is corrected.
						OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown instruction" ) );
						break;
				}
			}

			/// <summary>
			/// TruePath is read with Element and must exist, otherwise the Elements call on null
			/// throws. FalsePath is read with Elements and may be omitted.
			/// </summary>
			private static void ValidateIf( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				// The condition is the first child of Condition and is checked with
				// FromValueExpression false, so a bare GetVariable there is reported as an unknown
				// logical expression. Inside this class the simple name Validate binds to its own
				// method, which is why sibling validators are reached through the full
				// NorsaVia.Utils.Validate path.
				NorsaVia.Utils.Validate.LogicalExpression.Validate( OCLValidationErros, Prefix + " / Condition", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction.Element( "Condition" ).Elements().First(), false );
				{ int Count = 1; foreach( XElement I in Instruction.Element( "TruePath" ).Elements() ) { Validate( OCLValidationErros, Prefix + " / True Path / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
				{ int Count = 1; foreach( XElement I in Instruction.Elements( "FalsePath" ).Elements() ) { Validate( OCLValidationErros, Prefix + " / False Path / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
			}

			/// <summary>
			/// Uses the same condition rule as If. The body comes from a required Code element and
			/// is numbered under the loop's prefix. For example, the first statement of a loop that
			/// is itself statement 2 reads "... / Instruction 2 / Instruction 1".
			/// </summary>
			private static void ValidateLoop( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				NorsaVia.Utils.Validate.LogicalExpression.Validate( OCLValidationErros, Prefix + " / Condition", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction.Element( "Condition" ).Elements().First(), false );
				{ int Count = 1; foreach( XElement I in Instruction.Element( "Code" ).Elements() ) { Validate( OCLValidationErros, Prefix + " / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
			}

			/// <summary>
			/// Resolves the target first and stops at the first failure, so an unknown or
			/// unreachable target hides any errors in the assigned value.
			/// </summary>
			private static void ValidateSetVariable( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				// Scope names the owner of the target. Normalize.VariablePathRequest combines it
				// with the current file, function and variable name into the key looked up in
				// VariablesInfo.
				string ExpressionScope = Instruction.Attribute( "Scope" ).Value;
				VariableInfo VI;
				if( !VariablesInfo.TryGetValue( Normalize.VariablePathRequest( ScopeContext, FunctionContext, ExpressionScope, Instruction.Attribute( "Variable" ).Value ), out VI ) ) 
				{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown scope/variable" ) ); return; }
				// A private variable is reachable when Scope is blank or equals ScopeContext. A
				// private variable addressed with Scope "Other.lib" from "Main.lib" is rejected,
				// while the same reference made from "Other.lib" passes.
				if( !VI.Public && ExpressionScope != "" && ScopeContext != ExpressionScope )
				{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unreachable variable" ) ); return; }
			
				// The value is the first child of the instruction, whatever its name. A
				// SetVariable with no children makes First throw.
				NorsaVia.Utils.Validate.ValueExpression.Validate( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction.Elements().First() );
			}

			/// <summary>
			/// Resolves the callee to learn how many argument elements it takes, checks that count,
			/// and only then validates each argument. Any failure returns early, so argument errors
			/// appear only once the callee and count are right.
			/// ValueExpression.ValidateCallFunction repeats this lookup, so a change to the
			/// resolution rules has to be made in both places.
			/// </summary>
			private static void ValidateCallFunction( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				// Every path below either returns after reporting an error or assigns this value,
				// so the count check never compares against the initial 0 left by a failed lookup.
				int ParameterCount = 0;
				{
					// Is a language function
					string ExpressionScope = Instruction.Attribute( "Scope" ).Value;
					// Resolution order is: language scopes from IsKnown.KnownScopes, then built-in
					// types flagged Scope="True" addressed as "<type ID> Functions", then user
					// types, then user libraries. The first match wins, so a user scope named like
					// a language scope is never reached.
					XElement KnownScope = IsKnown.KnownScopes.Elements().FirstOrDefault( S => S.Attribute( "ID" ).Value == ExpressionScope ); // Filtra el tipo "Variable" o automático.
					if( KnownScope != null )
					{
						KnownScope = KnownScope.Elements().FirstOrDefault( M => M.Attribute( "ID" ).Value == Instruction.Attribute( "Function" ).Value ); // Filtra el nombre de la función/método
						if( KnownScope == null ) { OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown function" ) ); return; }
						// A language function lists one child per parameter, so an entry with two
						// children needs exactly two argument elements.
						ParameterCount = KnownScope.Elements().Count();
					}
					else
					{
						// Is a native library scope function
						// Solo se comprueba que sea un tipo con la definición del ámbito de nombres "Función de biblioteca" y que su función exista realmente.
						// Por tanto el estado devuelto en caso de una llamada correcta puede ser un error debido a que no se esté informando de este de forma correcta
						// desde las funciones de biblioteca nativa.
						KnownScope = IsKnown.KnownTypes.Elements().FirstOrDefault( T => T.Attribute( "ID" ).Value + " Functions" == ExpressionScope && T.Attribute( "Scope" ).Value == "True" ); // Filtra el tipo con la definición del ámbito de nombres.
						if( KnownScope != null )
						{
							KnownScope = KnownScope.Elements().FirstOrDefault( M => M.Attribute( "ID" ).Value == Instruction.Attribute( "Function" ).Value ); // Filtra el nombre de la función/método
							if( KnownScope == null ) { OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown function" ) ); return; }
							// For example, a built-in type "Point" with Scope="True" whose
							// function lists 2 parameter children, called with Scope "Point
							// Functions", must be given 3 argument elements.
							ParameterCount = KnownScope.Elements().Count() + 1; // Deas the state return variable for Native and POO class.
						}
						else
						{
							// Is a user library or class function
							bool IsLibrary = true;
							// ElementsType keys are unique, so at most one user type can produce
							// the matching "<key> Functions" scope, and the loop breaks as soon as
							// it does.
							foreach( var E in ElementsType ) 
							{
								if( E.Value == ElementType.UserType && E.Key + " Functions" == ExpressionScope ) // It is a .NET class function
								{
									FunctionInfo FI;
									// This lookup uses the bare type name E.Key, without the "
									// Functions" suffix, as the scope part of the key. No Public
									// check is made on this path.
									if( !FunctionsInfo.TryGetValue( Normalize.FunctionPathRequest( ScopeContext, E.Key, Instruction.Attribute( "Function" ).Value ), out FI ) )
									{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown scope/function" ) ); return; }
									ParameterCount = FI.ParameterCount + 1; // Deas the state return variable for Native and POO class.
									IsLibrary = false;
									break;
								}
							}
							// This branch is reached when no user type matched, so Scope is taken
							// directly as a library name.
							if( IsLibrary )
							{
								FunctionInfo FI;
								if( !FunctionsInfo.TryGetValue( Normalize.FunctionPathRequest( ScopeContext, ExpressionScope, Instruction.Attribute( "Function" ).Value ), out FI ) )
								{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown scope/function" ) ); return; }
								// A private library function is callable only when the call's
								// Scope equals the current ScopeContext.
								if( !FI.Public && ScopeContext != ExpressionScope )
								{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unreachable function" ) ); return; }
								ParameterCount = FI.ParameterCount;
							}
						}
					}
				}
				// Arguments are the direct children of the call and are counted before any is
				// validated. With ParameterCount 3 and 2 children, one count error is reported and
				// no argument is checked.
				if( Instruction.Elements().Count() != ParameterCount )
				{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Incorrect parameter count" ) ); return; }
				{ int Count = 1; foreach( XElement I in Instruction.Elements() ) { NorsaVia.Utils.Validate.ValueExpression.Validate( OCLValidationErros, Prefix + " / Parameter " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
			}

			/// <summary>
			/// The returned value, if any, is the first child. A Return with no children passes
			/// without further checks.
			/// </summary>
			private static void ValidateReturn( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				if( Instruction.HasElements )
				{ NorsaVia.Utils.Validate.ValueExpression.Validate( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Instruction.Elements().First() ); }
			}

			/// <summary>
			/// Try is read with Element and is required; Catch is read with Elements and may be
			/// omitted. Statements in each are numbered from 1 under their own segment.
			/// </summary>
			private static void ValidateTryCatch( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Instruction )
			{
				{ int Count = 1; foreach( XElement I in Instruction.Element( "Try" ).Elements() ) { Validate( OCLValidationErros, Prefix + " / Try / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
				{ int Count = 1; foreach( XElement I in Instruction.Elements( "Catch" ).Elements() ) { Validate( OCLValidationErros, Prefix + " / Catch / Instruction " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
			}
		}

		/// <summary>
		/// Validates anything that yields a value. Names not handled here fall through to
		/// LogicalExpression with FromValueExpression true. As a result, comparisons and And/Or
		/// count as values, and a truly unknown name is reported as "Unknown value expression".
		/// </summary>
		private static class ValueExpression
		{
			public static void Validate( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				switch( Expression.Name.LocalName )
				{
					case "GetVariable": ValidateGetVariable( OCLValidationErros, Prefix, ElementsType, VariablesInfo, ScopeContext, FunctionContext, Expression ); break;
					case "Constant": ValidateConstant( OCLValidationErros, Prefix, Expression ); break;
					case "Cast": ValidateCast( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					case "CallFunction": ValidateCallFunction( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					case "Sum": ValidateSum( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					case "Subtract": ValidateSubtract( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					case "Multiply": ValidateMultiply( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					case "Divide": ValidateDivide( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					case "Remainder": ValidateRemainder( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression ); break;
					// Null takes no children and is accepted without further checks.
					case "Null": break; // No elements neeeded
					// Any element name not listed above, including a typo, ends here and is judged
					// by the logical-expression switch.
					default: NorsaVia.Utils.Validate.LogicalExpression.Validate( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression, true ); break;
				}
			}

			/// <summary>
			/// Expression constants accept a different set from library constants. Character is
			/// allowed here, while Integer8, Integer16 and TrueFalse are not and report "Invalid
			/// constant type".
			/// </summary>
			private static void ValidateConstant( OneColumnList OCLValidationErros, string Prefix, XElement Expression )
			{
				switch( Expression.Attribute( "Type" ).Value )
				{
					case "Text":
					// Text and Character skip parsing, and their Value attribute is not read.
					case "Character": return;
					// The parsing rules match library constants: a sign is allowed, with no spaces
					// or separators, under the invariant culture. "2147483648" overflows Integer32
					// and gets the value error.
					case "Integer32": int I; if( int.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out I ) ) { return; } break;
					case "Integer64": long L; if( long.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out L ) ) { return; } break;
					case "Real32": float F; if( float.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out F ) ) { return; } break;
					case "Real64": double D; if( double.TryParse( Expression.Attribute( "Value" ).Value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture, out D ) ) { return; } break;
					default: OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Invalid constant type" ) ); return;
				}
				OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Invalid constant value" ) );
			}

			/// <summary>
			/// Applies the same lookup and visibility rule as a SetVariable target. Each failure
			/// returns, so at most one error is reported per reference.
			/// </summary>
			private static void ValidateGetVariable(  OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				string ExpressionScope = Expression.Attribute( "Scope" ).Value;
				VariableInfo VI;
				if( !VariablesInfo.TryGetValue( Normalize.VariablePathRequest( ScopeContext, FunctionContext, ExpressionScope, Expression.Attribute( "Variable" ).Value ), out VI ) ) 
				{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown scope/variable" ) ); return; }
				if( !VI.Public && ExpressionScope != "" && ScopeContext != ExpressionScope )
				{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unreachable variable" ) ); return; }
			}

			/// <summary>
			/// The target type uses the declarable-type rule and gets its own " / Type" segment.
			/// The operand, the first child, is reported under the cast's own prefix, and both are
			/// checked even when the type is unknown.
			/// </summary>
			private static void ValidateCast( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				NorsaVia.Utils.Validate.Type.Validate( OCLValidationErros, ElementsType, Prefix + " / Type", Expression.Attribute( "Type" ).Value );
				Validate( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Elements().First() );
			}

			/// <summary>
			/// Resolves the callee exactly like the CallFunction statement, but validates arguments
			/// through this class's Validate. A value-returning call can therefore appear anywhere
			/// a value is allowed, including as an argument of another call.
			/// </summary>
			private static void ValidateCallFunction( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				int ParameterCount = 0;
				{
					// Is a language function
					string ExpressionScope = Expression.Attribute( "Scope" ).Value;
					XElement KnownScope = IsKnown.KnownScopes.Elements().FirstOrDefault( S => S.Attribute( "ID" ).Value == ExpressionScope ); // Filtra el tipo "Variable" o automático.
					if( KnownScope != null )
					{
						KnownScope = KnownScope.Elements().FirstOrDefault( M => M.Attribute( "ID" ).Value == Expression.Attribute( "Function" ).Value ); // Filtra el nombre de la función/método
						if( KnownScope == null ) { OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown function" ) ); return; }
						ParameterCount = KnownScope.Elements().Count();
					}
					else
					{
						// Is a native library scope function
						// Solo se comprueba que sea un tipo con la definición del ámbito de nombres "Función de biblioteca" y que su función exista realmente.
						// Por tanto el estado devuelto en caso de una llamada correcta puede ser un error debido a que no se esté informando de este de forma correcta
						// desde las funciones de biblioteca nativa.
						KnownScope = IsKnown.KnownTypes.Elements().FirstOrDefault( T => T.Attribute( "ID" ).Value + " Functions" == ExpressionScope && T.Attribute( "Scope" ).Value == "True" ); // Filtra el tipo con la definición del ámbito de nombres.
						if( KnownScope != null )
						{
							KnownScope = KnownScope.Elements().FirstOrDefault( M => M.Attribute( "ID" ).Value == Expression.Attribute( "Function" ).Value ); // Filtra el nombre de la función/método
							if( KnownScope == null ) { OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown function" ) ); return; }
							ParameterCount = KnownScope.Elements().Count() + 1; // Deas the state return variable for Native and POO class.
						}
						else
						{
							// Is a user library or class function
							bool IsLibrary = true;
							foreach( var E in ElementsType ) 
							{
								if( E.Value == ElementType.UserType && E.Key + " Functions" == ExpressionScope ) // It is a .NET class function
								{
									FunctionInfo FI;
									if( !FunctionsInfo.TryGetValue( Normalize.FunctionPathRequest( ScopeContext, E.Key, Expression.Attribute( "Function" ).Value ), out FI ) )
									{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown scope/function" ) ); return; }
									ParameterCount = FI.ParameterCount + 1; // Deas the state return variable for Native and POO class.
									IsLibrary = false;
									break;
								}
							}
							if( IsLibrary )
							{
								FunctionInfo FI;
								if( !FunctionsInfo.TryGetValue( Normalize.FunctionPathRequest( ScopeContext, ExpressionScope, Expression.Attribute( "Function" ).Value ), out FI ) )
								{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unknown scope/function" ) ); return; }
								if( !FI.Public && ScopeContext != ExpressionScope )
								{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Unreachable function" ) ); return; }
								ParameterCount = FI.ParameterCount;
							}
						}
					}
				}
				// A call with no argument elements needs ParameterCount 0. Only language or
				// library functions without parameters give that, because the native and user-type
				// branches add one.
				if( Expression.Elements().Count() != ParameterCount )
				{ OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - Incorrect parameter count" ) ); return; }
				{ int Count = 1; foreach( XElement I in Expression.Elements() ) { Validate( OCLValidationErros, Prefix + " / Parameter " + Count, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, I ); Count++; } }
			}

			/// <summary>
			/// Binary operators need LeftExpression and RightExpression wrappers, each holding the
			/// operand as its first child. Both sides are validated even when the left one reports
			/// errors, and left-side messages come first.
			/// </summary>
			private static void ValidateSum( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "LeftExpression" ).Elements().First() );
				Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "RightExpression" ).Elements().First() );
			}

			/// <summary>
			/// Same shape as Sum; only the method and prefix differ.
			/// </summary>
			private static void ValidateSubtract( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "LeftExpression" ).Elements().First() );
				Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateMultiply( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "LeftExpression" ).Elements().First() );
				Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "RightExpression" ).Elements().First() );
			}

			/// <summary>
			/// Operands are checked only for structure and names, so a constant zero on the right
			/// is accepted like any other constant.
			/// </summary>
			private static void ValidateDivide( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "LeftExpression" ).Elements().First() );
				Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "RightExpression" ).Elements().First() );
			}

			/// <summary>
			/// Same shape and rules as Divide, including for a zero right operand.
			/// </summary>
			private static void ValidateRemainder( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Expression )
			{
				Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "LeftExpression" ).Elements().First() );
				Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Expression.Element( "RightExpression" ).Elements().First() );
			}
		}

		/// <summary>
		/// Validates boolean expressions. Comparisons take value operands through ValueExpression,
		/// while And and Or take only logical operands through this class. An And with a Sum on one
		/// side is therefore reported as an unknown logical expression. FromValueExpression only
		/// changes the wording of the unknown-name message.
		/// </summary>
		private static class LogicalExpression
		{
			public static void Validate( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition, bool FromValueExpression )
			{
				switch( Condition.Name.LocalName )
				{
					case "Equal": ValidateEqual( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					case "Different": ValidateDifferent( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					case "Less": ValidateLess( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					case "LessOrEqual": ValidateLessOrEqual( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					case "Greater": ValidateGreater( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					case "GreaterOrEqual": ValidateGreaterOrEqual( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					// And and Or use LeftCondition and RightCondition wrappers, not LeftExpression
					// and RightExpression.
					case "And": ValidateAnd( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					case "Or": ValidateOr( OCLValidationErros, Prefix, ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition ); break;
					// True and False are literal elements with no children. They are separate from
					// TrueFalse constants, which only library constants accept.
					case "True": // No elements neeeded
					case "False": break; // No elements neeeded
					// For example, a Sum used directly as an If condition lands here with
					// FromValueExpression false and is reported as a logical-expression error.
					default: OCLValidationErros.AddItem( new OneColumnListItem( Prefix + " - " + ( FromValueExpression ? "Unknown value expression" : "Unknow logical expression") ) ); break;
				}
			}

			private static void ValidateEqual( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				// ValueExpression resolves here without qualification because no member of this
				// class hides the sibling's name, unlike the Validate method.
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftExpression" ).Elements().First() );
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateDifferent( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftExpression" ).Elements().First() );
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateLess( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftExpression" ).Elements().First() );
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateLessOrEqual( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftExpression" ).Elements().First() );
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateGreater( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftExpression" ).Elements().First() );
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateGreaterOrEqual( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Left Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftExpression" ).Elements().First() );
				ValueExpression.Validate( OCLValidationErros, Prefix + " / Right Expression", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightExpression" ).Elements().First() );
			}

			private static void ValidateAnd( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				// Passing false means unknown names inside And/Or are reported as
				// logical-expression errors even when the And itself was reached from a value
				// expression.
				Validate( OCLValidationErros, Prefix + " / Left Condition", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftCondition" ).Elements().First(), false );
				Validate( OCLValidationErros, Prefix + " / Right Condition", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightCondition" ).Elements().First(), false );
			}

			private static void ValidateOr( OneColumnList OCLValidationErros, string Prefix, Dictionary<string,ElementType> ElementsType, Dictionary<string,VariableInfo> VariablesInfo, Dictionary<string,FunctionInfo> FunctionsInfo, string ScopeContext, string FunctionContext, XElement Condition )
			{
				Validate( OCLValidationErros, Prefix + " / Left Condition", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "LeftCondition" ).Elements().First(), false );
				Validate( OCLValidationErros, Prefix + " / Right Condition", ElementsType, VariablesInfo, FunctionsInfo, ScopeContext, FunctionContext, Condition.Element( "RightCondition" ).Elements().First(), false );
			}
		}

		/// <summary>
		/// Checks a type name used in a declaration. A built-in counts only when its Declarable
		/// attribute is "True"; otherwise the name must be a user element that is not a library.
		/// </summary>
		private static class Type
		{
			public static void Validate( OneColumnList OCLValidationErros, Dictionary<string,ElementType> ElementsType, string Contexto, string Type )
			{
				// Built-ins are searched first, so a user element with the same name as a
				// declarable built-in is never looked up. A non-declarable built-in falls through
				// to ElementsType and is reported as unknown unless a user element shares its
				// name. Declarable is read only on the entry whose ID matches.
				if( IsKnown.KnownTypes.Elements().FirstOrDefault( T => T.Attribute( "ID" ).Value == Type && T.Attribute( "Declarable" ).Value == "True" ) != null ) { return; }
				ElementType ET;
				if( ElementsType.TryGetValue( Type, out ET ) )
				{
					// Any element type other than Library is accepted, including UserType.
					if( ET == ElementType.Library )
					{ OCLValidationErros.AddItem( new OneColumnListItem( Contexto + " - A library can not be used as a type" ) ); }
				}
				else { OCLValidationErros.AddItem( new OneColumnListItem( Contexto + " - Unknown type" ) ); }
			}
		}

		/// <summary>
		/// Works like Type but without the Declarable condition, so any built-in ID is accepted as
		/// a return type. Only library names and unknown names are reported.
		/// </summary>
		private static class ReturnType
		{
			public static void Validate( OneColumnList OCLValidationErros, Dictionary<string,ElementType> ElementsType, string Contexto, string Type )
			{
				// Only the ID is compared, so a built-in that Type rejects for variables and
				// parameters is still accepted as a return type.
				if( IsKnown.KnownTypes.Elements().FirstOrDefault( T => T.Attribute( "ID" ).Value == Type ) != null ) { return; }
				ElementType ET;
				if( ElementsType.TryGetValue( Type, out ET ) )
				{
					if( ET == ElementType.Library )
					{ OCLValidationErros.AddItem( new OneColumnListItem( Contexto + " - A library can not be used as a return type" ) ); }
				}
				else { OCLValidationErros.AddItem( new OneColumnListItem( Contexto + " - Unknown return type" ) ); }
			}
		}
	}
}
