/*
 * Turns semicolon-separated key=value text into a dictionary and back, and reads a card code and
 * an error status from it; the string overloads parse through GetDictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvinix.Common.Misc.Axess
{
	public static class AxessHelper
	{
		/// <summary>
		/// Skips pieces under three characters or without exactly one '='; a repeated key makes Add
		/// throw.
		/// </summary>
		public static Dictionary<string, string> GetDictionary(string text)
		{
			var result = new Dictionary<string, string>();
			foreach (var p in text.Split(';'))
			{
				if (p.Length < 3) continue;
				var para = p.Split('=');
				if (para.Length != 2) continue;
				result.Add(para[0], para[1]);
			}
			return result;
		}

		public static string GetText(Dictionary<string, string> dic)
		{
			var res = new StringBuilder();
			foreach (var key in dic.Keys)
			{
				// Each pair gets a leading ';', and GetDictionary's length check drops the empty
				// piece this makes.
				res.AppendFormat(";{0}={1}", key, dic[key]);
			}
			return res.ToString();
		}

		public static string GetCardCode(string text)
		{
			return GetCardCode(GetDictionary(text));
		}

		public static string GetCardCode(Dictionary<string, string> parametars)
		{
			string dt;
			if (!parametars.TryGetValue("nDTType", out dt))
				return "";
			string nPhysType;
			// Physical type 31 yields szChipID or ""; for other types the indexers below throw if
			// their key is missing.
			if (parametars.TryGetValue("nPhysType", out nPhysType) && nPhysType == "31")
			{
				string szChipID;
				if (parametars.TryGetValue("szChipID", out szChipID))
					return szChipID;
				return "";
			}
			if (dt == "2" || dt == "3" || dt == "4")
				return parametars["szChipID"];
			return parametars["szOEMData"];
		}

		public static bool IsOK(string text, out string message)
		{
			return IsOK(GetDictionary(text), out message);
		}

		public static bool IsOK(Dictionary<string, string> parametars, out string message)
		{
			message = "OK!";
			string sErr;
			if (!parametars.TryGetValue("nError", out sErr))
				return true;
			// Skips the first two characters and reads the rest as hex, so "0x1A" gives 26.
			int nErr = int.Parse(sErr.Substring(2), System.Globalization.NumberStyles.HexNumber);
			parametars.TryGetValue("szError", out message);
			return nErr == 0;
		}
	}
}
