// Stands in for the older UBB parser of this game's modified FairyGUI: replaces [tag], [tag=attr] and [/tag] by what
// the handler registered for the tag returns; what a handler returns is parsed again, unknown tags stay as they are.
using System.Collections.Generic;
using System.Text;

namespace FairyGUI.Utils
{
	public class UBBParserOld
	{
		public delegate string TagHandler(string tagName, bool end, string attr);

		Dictionary<string, TagHandler> handlers = new Dictionary<string, TagHandler>();
		/// <summary>Set by a handler when the text can't be made; the caller checks it after Parse.</summary>
		public bool failed;

		public void RegisterHandler(string tagName, TagHandler handler)
		{
			handlers[tagName] = handler;
		}

		public string Parse(string text)
		{
			StringBuilder sb = new StringBuilder();
			string rest = text ?? string.Empty;
			int pos = 0;
			int expansions = 0;
			while (pos < rest.Length)
			{
				int open = rest.IndexOf('[', pos);
				if (open == -1)
				{
					sb.Append(rest, pos, rest.Length - pos);
					break;
				}
				int close = rest.IndexOf(']', open + 1);
				if (close == -1)
				{
					sb.Append(rest, pos, rest.Length - pos);
					break;
				}
				sb.Append(rest, pos, open - pos);
				string tag = rest.Substring(open + 1, close - open - 1);
				bool end = tag.StartsWith("/");
				if (end)
					tag = tag.Substring(1);
				string attr = null;
				int eq = tag.IndexOf('=');
				if (eq != -1)
				{
					attr = tag.Substring(eq + 1);
					tag = tag.Substring(0, eq);
				}
				TagHandler handler;
				if (!handlers.TryGetValue(tag, out handler))
				{
					sb.Append('[');
					pos = open + 1;
					continue;
				}
				string repl = handler(tag, end, attr);
				pos = close + 1;
				if (!string.IsNullOrEmpty(repl))
				{
					if (repl.IndexOf('[') != -1 && expansions++ < 1000)
					{
						rest = repl + rest.Substring(pos);
						pos = 0;
					}
					else
						sb.Append(repl);
				}
			}
			return sb.ToString();
		}
	}
}
