using System;
using System.Linq;
using System.Web;

namespace Fennedor.Common.Parser

{
  /// <summary>
  /// Splits a cookie header such as "a=1; b=2" into a FennedorMap of trimmed names and values.
  /// </summary>
  public class FennedorMapCookieParser : IStringParser
    {
        /**
        * Value Store
        **/
      private Fennedor.Common.Context.FennedorMap fennedorMap;

        /**
        * Constructor
        **/
      public FennedorMapCookieParser()
      {
         fennedorMap = null;
      }

      /**
       * Parsing of the Cookie
       **/
      public void Parse(string s)
      {
          // The previous result is cleared first, so after Parse(null) the FennedorMap property returns
          // null.
          this.fennedorMap = null;
          if (s==null)
          {
              return;
          }
          this.fennedorMap = new Fennedor.Common.Context.FennedorMap();
          string[] items = Fennedor.Common.Util.StringUtil.Split(s, ";");
          foreach (string item in items)
          {
              // Only the first '=' separates name and value, so a value may contain '='. An item
              // without '=' is skipped.
              string[] itemComponents = item.Split(new char[] { '=' }, 2);
              if (itemComponents.Length == 2)
              {
                  fennedorMap.SetValue(Fennedor.Common.Util.StringUtil.Trim(itemComponents[0]), Fennedor.Common.Util.StringUtil.Trim(itemComponents[1]));
              }
          }
      }

        /**
        * return the resulting fennedorMap from the parsed String
        **/
      public Fennedor.Common.Context.FennedorMap FennedorMap
      {
          get
          {
              return this.fennedorMap;
          }
      }

      /**
       * Return a String Representation of the Cookie
       **/
      public override string ToString()
      {
          return null;
      }
  }
}
