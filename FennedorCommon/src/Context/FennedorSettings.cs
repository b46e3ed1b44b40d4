using Fennedor.Common.Persistence;

namespace Fennedor.Common.Context
{
	/// <summary>
	/// Settings go through a replaceable persistence, which defaults to FennedorMapPersistence.
	/// </summary>
	public class FennedorSettings
	{
		protected IPersistence persistence;

		public FennedorSettings()
		{
			persistence = new FennedorMapPersistence();
		}
		public IPersistence Persistence
		{
			get { return persistence; }
			set { persistence = value; }
		}
		public FennedorMap GetSettingsValues()
		{
			return persistence.GetValues();
		}
		public virtual void SetSettingsValues(FennedorMap fennedorMap)
		{
			persistence.SetValues(fennedorMap);
		}
	}
}
