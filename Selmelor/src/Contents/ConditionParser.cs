/*
 * Turns a condition string into a pull-style stream of events. Callers check HasNext, call
 * GetNextEvent, and after an OPERATOR_EVENT or EXPRESSION_EVENT read that token's node from
 * CurrentNode. Text from lastIndex up to the read cursor is held until a space, a bracket or the
 * end of the input closes it. GetNode then trims that text and asks NodeFactory for a node,
 * wrapping the text in an ExpressionNode when the factory returns null. Brackets cannot nest, and
 * Line and Col give the position used in error messages.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Fennedor.Common.Parser;
using Fennedor.Common.Util;

namespace Selmelor.Contents
{
   public class ConditionParser
   {
      string conditionString;
      ConditionParserEvent lastEvent;
      Node currentNode;
      /// <summary>
      /// Index just past the open bracket, or -1 when no bracket is open; a second '(' while it is
      /// set throws.
      /// </summary>
      int bracketStartIndex;
      int bracketEndIndex;
      /// <summary>
      /// Read cursor; -1 means GetNextEvent has not been called yet, which is how the first call
      /// knows to emit START_CONDITION_EVENT.
      /// </summary>
      int index;
      /// <summary>
      /// Start of the text not yet turned into a node; GetNode reads from here up to index and
      /// moves it forward only when it produces a token.
      /// </summary>
      int lastIndex;
      /// <summary>
      /// Line and col stay -1 until the first GetNextEvent call sets them to 0; they feed the
      /// exception messages and the Line and Col properties.
      /// </summary>
      int line = -1;
      int col = -1;
      bool nextEvent;
      Stack<ConditionParserEvent> eventStack;

      public ConditionParser(TextReader reader) : this(reader.ReadToEnd())
      {
      }

      public ConditionParser(string conditionString)
      {
         this.conditionString = conditionString;
         this.currentNode = null;
         lastEvent = ConditionParserEvent.UNDEFINED_EVENT;
         index = -1;
         lastIndex = -1;
         bracketStartIndex = -1;
         bracketEndIndex = -1;
         line = -1;
         col = -1;
         nextEvent = true;
         eventStack = new Stack<ConditionParserEvent>();
      }

      public Node CurrentNode
      {
         get
         {
            return currentNode;
         }
      }

      public int Line
      {
         get
         {
            return line;
         }
      }

      public int Col
      {
         get
         {
            return col;
         }
      }

      public bool HasNext()
      {
         return nextEvent;
      }

      /// <summary>
      /// For "eq (a b)" the successive calls return START_CONDITION, OPERATOR (the space closes
      /// "eq"), START_BRACKET, EXPRESSION "a", EXPRESSION "b", END_BRACKET and END_CONDITION. This
      /// assumes the factory maps "eq" to its operator and yields null for "a" and "b". After
      /// END_CONDITION HasNext is false and a further call throws.
      /// </summary>
      public ConditionParserEvent GetNextEvent()
      {
         if (!nextEvent)
         {
            throw new ParserException("Condition Parser invalid : no next event");
         }
         if (index < 0)
         {
            index = 0;
            lastIndex = 0;
            line = 0;
            col = 0;
            bracketStartIndex = -1;
            bracketEndIndex = -1;
            lastEvent = ConditionParserEvent.START_CONDITION_EVENT;
            eventStack.Push(lastEvent);
            return lastEvent;
         }
         // The bracket indices are cleared on the call after END_BRACKET, so a later '(' is
         // accepted again.
         if (lastEvent == ConditionParserEvent.END_BRACKET_EVENT)
         {
            bracketStartIndex = -1;
            bracketEndIndex = -1;
         }
         while (index < conditionString.Length)
         {
            char curChar = conditionString[index++];
            switch (curChar)
            {
               case '\n':
                  line++;
                  col = 0;
                  // The next line starts at column 0, so the count below is skipped.
                  continue;
               case ' ':
                  // A space closes the pending token; if that text is blank and the factory has
                  // nothing for it, GetNode returns null and scanning continues.
                  if (GetNode() != null)
                  {
                     return lastEvent;
                  }
                  break;
               case '(':
                  if (bracketStartIndex < 0)
                  {
                     // The pending text ends before the bracket, which is read again after it.
                     index--;
                     if (GetNode() != null)
                     {
                        return lastEvent;
                     }
                     index++;
                     lastIndex = index;
                     bracketStartIndex = index;
                     lastEvent = ConditionParserEvent.START_BRACKET_EVENT;
                     eventStack.Push(lastEvent);
                     nextEvent = true;
                     return lastEvent;
                  }
                  lastEvent = ConditionParserEvent.EXCEPTION_EVENT;
                  throw new ParserException("Condition Parser invalid format at line " + line + " and col " + col);
               case ')':
                  if (bracketStartIndex < 0)
                  {
                     lastEvent = ConditionParserEvent.EXCEPTION_EVENT;
                     throw new ParserException("Condition Parser invalid format at line " + line + " and col " + col);
                  }
                  // Pending text before ')' is emitted first with index left on ')', so the next
                  // call reads ')' again and only then returns END_BRACKET.
                  index--;
                  if (GetNode() != null)
                  {
                     return lastEvent;
                  }
                  index++;
                  bracketEndIndex = index;
                  lastEvent = ConditionParserEvent.END_BRACKET_EVENT;
                  nextEvent = true;
                  lastIndex = index;
                  return lastEvent;
            }
            col++;
         }
         // Emits a final token that runs up to the end of the string.
         if (lastIndex < index && GetNode() != null)
         {
            return lastEvent;
         }
         if (index >= conditionString.Length)
         {
            lastEvent = ConditionParserEvent.END_CONDITION_EVENT;
            nextEvent = false;
         }
         else
         {
            nextEvent = false;
            lastEvent = ConditionParserEvent.EXCEPTION_EVENT;
            throw new ParserException("Condition Parser invalid end reached, line " + line + " and col " + col);
         }
         return lastEvent;
      }

      private Node GetNode()
      {
         // The pending text can include the space that closed it, so it is trimmed first. When a
         // node results, lastIndex moves to index so the text is consumed. When the factory
         // returns null and the text is blank, the result is null and CurrentNode is cleared.
         string str = conditionString.Substring(lastIndex, index - lastIndex);
         str = StringUtil.Trim(str);
         Node node = (Node)NodeFactory.nodeFactory.Create(str);
         if (node != null)
         {
            if (node.IsOperator)
            {
               lastEvent = ConditionParserEvent.OPERATOR_EVENT;
               lastIndex = index;
               nextEvent = true;
            }
         }
         else if (!StringUtil.IsEmptyOrNull(str))
         {
            lastEvent = ConditionParserEvent.EXPRESSION_EVENT;
            lastIndex = index;
            nextEvent = true;
            node = new ExpressionNode(str);
         }
         currentNode = node;
         return node;
      }

      public override string ToString()
      {
         return null;
      }

   }
}
