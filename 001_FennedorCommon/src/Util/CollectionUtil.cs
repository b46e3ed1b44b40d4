using System;
using System.Collections;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Copies of lists that keep the list's own type.
	/// </summary>
	public static class CollectionUtil
	{
		public static IList CloneEmpty(IList list)
		{
			return (IList)Activator.CreateInstance(list.GetType());
		}

		public static IList Clone(IList list)
		{
			IList copy = CloneEmpty(list);
			foreach (object item in list)
			{
				copy.Add(item);
			}
			return copy;
		}
	}
}
