using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Belvinix.Common;
using Belvinix.Common.Misc.DataAccess.Base;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Agreements;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using System.Linq.Expressions;
using BLToolkit.Data;
using BLToolkit.Mapping;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Reflection;
using Belvinix.Common.Misc.JetBrains.Annotations;

namespace Belvinix.Core.Data.Access
{
	/// <summary>
	/// Компонент SuperAccountAccessor.
	/// </summary>
	public abstract partial class SuperAccountAccessor : StockDataAccess<SuperAccount, SuperAccountAccessor>
	{
		/// <summary>
		/// A single instance is shared by all accessor instances and all threads.
		/// </summary>
		private static readonly AccountStockAccessor _accountStockAccessor =
			AccountStockAccessor.CreateInstance();

		[SprocName("sp_DeactivateRights")]
		public abstract void DeactivateRights();

		[SprocName("sp_DeactivateRights")]
		public abstract void DeactivateRights(DbManager db);

		private static AccountStockAccessor AccountStockAccessor
		{
			get { return _accountStockAccessor; }
		}

		public SuperAccount SelectNullSa(DbManager db)
		{
			SuperAccount account = db.GetTable<SuperAccount>()
				.FirstOrDefault(_ => _.Type == SuperAccountType.Null);
			if (account != null)
			{
				// Marks the account as loaded without stocks, then clears change tracking so the
				// state change is not seen as an edit.
				account.LoadState = StockLoadState.Plain;
				account.AcceptChanges();
			}

			return account;
		}

		public SuperAccount SelectNullSa()
		{
			return Exec(SelectNullSa);
		}

		/// <summary>
		/// With no stock names the account is fully loaded.
		/// </summary>
		public override SuperAccount SelectByKey(DbManager db, int id)
		{
			return PartialSelectByKey(db, id);
		}

		public SuperAccount PartialSelectByKey(int id, params StockName[] stocks)
		{
			return Exec(PartialSelectByKey, id, stocks);
		}

		public SuperAccount PartialSelectByKey(DbManager db, int id, params StockName[] stocks)
		{
			SuperAccount account = base.SelectByKey(db, id);
			if (null == account)
				return null;
			SaFullLoad(db, account, stocks);
			return account;
		}

		/// <summary>
		/// Выбор суперсчета по идентификатору
		/// </summary>
		/// <param name="db">Контекст базы данных для работы с ней</param>
		/// <param name="id">идентификатор суперсчета</param>
		/// <param name="type">тип суперсчета</param>
		/// <returns>Суперсчет с заданным идентификатором, или null если такого не найдено</returns>
		public SuperAccount SelectByKey(DbManager db, int id, SuperAccountType type)
		{
			// Returns null if the id exists but belongs to an account of another type.
			var account = SelectByKeyOfType(db, id, type);
			if (account == null)
				return null;

			SaFullLoad(db, account);
			return account;
		}

		public SuperAccount PlainSelectByPersonalInfo(
			DbManager db, int personalInfoId)
		{
			// First throws if no personal info has this id.
			var key = db.GetTable<PersonalInfo>()
				.Where(_ => _.Id == personalInfoId)
				.Select(_ => _.SuperAccountId)
				.First();

			var account = PlainSelectByKey(db, key);
			account.AcceptChanges();

			return account;
		}

		/// <summary>
		/// Выбор клиента по данным его персональной информации 
		/// (идущее контекстом).
		/// </summary>
		public SuperAccount PlainSelectByPersonalInfo(
			DbManager db, [NotNull] PersonalInfo pi)
		{
			// Only the SuperAccountId of pi is used; the personal info is not read again.
			if (null == pi)
				throw new ArgumentNullException("pi");
			var account = PlainSelectByKey(db, pi.SuperAccountId);
			account.AcceptChanges();

			return account;
		}

		public SuperAccount PlainSelectByPersonalInfo(int personalInfoId)
		{
			return Exec(PlainSelectByPersonalInfo, personalInfoId);
		}

