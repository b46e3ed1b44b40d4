/*
 * Base contract for renderers that write their output to a TextWriter.
 */
using System.IO;

namespace Fennedor.Common.Renderer
{
	public interface ITextRenderer
	{
		void Render(TextWriter writer);
	}
}
