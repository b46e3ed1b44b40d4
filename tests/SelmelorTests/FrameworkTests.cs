using System.IO;
using Fennedor.Common.Context;
using Xunit;

namespace SelmelorTests
{
	public class FrameworkTests
	{
		[Fact]
		public void IniLoadsSections()
		{
			FennedorContext context = TestSupport.InitContext("FrameworkTest", "[Log]\nLogLevel=2\n[Other]\nKey=Value\n");
			Assert.Equal("Value", context.FennedorConfig["Other"].GetValue("Key"));
		}
	}
}