		/// <summary>
		/// Выбор клиента по данным его персональной информации 
		/// (идущее контекстом).
		/// </summary>
		public SuperAccount PlainSelectByPersonalInfo(
			[NotNull] PersonalInfo personalInfo)
		{
			return Exec(PlainSelectByPersonalInfo, personalInfo);
		}

		/// <summary>
		/// Выбор суперсчета по идентификатору
		/// </summary>
		/// <param name="id">идентификатор суперсчета</param>
		/// <param name="type">тип суперсчета</param>
		public SuperAccount SelectByKey(int id, SuperAccountType type)
		{
			return Exec(SelectByKey, id, type);
		}

		/// <summary>
		/// Полный выбор со всеми привязанными к нему
		/// банковскими счетами, адресом и регионом
		/// регистрации и документами, удостоверяющими
		/// его личность.
		/// </summary>
		/// <param name="db">контекст базы данных</param>
		/// <param name="destination">суперсчет, в который
		/// загружаются данные</param>
		/// <param name="stocks">stocks</param>
		/// <returns>полностью загруженный суперсчет</returns>
		public SuperAccount Select(DbManager db,
			SuperAccount destination, params StockName[] stocks)
		{
			SuperAccount source = PartialSelectByKey(db, destination.Id,
				stocks);
			if (null != source)
			{
				// Copies the mapped fields only. Stocks and agreements are cleared and refilled,
				// so destination keeps its own collection instances.
				db.MappingSchema.MapObjectToObject(source, destination);
				destination.AccountStocks.Clear();
				// The stocks are copied to a list first, before being added to destination.
				source.AccountStocks
					.Select(a => a)
					.ToList()
					.ForEach(a => destination.AccountStocks.Add(a));
				destination.PersonalInfo = source.PersonalInfo;
				destination.Agreements.Clear();
				destination.Agreements.AddRange(source.Agreements);
			}
			// Set even when no row with destination.Id exists; destination's fields then stay as
			// they were.
			destination.LoadState = stocks.Length == 0
				? StockLoadState.FullyLoaded
				: StockLoadState.Partial;
			// Copying must not leave destination marked as changed.
			destination.AcceptChanges();

			return destination;
		}

		private static void GetAgreements(DbManager db, SuperAccount destination)
		{
			List<Agreement> agreements = db.GetTable<Agreement>()
				.Where(_ => _.SuperAccountId == destination.Id)
				.ToList();
			List<AgreementType> agreementTypes = AgreementTypeAccessor
				.CreateInstance()
				.SelectAll(db);
			// Fills each agreement's type from the full list of agreement types, which is read on
			// every call.
			RelationsHelper.MapResultSets(db.MappingSchema,
				new object[] { typeof(Agreement), agreements, typeof(AgreementType), agreementTypes });
			destination.Agreements.AddRange(agreements);
		}

		/// <summary>
		/// Полный выбор со всеми привязанными к нему
		/// банковскими счетами, адресом и регионом
		/// регистрации и документами, удостоверяющими
		/// его личность.
		/// </summary>
		/// <param name="destination">суперсчет, в который
		/// загружаются данные</param>
		/// <param name="stocks">stocks</param>
		/// <returns>полностью загруженный суперсчет</returns>
		public SuperAccount Select(
			SuperAccount destination, params StockName[] stocks)
		{
			return Exec(Select, destination, stocks);
		}

		/// <summary>
		/// Часть команды SelectStuff без фикса извращений, связанных с подгрузкой ПИ
		/// </summary>
		/// <param name="db">Контекст</param>
		/// <returns>Суперсчета с инфой о ПИ</returns>
		public IQueryable<SuperAccount> SimpleSelectStuff(DbManager db)
		{
			return db.GetTable<SuperAccount>().Where(sa => sa.IsStuff);
		}

