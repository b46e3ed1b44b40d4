using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Fennedor.Common.Util
{
	/// <summary>
	/// Finds and creates classes by type or name.
	/// </summary>
	public static class ReflectionUtil
	{
		public static List<Assembly> GetExecutingAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies().ToList();
		}

		/// <summary>
		/// The concrete classes of the assembly that derive from or implement the type.
		/// </summary>
		public static List<Type> GetAllDerivedTypes(Assembly asm, Type type)
		{
			return asm.GetTypes().Where(t => t != type && t.IsClass && !t.IsAbstract && type.IsAssignableFrom(t)).ToList();
		}

		/// <summary>
		/// One instance of each such class that has a public parameterless constructor.
		/// </summary>
		public static List<T> CreateDerivedInstances<T>(Assembly asm)
		{
			return GetAllDerivedTypes(asm, typeof(T))
				.Where(t => t.GetConstructor(Type.EmptyTypes) != null)
				.Select(t => (T)Activator.CreateInstance(t))
				.ToList();
		}

		/// <summary>
		/// The class of the assembly with that full or simple name, or null.
		/// </summary>
		public static Type GetClassType(Assembly asm, string className)
		{
			if (asm == null || className == null)
			{
				return null;
			}
			return asm.GetType(className) ?? asm.GetTypes().FirstOrDefault(t => t.Name == className);
		}

		public static T CreateInstance<T>(Assembly asm, string className)
		{
			Type type = GetClassType(asm, className);
			if (type == null)
			{
				throw new TypeLoadException("class " + className + " not found");
			}
			return (T)Activator.CreateInstance(type);
		}
	}
}
