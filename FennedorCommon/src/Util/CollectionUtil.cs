using System;
using System.Collections;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Empty copies of lists that keep the list's own type.
	/// </summary>
	public static class CollectionUtil
	{
		public static IList CloneEmpty(IList list)
		{
			return (IList)Activator.CreateInstance(list.GetType());
		}
	}
}
