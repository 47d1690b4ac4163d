using System;
using System.Collections.Generic;
using System.Linq;
using BLToolkit.Aspects;
using BLToolkit.Data.Linq;
using BLToolkit.EditableObjects;
using Belvinix.Common;
using Belvinix.Core.Data.Model.Base;
using BLToolkit.Data;
using BLToolkit.DataAccess;
using Belvinix.Core.Data.Model.Transactions;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;

namespace Belvinix.Core.Data.Access {

    /// <summary>
    /// Base Accessor for Card Stocks
    /// Find Card with Code for Superaccount Owner Type
    /// </summary>  
    /// <typeparam name="T">Card type</typeparam>
    public abstract class CardAccessorBase<T, P, A>
        : AccountStockAccessorBase<T, P, A>
        where T : Data.Model.Base.Card, P
        where P : CategoriedStockWithCode
        where A : CardAccessorBase<T, P, A> 
    {
        #region "BASE CARD SELECT FUNCTIONS"

        /// <summary>
        /// Read Card from DB with MediaType
        /// </summary>
        /// <param name="db">DataAccessor DB Connection</param>
        /// <param name="id">Key</param>
        /// <returns>Object</returns>
        public override T SelectByKey(DbManager db, int id) {

            // The base read gives a card without owner or media type; both are filled in below, so
            // a missing row returns null before any owner lookup.
            T c = base.SelectByKey(db, id);

            if (c == null) {
                return null;
            }

            UploadCard(db, ref c);
            return c;

        }

        /// <summary>
        /// Select All Cards with type physical 
        /// OR Template (for Agents)
        /// </summary>
        protected IQueryable<T> GetQueryCards(IQueryable<T> q) {
            // Physical cards, agent template cards and strict tickets (cards printed on a reel's
            // blank) count as cards here; every code, name and template lookup below is limited
            // to these stock types.
            return from _ in q
                       where (_.StockType == StockName.PhysicalCard ||
                              _.StockType == StockName.CardForAgent ||
                              _.StockType == StockName.StrictTicket)
                       select _;

        }

        /// <summary>
        /// Select All Cards with type physical 
        /// OR Template (for Agents)
        /// </summary>
        protected IQueryable<T> GetQueryCards(DbManager db) {
            return GetQueryCards(db.GetTable<T>());
        }

        /// <summary>
        /// Select by Code
        /// </summary> 
        /// <param name="code">Card Code</param>
        /// <returns>Card</returns>
        protected T SelectByCodeInternal(DbManager db, string code) {
            return (
                from _ in GetQueryCards(db)
                where _.Code == code
                select _
            ).FirstOrDefault();
        }

        /// <summary>
        /// Select All Cards by Name
        /// </summary> 
        /// <param name="name">Card Name</param>
        protected List<T> SelectByNameInternal(DbManager db, string name) {
            return (
                from _ in GetQueryCards(db)
                where _.Name == name
                select _
            ).ToList();
        }

        /// <summary>
        /// Select Template Cards for Creation physical cards via Template
        /// </summary>
        protected T SelectCardByTemplate(DbManager db, string code) {
            // The code is used as a LIKE pattern, so wildcards in it match several templates and
            // only the first row found is returned.
            return (
                from _ in GetQueryCards(db)
                where Sql.Like(_.Code, code)
                select _
            ).FirstOrDefault();
        }

        #endregion
       
        #region "CARD SELECT"      

        /// <summary>
        /// Select Cards count
        /// </summary>
        /// <param name="db">DataAccessor DbManager</param>
        /// <param name="code">Code</param>
        public int GetCardsCount(DbManager db, string code) {
            // Unlike the lookups above, this count is limited to cards whose owner is a client,
            // and the code is again a LIKE pattern.
            return (
                from _ in db.GetTable<CategoriedStockWithCode>()
                where _.StockType == StockName.PhysicalCard ||
                      _.StockType == StockName.CardForAgent
                where _.Owner.Type == SuperAccountType.Client
                where Sql.Like(_.Code, code)
                select _
            ).Count();
        }

        /// <summary>
        /// Select Cards count
        /// </summary>
        /// <param name="code">Code</param>
        public int GetCardsCount(string code) {
            return this.Exec<int, string>(GetCardsCount, code);
        }

        #endregion


        #region "CARD SELECTORS BY CODE OR NAME"

        /// <summary>
        /// Read Card, found by code from DB with Super Account
        /// </summary>
        /// <param name="code">Code</param>
        /// <param name="isTemplate">Find Template</param>
        /// <returns>Object</returns>
        public virtual Card SelectByCode(DbManager db, string code, bool isTemplate) {

            // A template search matches the code as a pattern; a normal search needs an exact
            // match. Either way an empty result gives null without loading an owner.
            var c = isTemplate
                        ? SelectCardByTemplate(db, code)
                        : SelectByCodeInternal(db, code);

            return c == null ? null :
                UploadCard(db, ref c);

        }

        /// <summary>
        /// Select Card used Card Number 
        /// </summary>
        public virtual Card SelectByCode(DbManager db, string code) {
            return SelectByCode(db, code, false);
        }

        /// <summary>
        /// Select Card used Card Number 
        /// </summary>
        public virtual Card SelectByCode(string code, bool isTemplate) {
            return this.Exec<Card, string, bool>(SelectByCode, code, isTemplate);
        }

        /// <summary>
        /// Select Card by Card Number
        /// </summary>
        public virtual Card SelectByCode(string code) {
            return SelectByCode(code, false);
        }

        /// <summary>
        /// Load Card Owner, Insert Media Type
        /// </summary>
        private static Card UploadCard(DbManager db, ref T c) {

            // The owner is read in two steps: a plain read first, and the full read only when the
            // owner is operatable, so non-operatable owners skip loading their stocks.
            SuperAccountAccessor a = SuperAccountAccessor.CreateInstance();

            var owner = a.PlainSelectByKey(db, c.Owner.Id);

            if (owner.IsOperatable) {
                owner = a.SelectByKey(db, c.Owner.Id);
                // The card is taken back from the fully loaded owner's stocks, so the caller gets
                // the same instance the owner holds; this is why c is passed by ref and callers
                // must use the returned or updated reference.
                c = owner.Find<T>(c.Id);
            }
            else {
                // For a non-operatable owner the plain record is attached directly and the card
                // keeps its own instance.
                c.Owner = owner;
            }

            // The state is set and changes accepted after owner and media type are swapped in, so
            // these loads do not leave the card marked as edited.
            c.LoadState = StockLoadState.Minimal;
            // The media type arrives with only its Id set; it is replaced by the full record read
            // on the same connection.
            c.MediaType = CardMediaTypeAccessor.CreateInstance(db).SelectByKey(c.MediaType.Id);
            c.AcceptChanges();

            // The media type is marked read-only so edits to the card cannot save it through the
            // card.
            c.MediaType.LoadState = StockLoadState.ReadOnly;
            c.MediaType.AcceptChanges();

            ((EditableObject)c.Owner).AcceptChanges();

            return c;

        }

        /// <summary>
        /// Read Card from DB by Name
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Result Cards</returns>
        public List<T> SelectByName(DbManager db, string name) {
            var list = SelectByNameInternal(db, name);
            // Each card is written back into the list because UploadCard may replace it with the
            // instance held by its owner.
            for (int i = 0; i < list.Count; i++) {
                T c = list[i];
                UploadCard(db, ref c);
                list[i] = c;
            }
            return list;
        }

        /// <summary>
        /// Read Card from DB by Name
        /// </summary>
        /// <param name="name">Name</param>
        /// <returns>Result Cards</returns>
        public virtual List<T> SelectByName(string name) {
            return this.Exec<List<T>, string>(SelectByName, name);
        }  
        

        #endregion

        #region "CARD MULTIPLE SELECTORS"

        /// <summary>
        /// Select All Cards by Owner Type
        /// OR Template
        /// </summary>
        /// <param name="db">DataAccessor DbManager</param>   
        /// <returns>Results</returns>
        protected List<Data.Model.Base.Card> SelectAll(DbManager db, SuperAccountType type, StockName name) {
            return SelectAllQuery(db, name, type).ToList();
        }

        /// <summary>
        /// Select All Cards by Owner Type
        /// OR Template
        /// </summary>
        /// <param name="db">DataAccessor DbManager</param>   
        /// <returns>Results</returns>
        private static IQueryable<Data.Model.Base.Card> SelectAllQuery(DbManager db, StockName name, SuperAccountType type) {
            return from _ in db.GetTable<Data.Model.Base.Card>()
                   where _.StockType == name
                   where _.Owner.Type == type
                   select _;
        }

        /// <summary>
        /// Select All Cards by Account
        /// </summary>
        /// <param name="db">DataAccessor DbManager</param>
        /// <param name="superAccountId">Owner's AccountId</param>
        /// <param name="type">Owner Type</param>
        /// <returns>Results</returns>
        protected List<T> SelectAll(DbManager db, int superAccountId, SuperAccountType type, StockName name) {
            return (
                from _ in db.GetTable<T>()
                where _.StockType == name
                where _.Owner.Type == type
                where _.Owner.Id == superAccountId
                select _
            ).ToList();
        }

        /// <summary>
        /// Select All Cards by Owner Type
        /// OR Template
        /// </summary>
        /// <param name="type">Owner Type</param>
        /// <returns>Results</returns>
        public virtual List<Data.Model.Base.Card> SelectAll(DbManager db, SuperAccountType type) {
            return SelectAll(db, type, StockName.PhysicalCard);
        }

        /// <summary>
        /// Select All Cards by Owner Type
        /// OR Template
        /// </summary>
        /// <param name="type">Owner Type</param>
        /// <returns>Results</returns>
        public List<Data.Model.Base.Card> SelectAll(SuperAccountType type) {
            return this.Exec<List<Data.Model.Base.Card>, SuperAccountType>(SelectAll, type);
        }

        /// <summary>
        /// Select Client Cards whose owners received transactions in the period
        /// </summary>
        /// <param name="db">DataAccessor DbManager</param>
        /// <param name="fromt">Period start</param>
        /// <param name="tot">Period end</param>
        /// <returns>Results</returns>
        public virtual List<Data.Model.Base.Card> SelectClientCards(DbManager db, DateTime fromt, DateTime tot) {


            // Transactions are grouped by receiving account; the time range includes both ends, so
            // a transaction exactly at tot is counted.
            IQueryable<IGrouping<int, MasterTransaction>> mtq =
                from t in db.GetTable<MasterTransaction>()
                where t.TransTime >= fromt && t.TransTime <= tot
                group t by t.SuperAccountTo;

            // Each receiving account appears once, so the joins below give no duplicate cards or
            // money rows from accounts with many transactions.
            var clients = from g in mtq select new { ClientId = g.Key };

            var transcards = from c in SelectAllQuery(db, StockName.PhysicalCard, SuperAccountType.Client)
                              join f in clients on c.Owner.Id equals f.ClientId
                              select c;

            // Only MoneyBR stocks of the same accounts are loaded, in one query, and grouped by
            // owner Id in memory below.
            var transmoney = from m in db.GetTable<Money>()
                                where m.StockType == StockName.MoneyBR
                                join c in clients on m.Owner.Id equals c.ClientId
                                select m;

            var stocks = new Dictionary<int, List<Money>>();
            foreach (var s in transmoney.ToList()) {
                if (!stocks.ContainsKey(s.Owner.Id)) {
                    stocks[s.Owner.Id] = new List<Money>();
                }
                stocks[s.Owner.Id].Add((Money)s);
            }

            var listSuperAccounts = transcards.ToList();
            var sas = new Dictionary<int, SuperAccount>();

            // Cards of the same owner share one SuperAccount instance: the first card's owner gets
            // the money stocks and later cards are pointed to it, so stocks are added once per
            // owner.
            foreach (var card in listSuperAccounts) {

                var ownerid = card.Owner.Id;

                if (sas.ContainsKey(ownerid)) {
                    card.Owner = sas[ownerid];
                    // AcceptChanges clears the change flags raised by swapping the owner or adding
                    // stocks, since these are loads, not edits.
                    card.AcceptChanges();
                }
                else {

                    if (stocks.ContainsKey(ownerid)) {
                        card.Owner.AccountStocks.AddRange(stocks[ownerid]);
                    }

                    sas[ownerid] = card.Owner;
                    card.AcceptChanges();
                }
            }

            return listSuperAccounts;
        }

        public List<Data.Model.Base.Card> SelectClientCards(DateTime from, DateTime to) {
            return this.Exec<List<Data.Model.Base.Card>, DateTime, DateTime>(SelectClientCards, from, to);
        }

        #endregion

        #region "CARD SELECT ALL BY SUPERACCOUNT"

        /// <summary>
        /// Read List by Super Account
        /// </summary>
        /// <param name="sa">Super Account</param>        
        /// <param name="db">DataAccessor DB Connection</param>
        /// <returns>Object</returns>
        public List<T> SelectAllCards(DbManager db, SuperAccount sa) {
            return SelectAll(db, sa.Id, sa.Type, StockName.PhysicalCard);
        }

        /// <summary>
        /// Read List by Super Account
        /// </summary>
        /// <param name="sa">Super Account</param>        
        /// <returns>Object</returns>
        public List<T> SelectAllCards(SuperAccount sa) {
            return this.Exec<List<T>, SuperAccount>(SelectAllCards, sa);
        }

        #endregion

        
        #region "CARD CRUD"

        /// <summary>
        /// Write Card. Throw an Error when Code is empty for New
        /// </summary>
        /// <param name="newObj">Card to Write</param>
        /// <returns>Row ID</returns>
        public override int Insert(DbManager db, 
            [NotNull] 
            T newObj) {

            // A card without a code cannot be written; null and empty are both rejected before
            // anything reaches the database.
            if (String.IsNullOrEmpty(newObj.Code)) {
                throw new ArgumentException(Properties.Resources.CardAccessorBase_CardWithoutCode);
            }

            return base.Insert(db, newObj);
        }

        /// <summary>
        /// Update Card. Throw an Error when Code is empty
        /// </summary>
        /// <param name="obj">Card to Update</param>
        /// <returns>Row ID</returns>
        public override int Update(DbManager db,                    
            [NotNull]
            T obj) {

            if (String.IsNullOrEmpty(obj.Code)) {
                throw new ArgumentException(Properties.Resources.CardAccessorBase_CardWithoutCode);
            }

            return base.Update(db, obj);
        }

        /// <summary>
        /// Update Card Name
        /// </summary>
        /// <param name="c">Card for updating</param>
        /// <returns>Result</returns>
        public int UpdateName(DbManager db, Card c) {
            // Only the Name column of the row with this Id is changed; the returned count is 0
            // when no such row exists.
            return (
                    from _ in db.GetTable<Card>()
                    where _.Id == c.Id
                    select _
            ).Set(_ => _.Name, c.Name).Update();
        }


        /// <summary>
        /// Update Card Name
        /// </summary>
        /// <param name="c">Card for updating</param>
        /// <returns>Result</returns>
        public int UpdateName(Card c) {
            return this.Exec<int, Card>(UpdateName, c);
        }

        /// <summary>
        /// Save Client's Card
        /// </summary>
        /// <param name="card">Card Object</param>
        /// <param name="owner">SuperAccount</param>
        /// <param name="db">DbManager</param>
        public static bool RegisterCard(DbManager db, Data.Model.Base.Card card, SuperAccount owner) {

            // A card that already has an owner is not moved to an operatable account; false means
            // nothing was saved.
            if ((card.Owner.Id > 0) && owner.IsOperatable) {
                return false;
            }

            // Removing before adding keeps the card in the owner's stock list once, even when it
            // is registered again.
            owner.AccountStocks.Remove(card);
            owner.AccountStocks.Add(card);

            // An Id above zero marks a stored card, which is updated; otherwise it is inserted.
            // Both paths reject a card without a code.
            if (card.Id > 0) {
                CardAccessor.CreateInstance(db).Update(card);
            }
            else {
                CardAccessor.CreateInstance(db).Insert(card);
            }

            return true;

        }

        /// <summary>
        /// Save client card
        /// </summary>
        public static Boolean RegisterCard(Card card, SuperAccount owner) {
            // The connection opened here is closed when registration ends, also when it throws.
            using (var db = new DbManager()) {
                return RegisterCard(db, card, owner);
            }
        }

        #endregion

    }

}
