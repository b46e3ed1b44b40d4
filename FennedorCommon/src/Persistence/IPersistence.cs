/*
 * String key-value store: set, get, remove and test single keys, or exchange all values as a
 * FennedorMap.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Persistence
{
	public interface IPersistence
	{
		void SetValue(string key, string value);

		void SetValues(FennedorMap fennedorMap);

		string GetValue(string key);

		string GetValueTrimmed(string key);

		FennedorMap GetValues();

		FennedorMap GetValuesTrimmed();

		void Remove(string key);

		bool Exists(string key);

	}
}
