/*
 * Two strings held in public fields, set by the constructor and open to change afterwards.
 */
namespace NorsaVia.Utils
{
	public class StringPair
	{
		public string Value1;
		public string Value2;

		public StringPair(string Value1, string Value2)
		{
			this.Value1 = Value1;
			this.Value2 = Value2;
		}
	}
}
