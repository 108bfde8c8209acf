/*
 * Accumulates parse messages as "level: text" strings in Items, in the order they are written.
 * Parsers that are handed the same instance add to one shared list.
 */
using System;
using System.Collections.Generic;

namespace Cyvetix.ContentParsers
{
	/// <summary>
	/// Collects the messages written while parsing package content.
	/// </summary>
	public class Diagnostics
	{
		public List<string> Items { get; private set; }

		public Diagnostics()
		{
			Items = new List<string>();
		}

		public void WriteInfo(string format, params object[] args)
		{
			Write("info", format, args);
		}

		public void WriteWarning(string format, params object[] args)
		{
			Write("warning", format, args);
		}

		void Write(string level, string format, object[] args)
		{
			// Formats only when arguments are given, so WriteInfo("a {b}") is stored as "info: a
			// {b}" instead of throwing a FormatException.
			string text = (args == null || args.Length == 0) ? format : string.Format(format, args);
			Items.Add(level + ": " + text);
		}
	}
}
