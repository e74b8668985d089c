/*
 * Holds what is recorded for a variable: here only whether it is public.
 */
namespace NorsaVia.Utils
{
	public class VariableInfo
	{
		public bool Public;
	}
}
