/*
 * One permission-table row, where AccessCode true grants the object and false denies it.
 */
using System.Linq.Expressions;

namespace AAASecurity.Authorization
{
	public class Permission
	{
		public int SubjectID { get; set; }
		public int ObjectID { get; set; }
		public bool AccessCode { get; set; }
	}
}
