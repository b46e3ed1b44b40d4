/*
 * Walks a path string such as a.b[2].c one call at a time and reports what it finds as events. It
 * keeps the text of the latest key or index value in lastContent. A caller loops while HasNext is
 * true, calls GetNextEvent, and reads GetLastContent right after a KEY, KEY_VALUE or VALUE event.
 * All progress lives in index (the next character to read) and lastIndex (the start of the current
 * token). Each call also depends on lastEvent from the call before, so calls must run strictly in
 * sequence.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.IO;

namespace Fennedor.Common.Parser
{
  /**
   * This Class Handles the Events from a FennedorMatchPath Parser
   */  
  public class FennedorMapPathEventParser
  {
      private string pathString;

      private FennedorMapPathParserEvent lastEvent;

      /// <summary>
      /// index is -1 until the first call and then points at the next character to read; lastIndex
      /// marks where the text of the current token starts.
      /// </summary>
      private int index;
      private int lastIndex;
      private string lastContent;
      private bool nextEvent;

      /// <summary>
      /// START and each START_INDEX push onto this stack, and each END_INDEX pops from it.
      /// </summary>
      private Stack<FennedorMapPathParserEvent> eventStack;

          /// <summary>
          /// Reads the whole reader up front, so parsing then works only on the string.
          /// </summary>
          public FennedorMapPathEventParser(TextReader reader) : this (reader.ReadToEnd()) {

          }
          /// <summary>
          /// Counts characters other than '.', '[' and ']' read since the START event, and appears
          /// in the error message below.
          /// </summary>
          private int col = -1;
          public FennedorMapPathEventParser(string pathString)
          {
              this.pathString = pathString;
              this.lastEvent = FennedorMapPathParserEvent.UNDEFINED_EVENT;
              this.index = -1;
              this.lastIndex = -1;
              this.col = -1;
              this.lastContent = null;
              this.nextEvent = true;
              eventStack = new Stack<FennedorMapPathParserEvent>();
          }

      /**
       * Doe we have a next event
       */
      public bool HasNext()
      {
          return nextEvent;
      }

      /***
       * Get The LastContent
       *  last EVENT
       *   KEY        ==> last KEY
       *   KEY_VALUE  ==> last KEY
       *   VALUE      ==> last KEY_VALUE
       *   
       */
      public string GetLastContent()
      {
          return lastContent;
      }

        /**
         * Gets the next event form the regarding path string
         */
      public FennedorMapPathParserEvent GetNextEvent()
      {
          // Once END has been returned nextEvent is false, so one call too many throws instead of
          // reading the string again.
          if (!nextEvent)
          {
              throw new ParserException("FennedorMatpPath invalid : no next event");
          }

          // The first call reads nothing and only reports START, so an empty path gives START and
          // then END.
          if  (index<0) {
              index = 0;
              lastIndex = 0;
              col = 0;
              lastEvent =  FennedorMapPathParserEvent.START_EVENT;
              eventStack.Push(lastEvent);
              return lastEvent;
       
          }
          // A key or index value has just been reported, so the next token starts at the current
          // position and the old text is dropped.
          if ((lastEvent == FennedorMapPathParserEvent.KEY_EVENT) || 
              (lastEvent == FennedorMapPathParserEvent.VALUE_EVENT))
              {
                  lastIndex = index;
                  this.lastContent = null;
              }


          while (index<pathString.Length)
          {
            
            char c = pathString[index++];
            switch (c)
            {
                case '.' : 
                    // A dot right after ']' only moves the token start past itself and produces no
                    // event; later dots end keys again.
                    if (lastEvent == FennedorMapPathParserEvent.END_INDEX_EVENT)
                    {
                        lastIndex = index;
                        lastEvent = FennedorMapPathParserEvent.UNDEFINED_EVENT;
                    }
                    else
                    {
                        // The text from the token start up to the dot is the key; for a.b the dot
                        // is read with index 2, so Substring(0, 1) gives a.
                        lastContent = pathString.Substring(lastIndex, index-lastIndex - 1);
                        lastEvent = FennedorMapPathParserEvent.KEY_EVENT;
                        return lastEvent;
                    }
                    break;
                // A '[' is read twice. The first time it reports the key before it as KEY_VALUE
                // and steps index back. The second time, with lastEvent now KEY_VALUE, it reports
                // START_INDEX. Right after ']' the key text is empty, so in a[1][2] the second
                // bracket gives a KEY_VALUE with an empty key.
                case '[' :
                    if (this.lastEvent != FennedorMapPathParserEvent.KEY_VALUE_EVENT)
                    {
                        lastContent = pathString.Substring(lastIndex, index - lastIndex - 1);
                        lastEvent = FennedorMapPathParserEvent.KEY_VALUE_EVENT;
                        index--;
                        return lastEvent;
                    }
                    else
                    {
                        // Start index
                        lastEvent = FennedorMapPathParserEvent.START_INDEX_EVENT;
                        eventStack.Push(lastEvent);
                        nextEvent = true;
                        lastIndex = index - 1;
                        return lastEvent;
                    }
                // Like '[', a ']' is read twice. First, with START_INDEX last, the text between
                // the brackets becomes VALUE and index steps back. Then it closes the index as
                // END_INDEX, and the next token starts after it.
                case ']' :
                    if (lastEvent == FennedorMapPathParserEvent.START_INDEX_EVENT)
                    {
                        // For a.b[2].c the '[' sits at 3 and ']' is read with index 6, so
                        // Substring(4, 6 - 3 - 2) gives 2.
                        lastContent = pathString.Substring(lastIndex + 1, index - lastIndex - 1 - 1);
                        lastEvent = FennedorMapPathParserEvent.VALUE_EVENT;
                        index--;
                        return lastEvent;
                    }
                    else
                    {
                        eventStack.Pop();
                        lastEvent = FennedorMapPathParserEvent.END_INDEX_EVENT;
                        nextEvent = true;
                        lastIndex = index;
                        return lastEvent;
                    }
                default :
                    col++;
                    break;
            }
          }
          // Text left after the last separator becomes a final KEY; the call after that finds
          // nothing left and returns END with nextEvent false. For a.b[2].c the events are START,
          // KEY a, KEY_VALUE b, START_INDEX, VALUE 2, END_INDEX, KEY c, END. A trailing dot, as in
          // a., leaves nothing and goes straight to END.
          if (index>=pathString.Length) {
              lastContent = pathString.Substring(lastIndex,index - lastIndex);
              if (!Fennedor.Common.Util.StringUtil.IsEmptyOrNull(lastContent)) {
                  nextEvent = true;
                  lastIndex = index - 1;
                  lastEvent = FennedorMapPathParserEvent.KEY_EVENT;
                  return lastEvent;
              }
              else
              {
                  lastEvent = FennedorMapPathParserEvent.END_EVENT;
                  nextEvent = false;
              }
          }
          else
          {
              nextEvent = false;
              lastEvent = FennedorMapPathParserEvent.EXCEPTION_EVENT;
              throw new ParserException("FennedorMapPath invalid end reached, col = " + col);
          }
          return lastEvent;
      }
      
      public override string ToString()
      {
          return null;
      }
  }
}
