/*
 * Turns JSON text into a FennedorMap tree by consuming JSONParser's event stream. A stack holds
 * the open maps and lists, and currentElement tracks its top. A START event attaches a new
 * container to the current one and pushes it; an END event pops and falls back to the new top.
 * keyString holds the last key until a value or nested object consumes it. Tracing
 * {"a":"x","b":["y",{"c":"z"}]} gives a root map with a="x", and b is a list holding "y" and a map
 * with c="z".
 */
using System;
using System.IO;
using System.Collections.Generic;
using Fennedor.Common.Context;

namespace Fennedor.Common.Parser
{
    
    /// <summary>
    /// Builds a FennedorMap tree from JSON: objects become FennedorMap, arrays become List&lt;object&gt;, and
    /// every value is a string.
    /// </summary>
    public class FennedorMapJSONParser : ITextParser
    {
        /// <summary>
        /// Result of the last Parse; null before any parse or when no top-level object was found.
        /// </summary>
        private FennedorMap fennedorMap;

        public FennedorMapJSONParser()
        {
            this.fennedorMap = null;
        }

        /// <summary>
        /// Replaces any earlier result. Only the first top-level object is kept in FennedorMap; a
        /// top-level array leaves FennedorMap null.
        /// </summary>
        public void Parse(TextReader reader)
        {
            // Cleared first so that input without an object does not leave an earlier result
            // visible.
            this.fennedorMap = null;
            object currentElement = null;
            string keyString = null;
            string valueString = null;
            Stack<object> stack = new Stack<object>();

            JSONParser parser = new JSONParser(reader);

            while (parser.HasNext())
            {
                JSONParserEvent evt = parser.GetNextEvent();
                switch (evt)
                {
                    case JSONParserEvent.START_SET_EVENT:
                        // Only the first object becomes the root; it is also pushed so that nested
                        // values have a parent.
                        if (currentElement == null && this.fennedorMap == null)
                        {
                            this.fennedorMap = new FennedorMap();
                            currentElement = this.fennedorMap;
                            stack.Push(currentElement);
                        }
                        else if (currentElement is FennedorMap && keyString != null)
                        {
                            FennedorMap map = new FennedorMap();
                            ((FennedorMap)currentElement).SetValue(keyString, map);
                            keyString = null;
                            currentElement = map;
                            stack.Push(currentElement);
                        } else if (currentElement is List<object>)
                        {
                            FennedorMap map = new FennedorMap();
                            ((List<object>)currentElement).Add(map);
                            keyString = null;
                            currentElement = map;
                            stack.Push(currentElement);

                        }
                        else
                        {
                            // Reached by a second top-level object or by an object inside a map
                            // with no pending key. The new map is pushed so its contents still
                            // parse, but nothing holds it, so they are dropped.
                            currentElement = new FennedorMap();
                            stack.Push(currentElement);
                        }
                        break;

                    case JSONParserEvent.END_SET_EVENT:
                        // A closer with no open container here makes Stack.Pop throw
                        // InvalidOperationException.
                        stack.Pop();
                        currentElement = null;
                        if (stack.Count > 0)
                        {
                            currentElement = stack.Peek();
                        }
                        break;

                    case JSONParserEvent.START_LIST_EVENT:
                        List<object> list = new List<object>();
                        // A list under a map is stored under keyString; the key is not cleared at
                        // this point.
                        if (currentElement is FennedorMap)
                        {
                            ((FennedorMap)currentElement).SetValue(keyString, list);
                        }
                        if(currentElement is List<object>)
                        {
                            ((List<object>)currentElement).Add(list);
                        }

                        // Without a parent the list is still pushed so its items have somewhere to
                        // go, but nothing keeps it after Parse returns.
                        currentElement = list;
                        stack.Push(currentElement);
                        break;

                    case JSONParserEvent.END_LIST_EVENT:
                        stack.Pop();
                        // After the outermost list closes the stack is empty, so currentElement
                        // becomes null.
                        currentElement = null;
                        if (stack.Count > 0)
                        {
                            currentElement = stack.Peek();
                        }
                        break;

                    case JSONParserEvent.KEY_EVENT:
                        keyString = parser.GetLastQuoteString();
                        break;

                    case JSONParserEvent.VALUE_EVENT:
                        valueString = parser.GetLastQuoteString();
                        // An unquoted value has no string and is stored as null.
                        string valueStringDecoded = valueString == null ? null : this.DecodeJSON(valueString);
                        // With no current container, such as a value after the root has closed,
                        // the value is dropped.
                        if (currentElement is FennedorMap)
                        {
                            ((FennedorMap)currentElement).SetValue(keyString, valueStringDecoded);
                            keyString = null;
                            valueString = null;
                        }
                        else if (currentElement is List<object>)
                        {
                            ((List<object>)currentElement).Add(valueStringDecoded);
                            // Clearing keyString here also drops a key that a list under a map
                            // kept from its START event.
                            keyString = null;
                            valueString = null;
                        }
                        break;

                    case JSONParserEvent.END_DOCUMENT_EVENT:
                        // Returns once the text is used up; the built tree is then read through
                        // FennedorMap.
                        return;

                    case JSONParserEvent.START_DOCUMENT_EVENT:
                    default:
                        break;
                }
            }
        }

        public FennedorMap FennedorMap
        {
            get
            {
                return this.fennedorMap;
            }
        }

        override public string ToString()
        {
            return null;
        }

        protected string DecodeJSON(string value)
        {
            // Double backslashes are reduced first, then backslash-quote; for example say \"hi\"
            // becomes say "hi". Other escapes such as \n or \t stay as written.
            value = value.Replace("\\\\", "\\");
            value = value.Replace("\\\"", "\"");
            return value;
        }
    }
}
