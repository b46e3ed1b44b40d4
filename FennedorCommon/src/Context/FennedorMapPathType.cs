namespace Fennedor.Common.Context
{
	/// <summary>
	/// Kind of path an FennedorMap path addresses: key alone or key with value.
	/// </summary>
	public enum FennedorMapPathType
	{
		KEY,
		KEY_VALUE,
	}
}
