/*
 * Parses a single call of the form name(a,b) into a function name and a list of parameter strings.
 * A private scanner turns the whole input into a sequence of events, and Parse consumes them to
 * fill its two fields. ParseFennedorMap wraps this for a string and returns the result as a map,
 * or null when parsing fails. Parameters are raw substrings between delimiters, with no trimming,
 * quoting or nesting.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Fennedor.Common.Context;
using Fennedor.Common.Parser;
using Fennedor.Common.Logger;

namespace Fennedor.Common.Function
{
    /// <summary>
    /// Function Call Parser
    /// </summary>
    public class FunctionCallParser : ITextParser
    {
        /// <summary>
        /// This is null until Parse runs; Parse sets it to empty at the start event, so input with
        /// no '(' leaves it empty.
        /// </summary>
        private string functionName;
        private List<string> parameterList;

        /// Constructors 
        public FunctionCallParser() { }

        public String GetFunctionName()
        {
            return functionName;
        }

        public List<string> GetParameterList()
        {
            return parameterList;
        }

        /// <summary>
        /// Function Call Parser Event Definition
        /// </summary>
        public enum FunctionCallParserEvent
        {
            UNDEFINED_EVENT = 0,
            START_EVENT = 1,
            END_EVENT = 2,
            NAME_EVENT = 3,
            PARAM_START_EVENT = 4,
            PARAM_EVENT = 5,
            PARAM_END_EVENT = 6,
            EXCEPTION_EVENT = 7
        }

        /// <summary>
        /// lastIndex marks where the current name or parameter begins, index is the next character
        /// to read, and lastEvent decides which delimiters are legal. Trace for "f(a,b)": START;
        /// '(' gives NAME "f"; PARAM_START; ',' gives PARAM "a"; ')' gives PARAM "b" and is read
        /// again to give PARAM_END; the end of the text gives END.
        /// </summary>
        private class FunctionCallEventParser
        {
            string functionString;
            bool nextEvent;
            FunctionCallParserEvent lastEvent;
            int index = -1;
            int lastIndex = -1;
            int line = -1;
            int col = -1;
            string lastFunctionString;

            public FunctionCallEventParser(TextReader textReader)
            {
                // The whole reader is consumed here, so scanning works on an in-memory string.
                functionString = textReader.ReadToEnd();
                index = -1;
                lastIndex = -1;
                line = -1;
                col = -1;
                nextEvent = true;
            }

            public bool HasNext()
            {
                return nextEvent;
            }

            public string GetLastFunctionString()
            {
                return lastFunctionString;
            }

            public FunctionCallParserEvent GetNextEvent()
            {
                if (!nextEvent)
                {
                    throw new ParserException("Function Call Parser invalid : no next event");
                }
                // index starts at -1, so the first call only sets the position counters and
                // reports START without reading a character.
                if (index < 0)
                {
                    index = 0;
                    lastIndex = 0;
                    line = 1;
                    col = 0;
                    lastEvent = FunctionCallParserEvent.START_EVENT;
                    return lastEvent;
                }
                // PARAM_START follows NAME without consuming any input.
                if (lastEvent == FunctionCallParserEvent.NAME_EVENT)
                {
                    lastEvent = FunctionCallParserEvent.PARAM_START_EVENT;
                    return lastEvent;
                }
                while (index < functionString.Length)
                {
                    char c = functionString[index++];
                    switch (c)
                    {
                        // A newline advances line and resets col to 1. It is still included in any
                        // name or parameter text, since that text is cut from lastIndex.
                        case '\n':
                            line++;
                            col = 0;
                            col++;
                            break;
                        case '(':
                            // Only the first '(' is accepted; a '(' inside the parameters, as in
                            // f(g(x)), throws because lastEvent is no longer START.
                            if (lastEvent != FunctionCallParserEvent.START_EVENT)
                            {
                                throw new ParserException("Function Parser invalid starting bracket format at line " + line.ToString() + " and col " + col.ToString());
                            }
                            lastEvent = FunctionCallParserEvent.NAME_EVENT;
                            // index is already past the '(', so the length index - lastIndex - 1
                            // leaves it out; for "f(" this is Substring(0, 1) = "f".
                            lastFunctionString = functionString.Substring(lastIndex, index - lastIndex - 1);
                            // The next parameter starts after the delimiter.
                            lastIndex = index;
                            nextEvent = true;
                            return lastEvent;
                        case ')':
                            // A difference above 1 means at least one character lies between the
                            // last delimiter and ')'. For f() or f(a,) the difference is 1, so no
                            // parameter is emitted and the trailing empty one is dropped.
                            if ((lastEvent == FunctionCallParserEvent.PARAM_START_EVENT || lastEvent == FunctionCallParserEvent.PARAM_EVENT) && index - lastIndex > 1)
                            {
                                // The text before ')' is the last parameter; the ')' is read
                                // again and then ends the parameters.
                                lastEvent = FunctionCallParserEvent.PARAM_EVENT;
                                lastFunctionString = functionString.Substring(lastIndex, index - lastIndex - 1);
                                // Stepping back makes the next call read ')' again with lastIndex
                                // on it, so the difference is 1 and PARAM_END follows.
                                index--;
                                lastIndex = index;
                                return lastEvent;
                            }
                            if (lastEvent == FunctionCallParserEvent.PARAM_START_EVENT || lastEvent == FunctionCallParserEvent.PARAM_EVENT)
                            {
                                lastEvent = FunctionCallParserEvent.PARAM_END_EVENT;
                                nextEvent = true;
                                lastIndex = index - 1;
                                return lastEvent;
                            }
                            // A ')' before the '(' or after PARAM_END, such as a second ')', ends
                            // up here.
                            throw new ParserException("Function Parser invalid ending bracket format at line " + line.ToString() + " and col " + col.ToString());
                        case ',':
                            if (lastEvent == FunctionCallParserEvent.PARAM_START_EVENT || lastEvent == FunctionCallParserEvent.PARAM_EVENT)
                            {
                                // A comma right after another delimiter yields an empty string, so
                                // f(,a) gives the parameters "" and "a".
                                lastEvent = FunctionCallParserEvent.PARAM_EVENT;
                                nextEvent = true;
                                lastFunctionString = functionString.Substring(lastIndex, index - lastIndex - 1);
                                lastIndex = index;
                                return lastEvent;
                            }
                            throw new ParserException("Function Parser invalid param separator format at line " + line.ToString() + " and col " + col.ToString());
                        // Other characters, including spaces and any text after the closing ')',
                        // are skipped and only advance col.
                        default:
                            col++;
                            break;
                    }
                }
                // Reaching the end of the text reports END and clears nextEvent, so HasNext ends
                // the loop; any further GetNextEvent call throws.
                if (index >= functionString.Length)
                {
                    lastEvent = FunctionCallParserEvent.END_EVENT;
                    nextEvent = false;
                }
                else
                {
                    nextEvent = false;
                    lastEvent = FunctionCallParserEvent.EXCEPTION_EVENT;
                    throw new ParserException("Function Call Parser invalid end reached, line " + line.ToString() + " and col " + col.ToString());
                }
                return lastEvent;
            }
        }

        /// <summary>
        /// Events are consumed until HasNext is false, and any ParserException from the scanner
        /// propagates to the caller.
        /// </summary>
        public void Parse(TextReader reader)
        {
            FunctionCallEventParser functionCallEventParser = new FunctionCallEventParser(reader);
            while (functionCallEventParser.HasNext())
            {
                FunctionCallParserEvent functionCallEvent = functionCallEventParser.GetNextEvent();
                switch (functionCallEvent)
                {
                    case FunctionCallParserEvent.START_EVENT:
                        functionName = "";
                        parameterList = new List<string>();
                        break;
                    case FunctionCallParserEvent.NAME_EVENT:
                        functionName = functionCallEventParser.GetLastFunctionString();
                        break;
                    case FunctionCallParserEvent.PARAM_EVENT:
                        String param = functionCallEventParser.GetLastFunctionString();
                        parameterList.Add(param);
                        break;
                    case FunctionCallParserEvent.PARAM_END_EVENT:
                        break;
                }
            }
        }

        public static FennedorMap ParseFennedorMap(String functionCall)
        {
            FennedorMap fennedorMap = new FennedorMap();
            // A null functionCall makes this StringReader constructor throw before the try block,
            // so that case reaches the caller instead of returning null.
            TextReader textReader = new StringReader(functionCall);
            try
            {
                FunctionCallParser functionCallParser = new FunctionCallParser();
                functionCallParser.Parse(textReader);
                fennedorMap.SetValue("FunctionName", functionCallParser.GetFunctionName());
                fennedorMap.SetValue("FunctionParameterList", functionCallParser.GetParameterList());
                return fennedorMap;
            }
            catch (Exception e)
            {
                // Any exception from parsing is logged and turned into a null result; the finally
                // block closes the reader in either case.
                FennedorLogger.LogException(e);
                return null;
            }
            finally
            {
                textReader.Close();
            }
        }

    }
}
