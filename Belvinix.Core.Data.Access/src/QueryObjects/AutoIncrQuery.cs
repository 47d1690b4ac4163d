/*
 * Inserts an entity whose Id can be set, returns the identity the database generated for it, and
 * builds the INSERT statement itself. Insert goes through InsertAndGetIdentity, which asks for
 * query info under the action name "InsertAndGetIdentity". CreateSqlText catches that name and
 * builds the text with CreateInsertAndGetIdentitySqlText. The generated SQL lists the insertable
 * columns, binds one parameter for each, and then selects the new key in a way that depends on the
 * provider: SCOPE_IDENTITY for SQL Server providers, or currval of a table_key_seq sequence for
 * PostgreSQL. Any other provider throws.
 */
using BLToolkit.Aspects;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.Base;

namespace Belvinix.Core.Data.Access.QueryObjects
{
	[Log]
	[Counter]
	public class AutoIncrQuery<T> : SqlQuery<T> where T : ISetId
	{
		public AutoIncrQuery()
		{
		}

		public AutoIncrQuery(DbManager db)
			: base(db)
		{
		}

		/// <summary>
		/// Uses the caller's DbManager and leaves it open. The result is the scalar from the SELECT
		/// appended after the INSERT, read as an int.
		/// </summary>
		public virtual int InsertAndGetIdentity(DbManager db, T obj)
		{
			SqlQueryInfo info= GetSqlQueryInfo(db, typeof(T), "InsertAndGetIdentity");

			return db.SetCommand(info.QueryText, info.GetParameters(db, obj)).ExecuteScalar<int>();
		}

		public virtual int InsertAndGetIdentity(T obj)
		{
			if (obj == null)
				throw new System.ArgumentNullException("obj");

			// The manager comes from GetDbManager. It is disposed only when DisposeDbManager is
			// set, and then even if the insert throws.
			var db = GetDbManager();

			try
			{
				return InsertAndGetIdentity(db, obj);
			}
			finally
			{
				if (DisposeDbManager)
					db.Dispose();
			}
		}

		/// <summary>
		/// Writes the generated key back to obj.Id. For editable objects it then accepts the change
		/// to Id, so Id is no longer marked as modified. The return value is 1, the affected row
		/// count, not the identity.
		/// </summary>
		public override int Insert(DbManager db, T obj)
		{
			var id = InsertAndGetIdentity(db, obj);

			obj.Id = id;

			if (obj is BLToolkit.EditableObjects.EditableObject)
				(obj as BLToolkit.EditableObjects.EditableObject).AcceptMemberChanges("Id");

			return 1;
		}

		[NoInterception]
		protected override SqlQueryInfo CreateSqlText(DbManager db, System.Type type, string actionName)
		{
			// Only this custom action name is built here; an nParameter of -1 selects named
			// parameters. Every other action goes to the base class.
			if (actionName == "InsertAndGetIdentity")
				return CreateInsertAndGetIdentitySqlText(db, type, -1);

			return base.CreateSqlText(db, type, actionName);
		}

		protected SqlQueryInfo CreateInsertAndGetIdentitySqlText(DbManager db, System.Type type, int nParameter)
		{
			var typeExt      = BLToolkit.Reflection.Extension.TypeExtension.GetTypeExtension(type, Extensions);
			var objMapper    = db.MappingSchema.GetObjectMapper    (type);
			var fields       = new System.Collections.Generic.List<BLToolkit.Mapping.MemberMapper>();
			var sb           = new System.Text.StringBuilder();
			var info         = new SqlQueryInfo(objMapper);
			var metadataProv = MappingSchema.MetadataProvider;

			sb.Append("INSERT INTO ");
			AppendTableName(sb, db, type);
			sb.Append(" (\n");

			// Walk through columns.
			//
			foreach (BLToolkit.Mapping.MemberMapper m in GetFieldList(objMapper))
			{
				bool isNoUpdate;

				// Leaves out columns marked non-updatable, and key columns whose primary key
				// metadata sets the out flag, so those columns are not written by the INSERT.
				if (metadataProv.GetNonUpdatableAttribute(type, typeExt, m.MemberAccessor, out isNoUpdate) != null && isNoUpdate)
					continue;

				if (metadataProv.GetPrimaryKeyOrder(type, typeExt, m.MemberAccessor, out isNoUpdate) != 0 && isNoUpdate)
					continue;

				sb.AppendFormat("\t{0},\n", db.DataProvider.Convert(m.Name, BLToolkit.Data.DataProvider.ConvertType.NameToQueryField));

				fields.Add(m);
			}

			// Removes the comma after the last column but keeps its newline, so "\tName,\n"
			// becomes "\tName\n".
			sb.Remove(sb.Length - 2, 1);
			sb.Append(") VALUES (\n");

			foreach (var m in fields)
			{
				var p = info.AddParameter(db.DataProvider.Convert(m.Name + "_P", BLToolkit.Data.DataProvider.ConvertType.NameToQueryParameter).ToString(), m.Name);

				// With a non-negative nParameter, positional placeholders are written instead of
				// parameter names. Starting at 0 with two fields gives {0} and {1}; the doubled
				// braces in the format string produce literal braces.
				if (nParameter < 0)
				{
					sb.AppendFormat("\t{0},\n", p.ParameterName);
				}
				else
				{
					sb.AppendFormat("\t{{{0}}},\n", nParameter);

					nParameter += 1;
				}
			}

			sb.Remove(sb.Length - 2, 1);
			sb.Append(")");

			// The key column is the first entry of the key field list. For PostgreSQL the sequence
			// name is table, key and "seq" joined by underscores: table Orders with key Id gives
			// Orders_Id_seq.
			if (db.DataProvider.Name == "Sql" || db.DataProvider.Name.StartsWith("MsSql"))
			{
				sb.AppendFormat("\nSELECT Cast(SCOPE_IDENTITY() as INT) AS {0}", db.DataProvider.Convert(GetKeyFieldList(db, type)[0].Name, BLToolkit.Data.DataProvider.ConvertType.NameToQueryField));
			}
			else if(db.DataProvider.Name == "PostgreSQL")
			{
				var seq = string.Format("{0}_{1}_seq", GetTableName(type), GetKeyFieldList(db, type)[0].Name);
				sb.AppendFormat("\n; SELECT currval('{0}') AS {1}", seq, db.DataProvider.Convert(GetKeyFieldList(db, type)[0].Name, BLToolkit.Data.DataProvider.ConvertType.NameToQueryField));
			}
			else
			{
				throw new System.InvalidOperationException("Unsupported provider: " + db.DataProvider.Name);
			}
			info.QueryText = sb.ToString();

			return info;
		}
	}
}
