namespace Fennedor.Common.Parser
{
	/// <summary>
	/// Events raised while parsing FennedorMap paths.
	/// </summary>
	public enum FennedorMapPathParserEvent
	{
		UNDEFINED_EVENT,
		EXCEPTION_EVENT,
		START_EVENT,
		END_EVENT,
		START_INDEX_EVENT,
		END_INDEX_EVENT,
		KEY_EVENT,
		VALUE_EVENT,
		KEY_VALUE_EVENT
	}
}
