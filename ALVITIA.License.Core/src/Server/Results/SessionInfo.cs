/*
 * Serializable record of a client session's host, product, module and last query time.
 */
using System;
using System.Runtime.Serialization;

namespace ALVITIA.License.Core.Server.Results
{
	/// <summary>
	/// Описывает клиентскую сессию
	/// </summary>
    [DataContract]
	[Serializable]
	public class SessionInfo
	{
		[DataMember]
		public string SessionId { get; set; }
		[DataMember]
		public string Host { get; set; }
        [DataMember]
        public string ProductName { get; set; }
        [DataMember]
        public string ModuleName { get; set; }
		[DataMember]
		public DateTime LastQueryTime { get; set; }

		/// <summary>
		/// Formats as 'host: product, module time', with the time in the current culture's long
		/// time pattern ('T').
		/// </summary>
		public override string ToString()
		{
			return string.Format("{0}: {1}, {2} {3:T}", Host, ProductName, ModuleName, LastQueryTime);
		}
	}
}
