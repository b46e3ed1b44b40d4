/*
 * Names the event kinds a contents parser reports, each fixed to an explicit integer.
 */
using System.Xml.Serialization;

namespace Selmelor.Contents
{
  public enum ContentsParserEvent : int
  {
    /// <summary>
    /// Zero, so a default-initialized event reads as undefined.
    /// </summary>
    UNDEFINED_EVENT = 0,
    EXCEPTION_EVENT = 1,
    START_DOCUMENT_EVENT = 2,
    END_DOCUMENT_EVENT = 3,
    START_CONTENTS_EVENT = 4,
    REFERENCE_EVENT = 5,
    CONTENTS_EVENT = 6,
    END_CONTENTS_EVENT = 7,
    START_EXPRESSION_EVENT = 8,
    END_EXPRESSION_EVENT = 9,
    EXPRESSION_EVENT = 10
  }
}
