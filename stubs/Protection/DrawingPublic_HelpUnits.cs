// Stand-in for the helper that hides the plug-in's own strings behind codes; it is not in the
// source. Nothing is decoded: the code given is the text returned.
namespace BELTENIA
{
	public static class DrawingPublic_HelpUnits
	{
		public static string GetString(string code)
		{
			return code;
		}
	}
}
