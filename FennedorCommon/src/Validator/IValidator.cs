/*
 * Validates any object and clones to a new IValidator.
 */
using Fennedor.Common.Context;

namespace Fennedor.Common.Validator
{
	public interface IValidator
	{
		void Validate (object obj);

		new IValidator Clone();
	}
}
