// Stand-in: the Windows script host (a COM engine) behind ParsedScript has no counterpart here.
// It holds only what ParsedScript touches: the engine's Site and the last exception the script raised.
using System;

namespace Fennedor.Common.Util
{
	public class ScriptEngine
	{
		public class ScriptSite
		{
			public Exception LastException { get; set; }
		}

		public ScriptSite Site { get; } = new ScriptSite();
	}
}
