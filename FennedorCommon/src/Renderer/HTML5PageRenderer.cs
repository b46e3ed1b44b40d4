/*
 * Writes an HTML5 page skeleton in a fixed order: the doctype, then an html element holding a head
 * and a body. Each part is a virtual method. The title, stylesheet link, style, script, body
 * header, content and footer hooks are empty here, for a subclass to override and fill the page.
 * Only the doctype, the tags and the two meta tags come from the base class.
 */
using System;
using System.IO;

namespace Fennedor.Common.Renderer
{
    public class HTML5PageRenderer : IHtmlRenderer
    {
        /**
        * Render Method
        */
        public virtual void Render (TextWriter writer)
        {
            // The doctype must come before the html tag, and the head before the body.
            this.RenderProlog(writer);
            writer.Write("<html>\n");
            this.RenderHead(writer);
            this.RenderBody(writer);
            writer.Write("</html>\n");
        }

        /**
        * Prolog -- DOCTYPE
        */
        public virtual void RenderProlog(TextWriter writer)
        {
            writer.Write("<!DOCTYPE html>\n");
        }

        /**
        * BeginRender -- <Body>
        */
        public virtual void RenderBody(TextWriter writer)
        {
            // Header, content and footer are written in that order between the body tags.
            writer.Write("<body>\n");
            this.RenderBodyHeader(writer);
            this.RenderBodyContent(writer);
            this.RenderBodyFooter(writer);
            writer.Write("</body>\n");
        }

        /**
        * Body Content
        */
        public virtual void RenderBodyContent(TextWriter writer)
        {

        }

        /**
        * Body Header
        */
        public virtual void RenderBodyHeader(TextWriter writer)
        {

        }

        /**
        * Body Footer
        */
        public virtual void RenderBodyFooter(TextWriter writer)
        {

        }

        /**
        * Render -- <Head>
        */
        public virtual void RenderHead(TextWriter writer)
        {
            writer.Write("<head>\n");
            this.RenderHeadTitle(writer);
            this.RenderHeadMeta(writer);

            // Linked stylesheets are written before the inline style block, so rules from
            // RenderHeadCSS come later in the cascade and win ties of equal specificity.
            this.RenderHeadCSSLinks(writer);
            // The style and script tags are written even when their hooks add nothing, so by
            // default every page has an empty style element and an empty script element.
            writer.Write("<style type=\"text/css\">");
            this.RenderHeadCSS(writer);
            writer.Write("</style>\n");

            writer.Write("<script type=\"text/javascript\">");
            this.RenderHeadScript(writer);
            writer.Write("</script>\n");
            writer.Write("</head>\n");
        }

        /**
        * Head Title
        */
        public virtual void RenderHeadTitle(TextWriter writer)
        {

        }

        /**
        * Head Meta
        */
        public virtual void RenderHeadMeta(TextWriter writer)
        {
            // These meta tags follow the title; an override that still wants them must call this
            // base method.
            writer.Write("<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">");
            writer.Write("<meta charset=\"UTF-8\">");
        }

        /**
        * Head CSS Links
        */
        public virtual void RenderHeadCSSLinks(TextWriter writer)
        {

        }

        /**
        * Head CSS
        */
        public virtual void RenderHeadCSS(TextWriter writer)
        {
            
        }

        /**
        * HEAD Script
        */
        public virtual void RenderHeadScript(TextWriter writer)
        {

        }

        /**
        * Renders a Link of type css in the Head
        **/

        public virtual void RenderCSSLink(TextWriter writer, String cssLink)
        {
            // cssLink goes into href exactly as given, with nothing escaped; an override of
            // RenderHeadCSSLinks can call this once for each stylesheet.
            writer.Write("<link rel=\"stylesheet\" type=\"text/css\" href=\""+cssLink+"\"/>");
        }

    }
}
