namespace Selmelor.Contents
{
  /// <summary>
  /// The events of ConditionParser. Values are explicit, so reordering members keeps each event
  /// kind's number.
  /// </summary>
  public enum ConditionParserEvent : int
  {
    UNDEFINED_EVENT = 0,
    EXCEPTION_EVENT = 1,
    START_CONDITION_EVENT = 2,
    END_CONDITION_EVENT = 3,
    START_BRACKET_EVENT = 4,
    END_BRACKET_EVENT = 5,
    OPERATOR_EVENT = 6,
    EXPRESSION_EVENT = 7
  }
}
