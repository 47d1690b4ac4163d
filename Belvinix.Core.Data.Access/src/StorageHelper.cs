using Belvinix.Core.Data.Model.Misc;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Менеджер хранилища данных
	/// </summary>
	public class StorageHelper : StorageAccessor<StorageBase<object>, object>
	{
	}
}
