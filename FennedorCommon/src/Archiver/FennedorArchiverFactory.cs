/*
 * Hands out archivers by cloning prototypes stored in the inherited factoryMap. The single
 * instance is created lazily on first ArchiverFactory access, and its constructor registers one
 * FennedorDailyArchiver under both "DailyArchiver" and "DAILY". Callers get a fresh clone each
 * time, so configuring one never touches the stored prototype.
 */
using System;

using Fennedor.Common.Context;
using Fennedor.Common.Logger;
using Fennedor.Common.Util;

namespace Fennedor.Common.Archiver
{
	public class FennedorArchiverFactory : FennedorFactory
	{
		protected static FennedorArchiverFactory archiverFactory = null;

		public static FennedorArchiverFactory ArchiverFactory
		{
			get
			{
				if (archiverFactory == null)
				{
					archiverFactory = new FennedorArchiverFactory();
				}
				return archiverFactory;
			}
		}

		public IFennedorArchiver GetArchiver()
		{
			IFennedorArchiver archiver = (IFennedorArchiver) factoryMap.GetValue("DailyArchiver");
			if (archiver == null)
				return null;
			return (IFennedorArchiver)archiver.Clone();
		}

		public IFennedorArchiver GetArchiver(FennedorArchiverEnum ae)
		{
			// The key is the enum member name, so DAILY looks up "DAILY"; null comes back when no
			// prototype is stored.
			IFennedorArchiver archiver = (IFennedorArchiver)factoryMap.GetValue(ae.ToString());
			if (archiver == null)
				return null;
			return (IFennedorArchiver)archiver.Clone();
		}

		private FennedorArchiverFactory()
		{
			try
			{
				// DAILY
				IFennedorArchiver archiver = new FennedorDailyArchiver();
				factoryMap.SetValue("DailyArchiver", archiver);
				factoryMap.SetValue(FennedorArchiverEnum.DAILY.ToString(), archiver);
			}
			catch (Exception)
			{

			}
		}
	}
}
