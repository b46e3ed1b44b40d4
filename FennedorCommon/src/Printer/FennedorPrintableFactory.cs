using System.Drawing.Printing;
using Fennedor.Common.Context;

namespace Fennedor.Common.Printer
{
    public class FennedorPrintableFactory: FennedorFactory
    {
        public FennedorPrintableFactory()
        {
            // The stored instance is only a prototype; callers get clones, never this object.
            factoryMap.SetValue("html", new FennedorPrintableHtml());
        }

        public virtual Printable CreatePrintable(string key)
        {
            // Unknown keys yield null rather than throwing.
            Printable p = (Printable)factoryMap.GetValue(key);
            if (p == null)
            {
                return null;
            }

            // Every clone is cast to FennedorPrintableHtml, so a prototype of another Printable
            // type registered here would throw InvalidCastException.
            return (FennedorPrintableHtml)p.Clone();
        }

    }
}
