/*
 * Splits a JSON string into a pull-style stream of events. The caller loops on HasNext and
 * GetNextEvent, and after a KEY or VALUE event reads the quoted text with GetLastQuoteString. The
 * whole input is held in memory and scanned one character at a time from index. Braces, brackets,
 * quotes, colons and commas drive the events; whitespace, unquoted literals and all other
 * characters are skipped. An event stack of open containers tells a list item from an object key,
 * and lastEvent decides between KEY and VALUE inside objects.
 */
using System.Collections.Generic;
using System.IO;

namespace Fennedor.Common.Parser
{
    public class JSONParser
    {
        /// <summary>
        /// Full input; the TextReader constructor drains the reader into it with ReadToEnd.
        /// </summary>
        private string jsonString;
        private JSONParserEvent lastEvent;
        /// <summary>
        /// Position of the next character to read. A value of -1 means scanning has not started, so
        /// the first call returns START_DOCUMENT without consuming anything.
        /// </summary>
        private int index;
        private int lastIndex;
        /// <summary>
        /// quoteStartIndex and quoteEndIndex describe the current string: both are -1 when none is
        /// open, only start is set while one is open, and both are set once it has closed.
        /// </summary>
        private int quoteStartIndex;
        private int quoteEndIndex;
        /// <summary>
        /// Text between the quotes of the last closed string, escapes left raw; it survives until
        /// the call after its KEY or VALUE event.
        /// </summary>
        private string lastQuoteString;
        /// <summary>
        /// Zero-based counters used only in error messages. col is not advanced for a character
        /// that ends a call with an event, so it can lag behind.
        /// </summary>
        private int line = -1;
        private int col = -1;
        /// <summary>
        /// Stays true until the end of text or an error; once it is false, GetNextEvent throws.
        /// </summary>
        private bool nextEvent;
        /// <summary>
        /// START_DOCUMENT sits at the bottom, then one START_SET or START_LIST per open container;
        /// closers pop it without checking which kind they close.
        /// </summary>
        private Stack<JSONParserEvent> eventStack;

        public JSONParser(TextReader reader)
            : this(reader.ReadToEnd())
        {
        }

        public JSONParser(string jsonString)
        {
            this.jsonString = jsonString;
            this.lastEvent = JSONParserEvent.UNDEFINED_EVENT;
            this.index = -1;
            this.lastIndex = -1;
            this.line = -1;
            this.col = -1;
            this.quoteStartIndex = -1;
            this.quoteEndIndex = -1;
            this.lastQuoteString = null;
            this.nextEvent = true;
            this.eventStack = new Stack<JSONParserEvent>();
        }

        public bool HasNext()
        {
            return this.nextEvent;
        }

        public string GetLastQuoteString()
        {
            return this.lastQuoteString;
        }

