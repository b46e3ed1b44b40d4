using System;
using System.IO;
using System.Text.RegularExpressions;
using Fennedor.Common.Logger;
using Fennedor.Common.Parser;
using Fennedor.Common.Util;

namespace Fennedor.Common.Context
{
   public class FennedorMapUtil
   {
       /// <summary>
       /// Replaces in place every string value that looks like a JSON object ("{...}") with a
       /// parsed FennedorMap. Strings that fail to parse are kept as they were. Only the top level is
       /// scanned; nested maps are not visited.
       /// </summary>
       public static void ParseJSON(FennedorMap fennedorMap)
       {
          String[] keys = fennedorMap.GetKeyArray();
          foreach (string key in keys)
          {
              object val = fennedorMap.GetValue(key);
              if (val is string)
              {
                 string s = (string) val;
                 if (s.StartsWith("{") && s.EndsWith("}"))
                 {
                     FennedorMap parsedMap = ParseJSON(s);
                     if (parsedMap != null)
                     {
                         fennedorMap.SetValue(key, parsedMap);
                     }
                 }
              }
          }
       }

       public static FennedorMap ParseJSON(String s)
       {
           // Only a null literal standing as a value is quoted. Worked example: {"a":null} becomes
           // {"a":"null"}, so the parser stores the string "null"; a value such as "nullable" is
           // left alone.
           s = Regex.Replace(s, "(?<=[:\\[,]\\s*)null(?=\\s*[,}\\]])", "\"null\"");
           FennedorMapJSONParser p = new FennedorMapJSONParser();
           TextReader tr = new StringReader(s);
           try
           {
               p.Parse(tr);
               return p.FennedorMap;
           }
           catch (Exception ex)
           {
               FennedorLogger.LogError("FennedorMap.ParseJSON did fail, s = " + s);
               FennedorLogger.LogError("FennedorMap.ParseJSON exception = " + ex.ToString());
           }
           finally
           {
               tr.Close();
           }
           return null;
       }
   }
}
