/*
 * Turns a dotted version string into an integer in which each part takes three decimal digits, so
 * '1.2.3' becomes 3 + 2*1000 + 1*1000000 = 1002003.
 */
using Fennedor.Common.Util;
using System;

namespace Fennedor.Common.Context
{
	public class FennedorVersion
	{
		private string version;
		private int code;

		public FennedorVersion(string version)
		{
			this.version = version;
			this.code = 0;
			string[] a = StringUtil.Split(version, ".");
			for (int i = a.Length - 1, factor = 0; i >= 0; i--)
			{
				// Int32.Parse throws on a non-numeric part, and a part of 1000 or more spills into
				// the next part's digits: '1.1000' gives 2000, the same as '2.0'.
				int n = Int32.Parse(a[i]);
				this.code += n * (int)Math.Pow(1000, factor);
				factor++;
			}
		}

		public int Code
		{
			get
			{
				return this.code;
			}
		}

		public string Version
		{
			get
			{
				return this.version;
			}
		}
	}
}
