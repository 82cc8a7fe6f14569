public static class STRING_EXTENSIONS
{
	/// <summary>
	/// Counts how many times <c>pattern</c> occurs in <c>text</c> (occurrences do not overlap).
	/// </summary>
	public static int CountOccurence(this string text, string pattern)
	{
		return (text.Length - text.Replace(pattern, string.Empty).Length) / pattern.Length;
	}
}