		private static void FillPersonalInfos(IList sa, IList pi)
		{
			MapResultSet saMap = new MapResultSet(typeof(SuperAccount), sa);
			MapResultSet piMap = new MapResultSet(typeof(PersonalInfo), pi);
			// Links each SuperAccount.PersonalInfoId to PersonalInfo.AccountStockId and stores the
			// match in SuperAccount.PersonalInfo.
			saMap.AddRelation(piMap, "AccountStockId", "PersonalInfoId", "PersonalInfo");
			Map.ResultSets(saMap, piMap);
		}

		public override IList SelectLookup(DbManager db)
		{
			// Reads every account and every personal info, then links them in memory.
			List<SuperAccount> saWithAmount = SelectAllPlain(db);

			List<PersonalInfo> personalInfos = PersonalInfoAccessor
				.CreateInstance(db).SelectAll();
			FillPersonalInfos(saWithAmount, personalInfos);

			return saWithAmount;
		}

		private static List<SuperAccount> SelectAllOfTypeInternal(
			DbManager db, SuperAccountType type)
		{
			return db.GetTable<SuperAccount>()
				.Where(_ => _.Type == type)
				.ToList();
		}

		private static List<SuperAccount> SelectAllInternal(
			DbManager db)
		{
			return db.GetTable<SuperAccount>()
				.ToList();
		}

		private static SuperAccount SelectByKeyOfType(
			DbManager db, int id, SuperAccountType type)
		{
			return db.GetTable<SuperAccount>()
				.Where(_ => _.Type == type && _.Id == id)
				.FirstOrDefault();
		}

		/// <summary>
		/// Выборка информации о персонале учреждения и учредителях.
		/// </summary>
		public Tuple<SuperAccount, PersonalInfo>[] SelectStuff()
		{
			return Exec(SelectStuff);
		}

		/// <summary>
		/// Выборка всех суперсчетов выбранного типа
		/// с полной подгрузкой подстоков
		/// </summary>
		/// <param name="db">контекст</param>
		/// <param name="type">тип суперсчета</param>
		/// <returns>Выбранный список суперсчетов</returns>
		public List<SuperAccount> SelectAll(
			DbManager db, SuperAccountType type)
		{
			List<SuperAccount> accounts = SelectAllOfTypeInternal(db, type);
			// Each account is reloaded by key and fully loaded, one set of queries per account.
			accounts.ForEach(a => Select(db, a));

			return accounts;
		}

		/// <summary>
		/// Выборка всех суперсчетов выбранного типа
		/// с полной подгрузкой подстоков
		/// </summary>
		/// <param name="type">тип суперсчета</param>
		public List<SuperAccount> SelectAll(SuperAccountType type)
		{
			return Exec(SelectAll, type);
		}

		/// <summary>
		/// Выборка всех суперсчетов выбранного типа
		/// без полной подгрузки подстоков
		/// </summary>
		/// <param name="db">контекст</param>
		/// <param name="type">тип суперсчета</param>
		/// <returns>Выбранный список суперсчетов</returns>
		public List<SuperAccount> SelectAllPlain(DbManager db,
			SuperAccountType type)
		{
			List<SuperAccount> accounts = SelectAllOfTypeInternal(db, type);
			foreach (SuperAccount account in accounts)
			{
				// Same plain marking as for a single account.
				account.LoadState = StockLoadState.Plain;
				account.AcceptChanges();
			}

			return accounts;
		}

		protected List<SuperAccount> SelectAllPlain(DbManager db)
		{
			List<SuperAccount> accounts = SelectAllInternal(db);
			foreach (SuperAccount account in accounts)
			{
				account.LoadState = StockLoadState.Plain;
				account.AcceptChanges();
			}

			return accounts;
		}

		public virtual List<SuperAccount> SelectAllPlain(
			SuperAccountType type)
		{
			return Exec(SelectAllPlain, type);
		}

