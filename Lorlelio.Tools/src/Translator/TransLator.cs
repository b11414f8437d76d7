namespace Lorlelio.Tools.Translator
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using Lorlelio.Tools.Logging;

	/// <summary>
	/// Texts of the active language by key. Without a loaded language table (or for a key the
	/// table lacks) TransLate gives the default text that the caller passes.
	/// </summary>
	public static class TransLator
	{
		private static readonly object m_lock = new object();
		private static Dictionary<string, string> m_texts = new Dictionary<string, string>(StringComparer.Ordinal);

		public static string TransLate(string key, string default_text)
		{
			string text;

			lock (m_lock)
			{
				if (key != null && m_texts.TryGetValue(key, out text))
					return text;
			}
			return default_text;
		}

		/// <summary>
		/// Makes the texts of a language file active: UTF-8 lines "KEY=text" ("\n" in a text
		/// stands for a line break; lines starting with ';' or '#' are comments). A missing or
		/// unreadable file (or null) leaves no table, so the default texts apply.
		/// </summary>
		public static bool LoadLanguageFile(string file_name)
		{
			Dictionary<string, string> texts = new Dictionary<string, string>(StringComparer.Ordinal);
			bool ret_val = false;

			try
			{
				if (!string.IsNullOrEmpty(file_name) && File.Exists(file_name))
				{
					foreach (string line in File.ReadAllLines(file_name, Encoding.UTF8))
					{
						int pos = line.IndexOf('=');
						string trimmed = line.TrimStart();

						if (pos <= 0 || trimmed.StartsWith(";") || trimmed.StartsWith("#"))
							continue;
						texts[line.Substring(0, pos).Trim()] = line.Substring(pos + 1).Replace("\\n", "\n");
					}
					ret_val = true;
				}
				else
				{
					ErrorLog.WriteLog("TransLator.LoadLanguageFile(): no language file [{0}], using default texts", file_name);
				}
			}
			catch (Exception ex)
			{
				ErrorLog.WriteLog("TransLator.LoadLanguageFile(): exception reading [{0}] - {1}", file_name, ex.ToString());
				texts.Clear();
			}

			lock (m_lock)
			{
				m_texts = texts;
			}
			return ret_val;
		}
	}
}
