using System.Collections.Generic;
using System.IO;
using System.Text;

namespace melvimex
{
	/// <summary>
	/// The texts shown to the user, read once from MessageTable.txt in the program's folder.
	/// Each line is key=text; empty lines and lines starting with # are skipped.
	/// </summary>
	public static class MessageTable
	{
		public const string FileName = "MessageTable.txt";

		static Dictionary<string, string> table;
		static readonly object lockObject = new object();

		//! キーに対応する文字列を返す。無いキーはキーそのものを返す
		public static string get(string key)
		{
			lock (lockObject)
			{
				if (table == null)
				{
					table = load(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, FileName));
				}
			}
			string text;
			if (table.TryGetValue(key, out text))
			{
				return text;
			}
			Debug.Print("MessageTable: no text for " + key);
			return key;
		}

		static Dictionary<string, string> load(string path)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			if (!File.Exists(path))
			{
				Debug.Print("MessageTable: " + path + " not found");
				return result;
			}
			foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
			{
				if (line.Length == 0 || line[0] == '#')
				{
					continue;
				}
				int sep = line.IndexOf('=');
				if (sep <= 0)
				{
					continue;
				}
				result[line.Substring(0, sep).Trim()] = line.Substring(sep + 1).Trim();
			}
			return result;
		}
	}
}
