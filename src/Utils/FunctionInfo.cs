namespace NorsaVia.Utils
{
	public class FunctionInfo
	{
		public bool Public;
		/// <summary>
		/// Declared parameters only; the object argument of a Native function is not counted.
		/// </summary>
		public int ParameterCount;
	}
}
