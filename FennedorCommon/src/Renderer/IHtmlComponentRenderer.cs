/*
 * Text renderer split into PreRender, RenderContent and PostRender steps, each writing to a
 * TextWriter.
 */
using System.IO;

using Fennedor.Common.Context;

namespace Fennedor.Common.Renderer
{
	public interface IHtmlComponentRenderer : ITextRenderer
	{
	    void PreRender(TextWriter writer);

		void RenderContent(TextWriter writer);

	    void PostRender(TextWriter writer);
    }
}