		internal static void SaFullLoad(
			DbManager db, SuperAccount sa, params StockName[] stocks)
		{
			List<AccountStock> list = AccountStockAccessor
				.SelectAll(db, sa, stocks);

			InitContext initContext = new InitContext();
			initContext.MappingSchema = db.MappingSchema;
			// Everything up to EndMapping fills the account as part of mapping; keep EndMapping
			// after the last fill.
			sa.BeginMapping(initContext);

			FillAccountStocks(db, sa, list);
			LoadCategory(db, sa);

			GetAgreements(db, sa);

			// 0 means the account has no personal info, so no query is made.
			if (sa.PersonalInfoId != 0)
				sa.PersonalInfo = PersonalInfoAccessor.CreateInstance()
					.SelectByKey(db, sa.PersonalInfoId);

			// With no stock names every stock was loaded; any named subset makes the load partial.
			sa.LoadState = stocks.Length == 0
				? StockLoadState.FullyLoaded
				: StockLoadState.Partial;
			sa.EndMapping(initContext);
		}

		private static void LoadCategory(DbManager db, SuperAccount sa)
		{
			// Only a committed category is reloaded from the database. ClientCategory must not be
			// null here.
			if (!sa.ClientCategory.IsNotCommitted)
				sa.ClientCategory = ClientCategoryAccessor.CreateInstance().SelectByKey(db, sa.ClientCategory.Id);
		}

		private static void FillAccountStocks(
			DbManager db, SuperAccount sa, List<AccountStock> list)
		{
			foreach (AccountStock accountStock in list)
			{
				// Each stock gets its owner before being added to the account.
				accountStock.Owner = sa;
			}

			sa.AccountStocks.AddRange(list);
		}

		/// <summary>
		/// Выборка клиента с полным заполнением
		/// по информации о соответствующей счету банковской операции
		/// </summary>
		/// <param name="stockInfo">информация о банковской операции</param>
		public virtual SuperAccount SelectByAccountStock
			(AccountStockBase stockInfo)
		{
			// stockInfo must not be null. The account found is then loaded again in full by its
			// key.
			var sapl = SelectPlainByAccountStockId(stockInfo.Id);
			if (null == sapl)
				return null;
			return SelectByKey(sapl.Id);
		}

		public SuperAccount GetClient(DbManager db, string cardCode)
		{
			var sa = GetClientInternal(db, cardCode);
			if (null == sa)
				return null;
			InitContext ic = new InitContext();
			ic.MappingSchema = db.MappingSchema;
			sa.BeginMapping(ic);

			// Only stocks needed at a checkpoint are loaded, so the account is marked Partial.
			List<AccountStock> list = _accountStockAccessor.SelectForCheckpoint(db, sa.Id);
			LoadCategory(db, sa);

			GetAgreements(db, sa);
			FillAccountStocks(db, sa, list);

			sa.LoadState = StockLoadState.Partial;

			sa.EndMapping(ic);
			
			return sa;
		}

		public SuperAccount GetClientPlain(DbManager db, string cardCode)
		{
			var sa = GetClientInternal(db, cardCode);
			
			return sa;
		}

		public SuperAccount GetClientPlain(string cardCode)
		{
			return Exec(GetClientPlain, cardCode);
		}

		public List<SuperAccount> GetClientsByCardNamePlain(DbManager db, string cardName)
		{
			var sas = GetClientsByCardNameInternal(db, cardName);

			return sas;
		}

		public List<SuperAccount> GetClientsByCardNamePlain(string cardName)
		{
			return Exec(GetClientsByCardNamePlain, cardName);
		}

