using System.Text;
using UnityEngine;

// The project's logger: L.i writes a line to the log; '@' in a format stands for the next argument.
public static class L
{
	public static void i(string message)
	{
		Debug.Log(message);
	}

	public static void i(string format, params object[] args)
	{
		if (args == null || args.Length == 0)
			i(format);
		else
			Debug.Log(string.Format(DecodeAt(format), args));
	}

	// Turns the k-th '@' into "{k-1}"; placeholders already written as {n} or {n:fmt} stay as they are.
	public static string DecodeAt(string format)
	{
		if (format == null || format.IndexOf('@') < 0)
			return format;
		var sb = new StringBuilder(format.Length + 8);
		int next = 0;
		foreach (char c in format)
		{
			if (c == '@')
				sb.Append('{').Append(next++).Append('}');
			else
				sb.Append(c);
		}
		return sb.ToString();
	}
}
