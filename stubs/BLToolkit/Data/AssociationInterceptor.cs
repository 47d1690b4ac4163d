// Stand-in for BLToolkit (not served by any registry): [Association] members navigated in LINQ queries, of the classes
// that TypeFactory does not build and, by a key column of their own, of those it builds.
using System.Linq;
using System.Linq.Expressions;

using BLToolkit.Mapping;

using LinqToDB.Internal.Expressions;
using LinqToDB.Interceptors;

namespace BLToolkit.Data
{
	/// <summary>A query reads a member of an associated object (pay.StockInfoFrom.StockType, td.MasterTransaction.TransTime
	/// of a TransactionDetail, which maps the key of the object as its own column) from the associated row:
	/// x.A.M is db.GetTable&lt;A&gt;().Where(o => o.OtherKey == x.ThisKey).FirstOrDefault().M, which linq2db joins.
	/// The key itself (x.A.Id, OtherKey "Id") is read from this side's column as before. (An association of an abstract
	/// class by a path key, "Owner.Id", is a linq2db association of its generated class, see MetadataReader.PathAssociation;
	/// one by a key column of its own, SuperAccount.PersonalInfo by PersonalInfoId, is read here.)</summary>
	sealed class AssociationInterceptor : ExpressionVisitor, IQueryExpressionInterceptor
	{
		public Expression ProcessExpression(Expression expression, QueryExpressionArgs args)
		{
			return Visit(expression);
		}

		protected override Expression VisitMember(MemberExpression node)
		{
			// (through a second association the key of the object is a path property of its generated class, written by
			// PathKeyInterceptor: ((BookingSpan)_.BookingSpan).$BookingId of _.BookingSpan.Booking.Id)
			var nested = (node.Expression != null && node.Expression.NodeType == ExpressionType.Convert ? ((UnaryExpression)node.Expression).Operand : node.Expression) as MemberExpression;
			var keys   = nested == null || nested.Expression == null ? null
				: (AssociationAttribute)System.Attribute.GetCustomAttribute(nested.Member, typeof(AssociationAttribute), true);
			if (keys == null || keys.ThisKey == null || keys.OtherKey == null || node.Member.Name == keys.OtherKey
				|| nested.Expression.Type.IsAbstract && keys.ThisKey.Contains(".")
				|| !nested.Type.IsClass || typeof(System.Collections.IEnumerable).IsAssignableFrom(nested.Type) || PathKeyInterceptor.IsValue(nested))
				return base.VisitMember(node);

			var type     = TypeBuilder.TypeFactory.GetType(nested.Type);
			var o        = Expression.Parameter(type, "o");
			var thisKey  = keys.ThisKey.Split('.').Aggregate(Visit(nested.Expression), Expression.PropertyOrField);
			var otherKey = keys.OtherKey.Split('.').Aggregate((Expression)o, Expression.PropertyOrField);
			var table    = Expression.Call(typeof(LinqToDB.DataExtensions), "GetTable", new[] { type }, ExpressionConstants.DataContextParam);
			var where    = Expression.Call(typeof(Queryable), "Where", new[] { type }, table,
				Expression.Quote(Expression.Lambda(Expression.Equal(otherKey, Expression.Convert(thisKey, otherKey.Type)), o)));
			return Expression.MakeMemberAccess(Expression.Call(typeof(Queryable), "FirstOrDefault", new[] { type }, where), node.Member);
		}
	}
}