        public JSONParserEvent GetNextEvent()
        {
            if (!this.nextEvent)
            {
                throw new ParserException("JSON Parser invalid : no next event");
            }
            if (this.index < 0)
            {
                this.index = 0;
                this.lastIndex = 0;
                this.line = 0;
                this.col = 0;
                this.lastEvent = JSONParserEvent.START_DOCUMENT_EVENT;
                this.eventStack.Push(this.lastEvent);
                return this.lastEvent;
            }
            // The string was handed to the caller with that event. Clearing it lets the next quote
            // open a new string; otherwise a closed string would make every later quote be
            // ignored.
            if (this.lastEvent == JSONParserEvent.KEY_EVENT || this.lastEvent == JSONParserEvent.VALUE_EVENT)
            {
                this.quoteStartIndex = -1;
                this.quoteEndIndex = -1;
                this.lastQuoteString = null;
            }
            while (this.index < this.jsonString.Length)
            {
                char c = this.jsonString[this.index++];
                switch (c)
                {
                    case '\n':
                        this.line++;
                        this.col = 0;
                        break;
                    case '{':
                        // The same test guards each structural character: it is skipped while a
                        // string is open, so {"a":"{x}"} yields no extra set events.
                        if (((this.quoteStartIndex < 0) || (this.quoteEndIndex >= 0)))
                        {
                            this.lastEvent = JSONParserEvent.START_SET_EVENT;
                            this.eventStack.Push(this.lastEvent);
                            this.nextEvent = true;
                            this.lastIndex = this.index - 1;
                            return this.lastEvent;
                        }
                        break;
                    case '}':
                        if (((this.quoteStartIndex < 0) || (this.quoteEndIndex >= 0)))
                        {
                            // START_DOCUMENT absorbs one extra closer; a second extra closer makes
                            // Pop throw InvalidOperationException.
                            this.eventStack.Pop();
                            this.lastEvent = JSONParserEvent.END_SET_EVENT;
                            this.nextEvent = true;
                            this.lastIndex = this.index - 1;
                            return this.lastEvent;
                        }
                        break;
                    case '[':
                        if (((this.quoteStartIndex < 0) || (this.quoteEndIndex >= 0)))
                        {
                            this.lastEvent = JSONParserEvent.START_LIST_EVENT;
                            this.eventStack.Push(this.lastEvent);
                            this.nextEvent = true;
                            this.lastIndex = this.index - 1;
                            return this.lastEvent;
                        }
                        break;
                    case ']':
                        if (((this.quoteStartIndex < 0) || (this.quoteEndIndex >= 0)))
                        {
                            this.eventStack.Pop();
                            this.lastEvent = JSONParserEvent.END_LIST_EVENT;
                            this.nextEvent = true;
                            this.lastIndex = this.index - 1;
                            return this.lastEvent;
                        }
                        break;
                    case '"':
                        // A quote preceded by an odd number of backslashes stays inside the string.
                        int backslashes = 0;
                        while (this.index - 2 - backslashes >= 0 && this.jsonString[this.index - 2 - backslashes] == '\\') backslashes++;
                        if (backslashes % 2 == 0)
                        {
                            if ((this.quoteStartIndex < 0) && (this.quoteEndIndex < 0))
                            {
                                this.quoteStartIndex = this.index - 1;
                            }
                            else if ((this.quoteStartIndex >= 0) && (this.quoteEndIndex < 0))
                            {
                                if (this.lastQuoteString != null)
                                {
                                    this.nextEvent = false;
                                    this.lastEvent = JSONParserEvent.EXCEPTION_EVENT;
                                    throw new ParserException("JSON Parser invalid quote format at line " + this.line.ToString() + " and col " + this.col.ToString());
                                }
                                else
                                {
                                    this.quoteEndIndex = this.index - 1;
                                    this.lastQuoteString = this.jsonString.Substring(this.quoteStartIndex + 1, this.quoteEndIndex - this.quoteStartIndex - 1);
                                    // Inside a list, every string is an item, whatever event came
                                    // before.
                                    if (this.eventStack.Peek() == JSONParserEvent.START_LIST_EVENT)
                                    {
                                        this.lastEvent = JSONParserEvent.VALUE_EVENT;
                                        this.nextEvent = true;
                                        this.lastIndex = this.index - 1;
                                        return this.lastEvent;
                                    }
                                    else if (this.lastEvent == JSONParserEvent.KEY_EVENT)
                                    {
                                        // In an object, a string right after a key is that key's
                                        // value.
                                        this.lastEvent = JSONParserEvent.VALUE_EVENT;
                                        this.nextEvent = true;
                                        this.lastIndex = this.index - 1;
                                        return this.lastEvent;
                                    }
                                    else if (this.lastEvent == JSONParserEvent.VALUE_EVENT || this.lastEvent == JSONParserEvent.START_SET_EVENT || this.lastEvent == JSONParserEvent.END_SET_EVENT || this.lastEvent == JSONParserEvent.END_LIST_EVENT)
                                    {
                                        // A string after an object opens, after a value, or after
                                        // a nested object or list closes starts a new key, such as
                                        // "b" in {"a":"x","b":"y"}.
                                        this.lastEvent = JSONParserEvent.KEY_EVENT;
                                        this.nextEvent = true;
                                        this.lastIndex = this.index - 1;
                                        return this.lastEvent;
                                    }
                                }
                            }
                        }
                        // A string that closes after any other event, such as a top-level string,
                        // returns nothing and stays closed, so later quotes are ignored.
                        break;
                    case ':':
                        if (((this.quoteStartIndex < 0) || (this.quoteEndIndex >= 0)))
                        {
                            // After a key the string is already cleared, so lastEvent is what lets
                            // the colon pass; a colon with nothing before it, as in {:"x"},
                            // throws.
                            if (this.lastQuoteString == null && this.lastEvent != JSONParserEvent.KEY_EVENT)
                            {
                                this.nextEvent = false;
                                this.lastEvent = JSONParserEvent.EXCEPTION_EVENT;
                                throw new ParserException("JSON Parser invalid (:) format at line " + this.line.ToString() + " and col " + this.col.ToString());
                            }
                        }
                        break;
                    case ',':
                        if (((this.quoteStartIndex < 0) || (this.quoteEndIndex >= 0)))
                        {
                            // Returns a VALUE event with a null string when a key is followed by a
                            // comma instead of a quoted value (the key's string was cleared when it
                            // was returned), so unquoted numbers, booleans and null are not captured.
                            if (this.lastEvent == JSONParserEvent.KEY_EVENT && this.lastQuoteString == null)
                            {
                                this.lastEvent = JSONParserEvent.VALUE_EVENT;
                                this.nextEvent = true;
                                this.lastIndex = this.index - 1;
                                return this.lastEvent;
                            }
                        }
                        break;
                }
                // Reached only for characters that did not end the call with an event.
                this.col++;
            }
            if (this.index >= this.jsonString.Length)
            {
                // Reaching the end of text ends the stream: HasNext turns false and any further
                // call throws.
                this.lastEvent = JSONParserEvent.END_DOCUMENT_EVENT;
                this.nextEvent = false;
            }
            else
            {
                this.nextEvent = false;
                this.lastEvent = JSONParserEvent.EXCEPTION_EVENT;
                throw new ParserException("JSON Parser invalid end reached, line " + this.line.ToString() + " and col " + this.col.ToString());
            }
            return this.lastEvent;
        }

        override public string ToString()
        {
            return null;
        }
    }
}