		/// <summary>
		/// Деактивирует таймированные абонементы со стоком с объёмом 0 минут.
		/// </summary>
		public int DeactivateTimable(DbManager db)
		{
			// Left as an IQueryable and not materialized, so Contains below becomes a subquery in
			// the same statement.
			var ids = db.GetTable<AbonementType>().Where(_ => _.StockType == StockName.AbonementTimable && _.DefaultAmountInMinutes > 0).Select(_ => _.Id);
			// Runs as one UPDATE. It only covers abonements of a timable type with a positive
			// default length whose balance has dropped to zero or below, and only on Main
			// accounts. Returns the number of rows changed.
			return db.GetTable<Abonement>().Where(_ => ids.Contains(_.StockCategory.Id) && _.Amount <= 0 && _.Owner.Type == SuperAccountType.Main).Set(_ => _.IsActive, false).Update();
		}

		/// <summary>
		/// Деактивирует таймированные абонементы со стоком с объёмом 0 минут.
		/// </summary>
		public int DeactivateTimable()
		{
			return Exec(DeactivateTimable);
		}

		public SuperAccount GetClient(string cardCode)
		{
			return Exec(GetClient, cardCode);
		}

		private static SuperAccount GetClientInternal(DbManager db, string cardCode)
		{
			// Matches only an active electronic card or time abonement on a Main account. Takes
			// the first match and returns null when there is none.
			SuperAccount sa = (from ms in db.GetTable<SuperAccount>()
							   join stock in db.GetTable<CategoriedStockWithCode>() on ms.Id equals stock.Owner.Id
							   where ms.Type == SuperAccountType.Main &&
									 stock.Code == cardCode &&
									 (stock.StockType == StockName.CardElectronic || stock.StockType == StockName.AbonementTime) &&
                                     stock.IsActive
							   select ms).FirstOrDefault();
			return sa;
		}

		private static List<SuperAccount> GetClientsByCardNameInternal(DbManager db, string cardName)
		{
			// Several accounts can share a card name. An account with several matching stocks is
			// returned once per stock.
			var sa = (from ms in db.GetTable<SuperAccount>()
					   join stock in db.GetTable<CategoriedStockWithCode>() on ms.Id equals stock.Owner.Id
					   where ms.Type == SuperAccountType.Main &&
							 stock.Name == cardName &&
							 (stock.StockType == StockName.CardElectronic || stock.StockType == StockName.AbonementTime) &&
                             stock.IsActive
							 select ms);
			return sa.ToList();
		}

		public void UpdateCanRegister(SuperAccount sa)
		{
			this.Exec(UpdateCanRegister, sa.Id, sa.CanRegister);
		}

		protected int UpdateCanRegister(DbManager db, int superAccountId, DateTime canRegister)
		{
			return db.GetTable<SuperAccount>()
				.Where(_ => _.Id == superAccountId)
				.Set(_ => _.CanRegister, () => canRegister)
				.Update();
		}

		public void UpdateCanPass(SuperAccount sa)
		{
			this.Exec(UpdateCanPass, sa.Id, sa.CanPass);
		}

		protected int UpdateCanPass(DbManager db, int superAccountId, DateTime canPass)
		{
			return db.GetTable<SuperAccount>()
				.Where(_ => _.Id == superAccountId)
				.Set(_ => _.CanPass, canPass)
				.Update();
		}

		public SuperAccountType GetAccountType(DbManager db, int superAccountId)
		{
			// First throws if no account has this id.
			return db.GetTable<SuperAccount>()
				.Where(sa => sa.Id == superAccountId)
				.Select(sa => sa.Type)
				.First();
		}

		public SuperAccountType GetAccountType(int superAccountId)
		{
			return Exec(GetAccountType, superAccountId);
		}

		public List<SuperAccount> SelectBlocked()
		{
			return Exec(SelectBlocked);
		}

		public List<SuperAccount> SelectBlocked(DbManager db)
		{
			var sas = db.GetTable<SuperAccount>()
				.Where(_ => _.Type == SuperAccountType.Main && _.IsBlocked)
				.ToList();

			// Each blocked account is fully loaded the same way.
			sas.ForEach(a => Select(db, a));

			return sas;
		}


