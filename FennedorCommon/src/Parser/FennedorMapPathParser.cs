/*
 * Builds the list form of a path by pulling events from FennedorMapPathEventParser until END. Each
 * KEY or KEY_VALUE event adds a KEY item holding the key text, and a VALUE event stores the index
 * text on the item added last. For example, a.b[2].c yields the items a, b with Value 2, and c.
 * The list is kept until the next Parse and is read through GetFennedorMapPathList.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Fennedor.Common.Context;

namespace Fennedor.Common.Parser
{
    /// <summary>
    /// Turns a path string into FennedorMapPathItem entries, one per key, with an index value attached
    /// to the key just before it.
    /// </summary>
    public class FennedorMapPathParser : ITextParser
    {
           /**
            * Cached Result List of FennedorMapPath
            */
           private List<FennedorMapPathItem> FennedorMapPathList;

        /**
         * Constructor
         **/
        public FennedorMapPathParser()
        {
            // Stays null until the first Parse, so GetFennedorMapPathList returns null before
            // then.
            FennedorMapPathList = null;
        }

        /**
         * Parse a FennedorMapPAth String
         **/
        public void Parse(string path)
        {

            // The reader is closed in finally even when the event parser throws a ParserException.
            StringReader reader = new StringReader(path);
            try
            {
                this.Parse(reader);
            }

            finally
            {
                reader.Close();
            }

        }

        public void Parse(TextReader reader) {
            // A fresh list replaces the old one at the start. A failed parse therefore leaves the
            // items read before the error, and a list handed out earlier is not changed.
            FennedorMapPathList = new List<FennedorMapPathItem>();
            string key = null;
            string value = null;
            FennedorMapPathEventParser eventParser = new FennedorMapPathEventParser(reader);
            while (eventParser.HasNext())
            {
                FennedorMapPathParserEvent parserEvent = eventParser.GetNextEvent();
                switch (parserEvent)
                {
                    case FennedorMapPathParserEvent.KEY_EVENT:
                    case FennedorMapPathParserEvent.KEY_VALUE_EVENT:
                        key = eventParser.GetLastContent();
                        FennedorMapPathItem item = new FennedorMapPathItem(FennedorMapPathType.KEY, key);
                        FennedorMapPathList.Add(item);
                        break;
                    case FennedorMapPathParserEvent.VALUE_EVENT:
                        value = eventParser.GetLastContent();
                        if (FennedorMapPathList.Count <= 0)
                        {
                            throw new ParserException("FennedorMatpPath invalid : no key for value");
                        }
                        FennedorMapPathList[FennedorMapPathList.Count - 1].Value = value;
                        break;
                    case FennedorMapPathParserEvent.END_EVENT:
                        return;
                    // START, START_INDEX and END_INDEX carry no text and are skipped.
                    default:
                        break;
                }
            }
        }
        /**
         * Returns the Result of the Last Parse as a List of FennedorMapPathItem
         */
        public List<FennedorMapPathItem> GetFennedorMapPathList()
        {
            return FennedorMapPathList;
        }
        /**
         * ToString Representation
         **/
        public override string ToString()
        {
            return null;
        }
    }
  }
