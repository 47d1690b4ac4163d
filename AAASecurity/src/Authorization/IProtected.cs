/*
 * Declares a contract for protected items, which expose a read-only Name.
 */
using AAASecurity.Exceptions;
using AAASecurity.Audit;
using BLToolkit.Data.Linq;
using BLToolkit.Reflection;
using BLToolkit.Data;
using AAASecurity.Properties;

namespace AAASecurity.Authorization
{
	public interface IProtected
	{
		string Name{ get; }
	}	
}
