/*
 * Removes anything from < to the next > with a lazy regex, so "<b>hi</b>" becomes "hi".
 */
using System.Text.RegularExpressions;

namespace DogaRec.Common
{
	public class StripHTML
	{
		public static string FromString(string input)
		{
			return Regex.Replace(input, "<.*?>", string.Empty);
		}
	}
}
