/*
 * Base class for HTML pieces built from a FennedorMap. Render runs PreRender, RenderContent and
 * PostRender in that order. All three are empty here, for subclasses to override.
 */
using System;
using System.IO;
using Fennedor.Common.Renderer;
using Fennedor.Common.Logger;
using Fennedor.Common.Context;

namespace Fennedor.Common.Renderer
{
    public abstract class HtmlComponentRenderer : IHtmlComponentRenderer
    {
        protected FennedorMap FennedorMap;

        public HtmlComponentRenderer(FennedorMap fennedorMap)
        {
            this.FennedorMap = fennedorMap;
        }

        /**
        * Pre Render before the Content
        **/
        public virtual void PreRender(System.IO.TextWriter writer)
        {

        }

        /**
        * Render/Dynamic Generate the content
        **/
        public virtual void RenderContent(System.IO.TextWriter writer)
        {

        }

        /**
        * Post Render after the Render -- >Content
        **/
        public virtual void PostRender(System.IO.TextWriter writer)
        {

        }

        /**
        * Renders the content
        **/
        public virtual void Render(System.IO.TextWriter writer)
        {
            // An exception from any step is logged and not rethrown, so the caller sees no error.
            // The writer keeps whatever was written before the failure, and the later steps are
            // skipped.
            try
            {
                this.PreRender(writer);
                this.RenderContent(writer);
                this.PostRender(writer);
            }
            catch (Exception e)
            {
                FennedorLogger.LogException(e);
            }
        }

    }
}
