using System.Text;
using System.Text.RegularExpressions;

// Helpers for localised texts shown in fixed-size UI: the tables add size tags for some fonts
// (e.g. "<font=cn><size=12>"), which these labels drop, and long texts are wrapped by hand.
public static class AutoLocalize
{
	private const int LINE_LENGTH = 40;
	private static readonly Regex sizeTags = new Regex(@"</?size(=[^>]*)?>");

	public static string RemoveConstantSizesFromString(string text)
	{
		return string.IsNullOrEmpty(text) ? text : sizeTags.Replace(text, string.Empty);
	}

	// Wraps at word boundaries (hard breaks for words longer than a line). keepLineBreaks keeps the
	// text's own line breaks; otherwise they are joined first.
	public static string SplitToLines(string text, bool keepLineBreaks)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		string[] paragraphs = keepLineBreaks ? text.Split('\n') : new string[] { text.Replace('\n', ' ') };
		StringBuilder result = new StringBuilder();
		for (int p = 0; p < paragraphs.Length; p++)
		{
			if (p > 0)
			{
				result.Append('\n');
			}
			int lineLength = 0;
			foreach (string word in paragraphs[p].Split(' '))
			{
				string rest = word;
				if (lineLength > 0 && lineLength + 1 + rest.Length > LINE_LENGTH)
				{
					result.Append('\n');
					lineLength = 0;
				}
				else if (lineLength > 0)
				{
					result.Append(' ');
					lineLength++;
				}
				while (rest.Length > LINE_LENGTH)
				{
					result.Append(rest, 0, LINE_LENGTH).Append('\n');
					rest = rest.Substring(LINE_LENGTH);
				}
				result.Append(rest);
				lineLength += rest.Length;
			}
		}
		return result.ToString();
	}
}
