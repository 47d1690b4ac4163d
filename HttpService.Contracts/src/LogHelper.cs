/*
 * Builds and compiles a delegate at runtime that formats a T as its type name, then each public
 * instance field and then each public property as name=value. The expression tree creates a
 * StringBuilder, appends every piece and returns its text. WithToString calls this once per type
 * and keeps the delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace HttpService.Contracts
{
    public static class LogHelper
    {
        public static Func<T, string> GetToString<T>()
        {
            var sb1Type = typeof (StringBuilder);
            var appendFormatMethod = sb1Type.GetMethod("AppendFormat", new[] {typeof (string), typeof (object)});
            var appendMethod = sb1Type.GetMethod("Append", new[] {typeof (string)});
            var t = typeof (T);
            var oPrm = Expression.Parameter(t, "o");
            var sb1 = Expression.Variable(sb1Type, "sb1");
            var cFormat3 = Expression.Constant("{0}");
            var body = new List<Expression>();
            body.Add(Expression.Assign(sb1, Expression.New(sb1Type.GetConstructor(new Type[0]))));
            // Starts the text with the type name, so a CardInfo begins "CardInfo:" and continues "
            // Account=5 Bonus=0 ...".
            var call = Expression.Call(sb1, appendFormatMethod, Expression.Constant("{0}:"), Expression.Constant(t.Name));
            body.Add(call);
            var members = t.GetFields(BindingFlags.Instance | BindingFlags.Public)
                .Cast<MemberInfo>().Concat(t.GetProperties(BindingFlags.Instance | BindingFlags.Public));
            foreach (var member in members)
            {
                body.Add(Expression.Call(sb1, appendMethod, Expression.Constant(" " + member.Name + "=")));
                // Boxing to object lets AppendFormat("{0}") accept any member type. A null member
                // prints as empty text, so a null Email gives " Email=".
                var convert = Expression.Convert(Expression.PropertyOrField(oPrm, member.Name), typeof (object));
                var expr = Expression.Call(sb1, appendFormatMethod, cFormat3, convert);
                body.Add(expr);
            }
            // The last expression of a block is its value, so the lambda returns this string.
            var toString = Expression.Call(sb1, sb1Type.GetMethod("ToString", new Type[0]));
            body.Add(toString);
            var block = Expression.Block(new[] { sb1 }, body);
            var exprFunc = Expression.Lambda(block, new[] { oPrm });
            return (Func<T, string>)exprFunc.Compile();
        }
    }
}
