using System;
using System.Text;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Null-safe string helpers.
	/// </summary>
	public static class StringUtil
	{
		public static bool IsEmptyOrNull(string value)
		{
			return string.IsNullOrEmpty(value);
		}

		public static bool IsEmptyOrNull(object value)
		{
			return value == null || value.ToString().Length == 0;
		}

		public static bool IsTrimmedEmptyOrNull(string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		public static string Trim(string value)
		{
			return value == null ? null : value.Trim();
		}

		/// <summary>
		/// Compares two values by their text; two nulls are equal.
		/// </summary>
		public static new bool Equals(object a, object b)
		{
			if (a == null || b == null)
			{
				return a == null && b == null;
			}
			return a.ToString() == b.ToString();
		}

		public static bool EqualsIgnoreCase(string a, string b)
		{
			return string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
		}

		public static bool Contains(string value, string part)
		{
			return value != null && part != null && value.Contains(part);
		}

		public static bool ContainsIgnoreCase(string value, string part)
		{
			return value != null && part != null && value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool StartsWithIgnoreCase(string value, string head)
		{
			return value != null && head != null && value.StartsWith(head, StringComparison.OrdinalIgnoreCase);
		}

		public static string[] Split(string value, string separator)
		{
			if (value == null)
			{
				return new string[0];
			}
			return value.Split(new string[] { separator }, StringSplitOptions.None);
		}

		/// <summary>
		/// The value without a leading head, compared ignoring case.
		/// </summary>
		public static string CutHead(string value, string head)
		{
			if (StartsWithIgnoreCase(value, head))
			{
				return value.Substring(head.Length);
			}
			return value;
		}

		/// <summary>
		/// The text before the separator ("name" of "name AS alias"), or the whole value without one.
		/// </summary>
		public static string GetHead(string value, string separator)
		{
			int index = value == null ? -1 : value.IndexOf(separator, StringComparison.OrdinalIgnoreCase);
			return index < 0 ? value : value.Substring(0, index);
		}

		/// <summary>
		/// The text after the separator ("alias" of "name AS alias"), or null without one.
		/// </summary>
		public static string GetTail(string value, string separator)
		{
			int index = value == null ? -1 : value.IndexOf(separator, StringComparison.OrdinalIgnoreCase);
			return index < 0 ? null : value.Substring(index + separator.Length);
		}

		public static string ByteArrayToHexString(byte[] bytes)
		{
			return bytes == null ? null : BitConverter.ToString(bytes).Replace("-", "");
		}

		/// <summary>
		/// Two upper-case hex digits for each character.
		/// </summary>
		public static string ToHex(string value)
		{
			StringBuilder hex = new StringBuilder();
			foreach (char c in value ?? "")
			{
				hex.Append(((int)c).ToString("X2"));
			}
			return hex.ToString();
		}
	}
}