		/// <summary>
		/// Получение суперсчетов по признаку: Дебитор/Кредитор
		/// </summary>
		/// <param name="debtor">debtor</param>
		/// <param name="stocks">Необходимые сущности</param>
		public List<SuperAccount> SelectByMoneyState(bool debtor, params StockName[] stocks)
		{
			return Exec(SelectByMoneyState, debtor, stocks);
		}

		public List<SuperAccount> SelectByMoneyState(DbManager db, bool debtor, params StockName[] stocks)
		{
			// Debtors have a negative InCash amount and creditors a positive one; a zero balance
			// is in neither list. The join yields one row per matching InCash stock, so an account
			// with several can appear more than once.
			var sas = (from sa in db.GetTable<SuperAccount>()
					   join m in db.GetTable<AccountStock>() on sa.Id equals m.Owner.Id
					   where (m.StockType == StockName.InCash && sa.Type == SuperAccountType.Main) &&
							 ((debtor && m.Amount < 0) ||
							 (!debtor && m.Amount > 0))
					   select sa).ToList();
			sas.ForEach(a => Select(db, a, stocks));

			return sas;
		}

		/// <summary>
		/// Возвращает список объектов-оберток, рассчитывающих
		/// непогашенные кредиты по клиентам с возможностью задания
		/// фильтров по клиентам (от какой суммы), периоду и необходимым потокам.
		/// </summary>
		/// <param name="moreThen">Фильтр: от суммы.</param>
		/// <param name="from">Период: начало</param>
		/// <param name="to">Период: конец.</param>
		public List<Tuple<SuperAccount, decimal>> SelectByPays(
			decimal? moreThen = null, DateTime? from = null, DateTime? to = null)
		{
			return Exec(SelectByPays, moreThen, from, to);
		}

		public SuperAccount SelectPlainByAccountStockId(DbManager db, int accountStockId)
		{
			var sa = (from ms in db.GetTable<SuperAccount>()
					  join m in db.GetTable<AccountStock>() on ms.Id equals m.Owner.Id
					  where m.Id == accountStockId
					  select ms).FirstOrDefault();
			// Change tracking is cleared only when an account was found; otherwise null is
			// returned.
			if (sa != null)
				sa.AcceptChanges();

			return sa;
		}

		public SuperAccount SelectPlainByAccountStockId(int accountStockId)
		{
			return Exec(SelectPlainByAccountStockId, accountStockId);
		}

		public int SetOrResetCategory(DbManager db,
			ClientCategory old, ClientCategory to)
		{
			// A null target sets the category id to null, so every account in the old category
			// ends up with no category. old must not be null.
			var categoryId = to?.Id;
			return db.GetTable<SuperAccount>()
				.Where(_ => _.ClientCategory.Id == old.Id)
				.Set(_ => _.ClientCategory.Id, categoryId)
				.Update();
		}

		public int SetOrResetCategory(
			ClientCategory old, ClientCategory to)
		{
			return Exec(SetOrResetCategory, old, to);
		}

		public int SetCategoryByAge(ClientCategory category, int fromAge, int toAge)
		{
			return Exec(SetCategoryByAge, category, fromAge, toAge);
		}

		public int SetCategoryByAge(DbManager db,
			ClientCategory category, int fromAge, int toAge)
		{
			var today = DateTime.Today;
			// Age counts full years since the birthday: someone born on 31 Dec 2000 is still 9 on
			// 1 Jan 2010. The range is [fromAge, toAge): 18 and 25 match ages 18 to 24. today is
			// taken once, so both bounds use the same date. Every account type is updated.
			return db.GetTable<SuperAccount>()
				.Where(_ => (_.PersonalInfo.Birthday <= today.AddYears(-fromAge)) &&
							(_.PersonalInfo.Birthday > today.AddYears(-toAge)))
				.Set(_ => _.ClientCategory.Id, category.Id)
				.Update();
		}
	}
}
