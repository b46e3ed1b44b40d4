/*
 * Events a JSON parser reports: document, set and list boundaries, keys, values and errors.
 */
namespace Fennedor.Common.Parser
{
	public enum JSONParserEvent
	{
		UNDEFINED_EVENT,
		EXCEPTION_EVENT,
		START_DOCUMENT_EVENT,
		END_DOCUMENT_EVENT,
		START_SET_EVENT,
		END_SET_EVENT,
		START_LIST_EVENT,
		END_LIST_EVENT,
		KEY_EVENT,
		VALUE_EVENT
	}
}
