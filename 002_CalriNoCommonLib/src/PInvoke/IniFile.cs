using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;

namespace CalriNo.CommonInteropLib.PInvoke
{
	/// <summary>
	/// The profile (INI file) calls. On Windows these are kernel32's; here they are managed code
	/// with the same results. Section and key names match without regard to case.
	/// </summary>
	public class IniFile
	{
		private string m_strPathFile;

		public IniFile(string pstrPathFile)
		{
			m_strPathFile = pstrPathFile;
		}

		public string ReadString(string pstrSection, string pstrKey, string pstrDefault)
		{
			string strValue = ReadValue(ReadLines(m_strPathFile), pstrSection, pstrKey);
			return (strValue == null) ? pstrDefault : strValue;
		}

		/// <summary>
		/// The section's lines in order, blank lines left out.
		/// </summary>
		public StringCollection ReadSection(string pstrSection)
		{
			StringCollection keyValues = new StringCollection();
			List<string> lines = ReadLines(m_strPathFile);
			int iSection = FindSection(lines, pstrSection);
			if (iSection < 0)
				return keyValues;
			for (int i = iSection + 1; i < lines.Count && !IsSection(lines[i]); i++)
			{
				if (lines[i].Trim().Length > 0)
					keyValues.Add(lines[i].Trim());
			}
			return keyValues;
		}

		/// <summary>
		/// Replaces the section's lines with the given ones, adding the section where it is missing.
		/// </summary>
		public void WriteSection(string pstrSection, StringCollection pKeyValues)
		{
			List<string> lines = ReadLines(m_strPathFile);
			int iSection = FindSection(lines, pstrSection);
			if (iSection < 0)
			{
				lines.Add("[" + pstrSection + "]");
				iSection = lines.Count - 1;
			}
			int iEnd = iSection + 1;
			while (iEnd < lines.Count && !IsSection(lines[iEnd]))
				iEnd++;
			lines.RemoveRange(iSection + 1, iEnd - iSection - 1);
			string[] arstrKeyValues = new string[pKeyValues.Count];
			pKeyValues.CopyTo(arstrKeyValues, 0);
			lines.InsertRange(iSection + 1, arstrKeyValues);
			WriteLines(m_strPathFile, lines);
		}

		/// <summary>
		/// Copies the value, or the default where the key is missing, and returns the number of
		/// characters copied.
		/// </summary>
		public static int GetPrivateProfileString(string pstrSection, string pstrKey, string pstrDefault,
			StringBuilder psbReturned, int piSize, string pstrFileName)
		{
			string strValue = ReadValue(ReadLines(pstrFileName), pstrSection, pstrKey);
			if (strValue == null)
				strValue = (pstrDefault == null) ? "" : pstrDefault;
			if (strValue.Length > piSize - 1)
				strValue = strValue.Substring(0, Math.Max(piSize - 1, 0));
			psbReturned.Length = 0;
			psbReturned.Append(strValue);
			return strValue.Length;
		}

		/// <summary>
		/// The number at the start of the value, 0 where there is none, or the default where the
		/// key is missing.
		/// </summary>
		public static int GetPrivateProfileInt(string pstrSection, string pstrKey, int piDefault, string pstrFileName)
		{
			string strValue = ReadValue(ReadLines(pstrFileName), pstrSection, pstrKey);
			if (strValue == null)
				return piDefault;
			int i = (strValue.StartsWith("-") || strValue.StartsWith("+")) ? 1 : 0;
			long lValue = 0;
			for (; i < strValue.Length && Char.IsDigit(strValue[i]); i++)
				lValue = unchecked(lValue * 10 + (strValue[i] - '0'));
			return unchecked((int)(strValue.StartsWith("-") ? -lValue : lValue));
		}

		/// <summary>
		/// Creates the file, section or key where it is missing, or replaces the value.
		/// </summary>
		public static bool WritePrivateProfileString(string pstrSection, string pstrKey, string pstrValue, string pstrFileName)
		{
			List<string> lines = ReadLines(pstrFileName);
			int iSection = FindSection(lines, pstrSection);
			if (iSection < 0)
			{
				lines.Add("[" + pstrSection + "]");
				lines.Add(pstrKey + "=" + pstrValue);
			}
			else
			{
				int iKey = FindKey(lines, iSection, pstrKey);
				if (iKey >= 0)
					lines[iKey] = pstrKey + "=" + pstrValue;
				else
				{
					// After the section's last line that is not blank
					int iLast = iSection;
					for (int i = iSection + 1; i < lines.Count && !IsSection(lines[i]); i++)
					{
						if (lines[i].Trim().Length > 0)
							iLast = i;
					}
					lines.Insert(iLast + 1, pstrKey + "=" + pstrValue);
				}
			}
			WriteLines(pstrFileName, lines);
			return true;
		}

		private static List<string> ReadLines(string pstrFileName)
		{
			if (!File.Exists(pstrFileName))
				return new List<string>();
			return new List<string>(File.ReadAllLines(pstrFileName, Encoding.Default));
		}

		private static void WriteLines(string pstrFileName, List<string> plines)
		{
			File.WriteAllText(pstrFileName, string.Join("\r\n", plines.ToArray()) + "\r\n", Encoding.Default);
		}

		private static bool IsSection(string pstrLine)
		{
			return pstrLine.Trim().StartsWith("[");
		}

		private static int FindSection(List<string> plines, string pstrSection)
		{
			for (int i = 0; i < plines.Count; i++)
			{
				if (string.Compare(plines[i].Trim(), "[" + pstrSection + "]", StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}

		private static int FindKey(List<string> plines, int piSection, string pstrKey)
		{
			for (int i = piSection + 1; i < plines.Count && !IsSection(plines[i]); i++)
			{
				int iEqual = plines[i].IndexOf('=');
				if (iEqual > 0 && string.Compare(plines[i].Substring(0, iEqual).Trim(), pstrKey, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}

		private static string ReadValue(List<string> plines, string pstrSection, string pstrKey)
		{
			int iSection = FindSection(plines, pstrSection);
			if (iSection < 0)
				return null;
			int iKey = FindKey(plines, iSection, pstrKey);
			if (iKey < 0)
				return null;
			return plines[iKey].Substring(plines[iKey].IndexOf('=') + 1).Trim();
		}
	}
}
