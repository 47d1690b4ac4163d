// Stand-in for BLToolkit (not served by any registry): the data layer's exception, written from its callers.
using System;

namespace BLToolkit.Data
{
	[Serializable]
	public class DataException : Exception
	{
		public DataException(string message) : base(message) { }
		public DataException(string message, Exception innerException) : base(message, innerException) { }
	}
}
