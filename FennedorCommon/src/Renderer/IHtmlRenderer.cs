/*
 * Text renderer broken into page sections: prolog, head with title, meta, CSS links, inline CSS
 * and script, then body with header, content and footer, each written to a TextWriter.
 */
using System.IO;

namespace Fennedor.Common.Renderer
{
	public interface IHtmlRenderer : ITextRenderer
	{
		void RenderProlog(TextWriter writer);

		void RenderHead(TextWriter writer);

		void RenderHeadTitle(TextWriter writer);

		void RenderHeadMeta(TextWriter writer);

		void RenderHeadCSSLinks(TextWriter writer);

		void RenderHeadCSS(TextWriter writer);

		void RenderHeadScript(TextWriter writer);

		void RenderBody(TextWriter writer);

		void RenderBodyHeader(TextWriter writer);

		void RenderBodyContent(TextWriter writer);

		void RenderBodyFooter(TextWriter writer);
    }
}
