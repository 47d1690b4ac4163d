/*
 * Handles closing and refunds for client cards, discount checks, strict-ticket reel bookkeeping
 * and reprints of defective tickets. Return builds a TransactionStack from the current check
 * through ReturnPrepare and ReturnInternal, then ReturnTransact applies it inside one database
 * transaction. If preparation fails, the check is refreshed. The in-memory Reel is kept in step
 * with the database: RejectReel and UpdateReel reload it, AcceptReel writes it, and
 * RecalculateReel re-binds check entries to re-initialised strict tickets. PovtPrint processes a
 * defect, optionally creates a replacement ticket, and hands everything to WriteDefect, which
 * stores the defect, swaps the client's tickets and commits in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Abonements;
using Belvinix.Core.Data.Model.PlaceBooking;
using Belvinix.Core.Data.Model.Resources;
using Belvinix.Core.Data.Model.Tariffs;
using Belvinix.Core.Data.Model.StrictTickets;
using Belvinix.Core.Controllers;
using Belvinix.Core.Composite.Cashdesk;
using Belvinix.Core.Helpers;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.Discounts;
using Belvinix.Core.Data.Model.ServicePoints;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Common;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Composite.Cashdesk.Internals;
using Belvinix.Core.Data.Model.CountGoods;
using Belvinix.Core.Data.Model.PaidZones;
using BLToolkit.Data;
using Belvinix.Core.Data.Access.Helpers;

namespace Belvinix.Core.SkiKassir
{
    public partial class Cashier
    {
		/// <summary>
		/// Проверяет, может ли владелец карты быть списан без долгов
		/// </summary>
		public static bool CanClose( Card card, out string message, bool withZone = true )
		{
			// A null card, a missing owner and a non-operatable owner all fail with the same
			// message. Later checks rely on card.Owner being non-null.
			if( card == null || card.Owner == null || !card.Owner.IsOperatable )
			{
				message = Properties.Resources.Cashier_NoClientCard;
				return false;
			}

			SuperAccount owner = card.Owner;
			// Checks run in a fixed order: a held inventory item, inventory groups with a positive
			// amount, optionally paid-zone presence, then open booking spans. The first failing
			// check sets the message and returns false.
			var inv = owner.AccountStocks.FindFirst<Inventory>();
			var invg = owner.AccountStocks.FindAll<InventoryGroup>();

			if( inv != null )
			{
				message = Properties.Resources.Cashier_Inventory + inv.Name;
				return false;
			}
			int count = 0;
			StringBuilder builder = new StringBuilder();
			// Groups with Amount zero or less are ignored. Each held group adds its name on its
			// own line of the message.
			invg.ForEach( group =>
			{
				if( group.Amount > 0 )
				{
					builder.AppendLine( group.Name );
					count++;
				}
			} );
			if( count > 0 )
			{
				message = Properties.Resources.Cashier_Inventory + builder;
				return false;
			}


			// withZone defaults to true. Passing false skips the paid-zone check, so an account
			// still inside a zone can pass.
			if( withZone )
			{
				var inzone = owner.AccountStocks.FirstOrDefault( a => a is PaidZoneVisit && a.Amount > 0 ) != null;
				if( inzone )
				{
					message = Properties.Resources.Cashier_InZone;
					return false;
				}
			}

			// This overload creates its own data context, so every call queries the database.
			var openSpans = GetOpenSpans( owner );
			if( openSpans.Count > 0 )
			{
				message = GetOpenBookingsMessage( openSpans );
				return false;
			}
			// On success the message is an empty string, not null.
			message = "";
			return true;
		}

		internal static string GetOpenBookingsMessage( List<Tuple<DateTime, string>> openSpans )
		{
			var bu = new StringBuilder();
			foreach( var span in openSpans )
			{
				// Each span supplies the stock name (Item2) as the first format argument and the
				// start time (Item1) as the second. The lines follow a common heading.
				bu.AppendFormat( Properties.Resources.Cashier_CanClose_OpenBookingSpanFormat, span.Item2, span.Item1 );
			}
			return Properties.Resources.Cashier_CanClose_OpenBookingSpan + bu.ToString();
		}

		internal static List<Tuple<DateTime, string>> GetOpenSpans( SuperAccount client )
		{
			return GetOpenSpans( new BLToolkit.Data.Linq.DataContext(), client );
		}

		/// <summary>
		/// Незакрытые периоды бронирования ресурсов клиента: начало периода и название стока клиента
		/// </summary>
		internal static List<Tuple<DateTime, string>> GetOpenSpans( DbManager db, SuperAccount client )
		{
			// Only committed stocks are looked up. The Id-keyed dictionary maps each span back to
			// its stock name, and ToDictionary throws if two stocks share an Id.
			var stocks = client.AccountStocks.Where( a => !a.IsNotCommitted ).ToDictionary( a => a.Id );
			var ids = stocks.Keys.ToList();
			// The first ToList runs the query for spans with no end (To == null) on these stocks.
			// The name lookup into the in-memory dictionary happens only after that.
			return db.GetTable<Belvinix.Core.Data.Model.Bookings.BookingSpan>()
				.Where( s => s.To == null && ids.Contains( s.ClientAccountStock.Id ) )
				.ToList()
				.Select( s => Tuple.Create( s.From, stocks[s.ClientAccountStock.Id].Name ) )
				.ToList();
		}

		/// <summary>
		/// Получить сумму выделенных денег, без учёта долгов
		/// </summary>
		public static decimal Nashete( Card card )
		{
			// Organisations and owners without a Money stock both yield 0. Otherwise the Money
			// amount is returned as is.
			if( card.Owner.IsOrganization )
				return 0;

			var money = card.Owner.Money;
			if( money == null )
				return 0;
			return money.Amount;
		}


		public decimal SummaFromStock( string card )
		{

			// Any check entry with the same card code is refused, whatever its type. The other
			// SummaFromStock overload is narrower.
			foreach( GoodsEntryEx xgood in _check )
			{
				if( xgood.CardCode == card )
					throw new CashierException( Properties.Resources.Cashier_DublAccount );
			}

			Card c = ( (CardAccessor)StockDataAccess<Card, CardAccessor>.CreateInstance() ).SelectByCode( card );
			if( c == null )
				throw new CashierException( Properties.Resources.Cashier_UnknownCard);

			if( ! c.Owner.IsOperatable )
				throw new CashierException( Properties.Resources.Cashier_NoClientCard );

			// A positive amount is refused when the owner has DenyReturn. Zero or smaller amounts
			// pass even then.
			decimal summa = Vsego( c );

			if ( c.Owner.DenyReturn && summa > 0 )
				throw new CashierException( Properties.Resources.Cashier_NoReturn );

			return summa;
		}

		/// <summary>
		/// Validation only: throws CashierException at the first failed rule and returns nothing on
		/// success.
		/// </summary>
		public void SummaFromStock( Card c, decimal d )
		{
			if( c.Id == 0 )
				throw new CashierException( Properties.Resources.Cashier_NoClient1 );

			// Only a plain money-stock entry (TypeGood.None) for the same card counts as a
			// duplicate. Other entry kinds for that card are allowed.
			if( _check.Any( good => good.CardCode == c.Code && good.Good.StockType == StockName.MoneyStock && good.Typegood == GoodsEntryEx.TypeGood.None ) )
				throw new CashierException( Properties.Resources.Cashier_DublAccount );

			if( ! c.Owner.IsOperatable )
				throw new CashierException( Properties.Resources.Cashier_NoClientCard );

			// Unlike the string overload, DenyReturn refuses here regardless of the amount.
			if( c.Owner.DenyReturn )
				throw new CashierException( Properties.Resources.Cashier_NoReturn );

			if (c.IsDiscount)
				throw new CashierException(Properties.Resources.Cashier_DiscountCard);

			// With a balance of 500, a request of 600 throws NoMoney and 500 passes. Organisation
			// cards report 0, so any positive d fails.
			decimal n = Nashete( c );
			if( n < d )
				throw new CashierException( Properties.Resources.Cashier_NoMoney );
		}

		public void Return()
		{
			// All operations are collected in memory first. Only ReturnTransact touches the
			// database.
			TransactionStack ts = ReturnPrepare();
			
			ReturnTransact( ts );
			
		}

		public void ReturnTransact( TransactionStack ts, bool doError = false )
		{
			using( DbManager db = new DbManager() )
			{
				try
				{
					// Every operation in the stack commits together or rolls back together. After
					// a rollback the exception is rethrown; doError is passed through unchanged.
					db.BeginTransaction();

					TransactionController.ProvideTransaction( db, ts, doError );

					db.CommitTransaction();

				}
				catch
				{
					db.RollbackTransaction();
					throw;
				}
			}
		}


		public TransactionStack ReturnPrepare()
		{
			try
			{
				TransactionStack ts = new TransactionStack();

				// The location is set before ReturnInternal adds any operations to the stack.
				ts.CurrentPlace = Geography;

				ReturnInternal( ts );

				return ts;
			}
			catch
			{
				// On any failure the check is refreshed before the exception propagates, and no
				// stack is returned.
				RefreshCheck();
				throw;
			}
		}

		private void ReturnInternal( TransactionStack ts )
		{
			// Entries with a client or a CountGood go through a booking or stock return. All other
			// entries are treated as card money entries.
			foreach( GoodsEntryEx xgood in Check )
			{
				if( xgood.CLIENT != null || xgood.Good is CountGood )
				{
					// Booking entries use the place of the first booking info, so the list must
					// not be empty. The stock-return branch passes the client only if it is
					// operatable, otherwise null.
					if( xgood.ActivityBookingInfo != null )
					{
						_bookingController.ReturnBooking( ts, _cashDesk, xgood.CLIENT, (BookingAccountStock)xgood.Good, TimeCheck,
							xgood.ActivityBookingInfo.First().Place, !xgood.ToAccount, xgood );
					}
					else 
						ReturnStockOnCashdesk.Return( ts,
						                              xgood.CLIENT != null && xgood.CLIENT.IsOperatable ? xgood.CLIENT : null,
						                              _cashDesk, xgood.Good, xgood.Price, !xgood.ToAccount, TimeCheck, false, xgood );
					    
				}
				else
				{
					Card card = xgood.Card;

					decimal money = Nashete( card );

					SuperAccount client = card.Owner;

					if( xgood.Good != null  )
					{
						// Plain and zone entries return the deposit to cash. The entry's
						// MoneyNotEnoughPolitics flag selects Rejected or Affordable.
						if( xgood.Typegood == GoodsEntryEx.TypeGood.None ||  xgood.Typegood == GoodsEntryEx.TypeGood.For_zona  )
						{
							ReturnDepositToCashInternal.Return( ts, client, _cashDesk,
							                                    client.Money, xgood.Price,
																xgood.MoneyNotEnoughPolitics ? MoneyNotEnoughPolitics.Rejected : MoneyNotEnoughPolitics.Affordable, TimeCheck, false, Geography, xgood );

							if( xgood.Typegood == GoodsEntryEx.TypeGood.For_zona )
							{
								DateTime dt = xgood.DT;
								// DoPlanExit may change the time through ref. The result is
								// written back to the entry's DT.
								PlanPaidZoneExit.DoPlanExit( ts, client, ref dt, _cashDesk, xgood.Zone, false, xgood );
								xgood.DT = dt;
							}
							// Skips account closing for deposit entries.
							continue;
						}
					}

					// Reached when Good is null or Typegood is any other kind. The whole client
					// account is closed using the client money stock, the cashdesk money stock and
					// the entry price.
					CloseClientAccount.Close( ts, client, _cashDesk, client.Money, _cashdeskMoney, xgood.Price, TimeCheck, false, xgood );
				}
			}
		}

		/// <summary>
		/// Есть ли в чеке запись о закрытии карточного счёта
		/// </summary>
		public bool EstCloseAccount()
		{
			foreach( GoodsEntryEx xgood in Check )
			{
				// The first For_zakrit entry returns true. An empty check gives false.
				if( xgood.Typegood == GoodsEntryEx.TypeGood.For_zakrit )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Добавляет в чек снятие денег с карты клиента и дозачисление на новую карту для обмена карты клиента.
		/// </summary>
		public GoodsEntryEx Dob_Card( SuperAccount client, Card newCard )
		{
			// The client must be committed, operatable and not blocked.
			if( client.IsNotCommitted || ! client.IsOperatable || client.IsBlocked )
				throw new CashierException( Properties.Resources.Cashier_NoClient4 );
		
			GoodsEntryEx genn = Insert_Card( newCard, "", false, null, true, null, false, false);

		    // The inserted card entry is bound to the existing client account.
		    genn.SetSuperAccount( client );
			return genn;
		}

		private void ShetDiscount( GoodsEntryEx item )
		{
			// A discount is computed only when a discount is active, there is a good, it is not
			// Money and no client is attached. Otherwise the entry's Discount is left untouched.
			if (ActiveDiscount == null)
				return;

			if( item.Good == null )
				return;

			if( item.Good is Money )
				return;

			if( item.CLIENT != null )
				return;

			// Reset first, so that a PriceManagerException leaves zero instead of an earlier
			// value.
			item.Discount = 0;
			try
			{
				PriceContext context;
				// The calculation receives a clone instead of PriceBase itself. Without a price
				// base, the discount is calculated from the good alone.
				PriceStack stack = item.PriceBase != null ? (PriceStack)item.PriceBase.Clone() : null;
				PriceStack disindo = item.PriceBase != null
										? _priceManager.CalculateDiscount( stack, item.PriceContext, ActiveDiscount.DiscountType, out context )
										: _priceManager.CalculateDiscount( item.Good, ActiveDiscount.DiscountType );
				item.Discount = disindo.Amount;
			}
			catch( PriceManagerException )
			{
			}
		}

		/// <summary>
		/// Проверка скидочной карты
		/// </summary>
		/// <param name="c">Карта</param>
		public bool IsDiscountValid(Card c)
		{
			if(c == null)
				throw new CashierException(Properties.Resources.Cashier_UnknownCard);
			// No Discount stock or a non-operatable owner gives false. Otherwise the card is valid
			// only if the cashdesk holds a discount stock of the same DiscountType.
			Discount discount = c.Owner.FindFirst<Discount>();
			if(discount == null)
				return false;
			if(!c.Owner.IsOperatable)
				return false;

			return _cashDesk.FindAccountStockWithPrimaryProperty<Discount>(discount.DiscountType, null) != null;
		}

		private void RejectReel()
		{
			UpdateReel();
		}

		private void UpdateReel()
		{
			using( DbManager db = new DbManager() )
			{
				UpdateReel( db );
			}
		}

		private void UpdateReel( DbManager db )
		{
			if (Reel == null)
				return;
			// Loads the stored reel by Id and maps its values onto the existing Reel object, so
			// every holder of that reference sees the reloaded state.
			StrictTicketReel nr = StrictTicketReelAccessor.CreateInstance().Select( db, Reel.Id );

			db.MappingSchema.MapObjectToObject( nr, Reel );
		}

		private void AcceptReel( DbManager db )
		{
			// Uses the caller's db, so the write joins the caller's transaction.
			if( Reel != null )
				StrictTicketReelAccessor.CreateInstance().Update( db, Reel );
		}

		private void RecalculateReel()
		{
			if( Reel == null )
				return;

			// Starts from the stored reel state before re-initialising tickets for defect and
			// duplicate entries.
			RejectReel();

			Dictionary<string, StrictTicket> tickets = new Dictionary<string, StrictTicket>();
			foreach( GoodsEntryEx info in Check )
			{
				if( info.Card != null )
				{
					if( info.Card is StrictTicket )
					{
						if(( info.Typegood == GoodsEntryEx.TypeGood.For_strict_defekt) ||
							(info.Typegood == GoodsEntryEx.TypeGood.Duble))
						{
							InitCard( info.Card );
							// Dictionary.Add throws if two such entries share a card code.
							tickets.Add( info.Card.Code, info.Card as StrictTicket );
						}
					}
				}
			}
			// Second pass: every entry whose CardCode matches points to the same re-initialised
			// ticket object, including entries of other types.
			foreach( GoodsEntryEx info in Check )
			{
				StrictTicket card;
				if( !string.IsNullOrEmpty( info.CardCode ) &&
					tickets.TryGetValue( info.CardCode, out card ) )
				{
					info.Card = card;
				}
			}
		}


		public void ClearCheck()
		{
			// Booking resources held by the check are unblocked for this organisation. The loop
			// below drops pre-decided bookings and ignores DataException so clearing can finish.
			foreach( GoodsEntryEx entry in Check.Where(entry => entry.Good != null && entry.Good.StockType == StockName.BookingService) )
			{
				ResourceBookingHelper.UnblockResource((ResourceStockBase)entry.Good, _organization.Id);
			}

			foreach( GoodsEntryEx xb in Check.Where(a => a.ActivityBookingInfo != null)  )
			{
				try
				{
					_bookingController.DeletePreDecidedBookingInfo( xb.ActivityBookingInfo );
				}
				catch (DataException) {}
			}

		    _estTimeCheck = false;
			AnotherPrice = false;

		    // After emptying the check, rule discounts are re-evaluated and the reel is reloaded.
		    Check.Clear();

			CheckRuleDiscount();

			RejectReel();
		}

		public void PovtPrint( DefectReason reason, StrictTicket ticket, StrictTicketReel ticketReel, Card c, DoReprint reprint )
		{
			// A reprint requires the new card c.
			if( reason.Reprint && c == null )
				throw new CashierException( Properties.Resources.Cashier_NoNewCard );

			bool needsProcess = false;
			StrictTicket newTicket = null;
			List<StrictTicket> blockList = new List<StrictTicket>();
			SuperAccount client = null;

			UpdateReel();

			// When the ticket's reel is the current Reel, the defect is processed on Reel itself
			// so the in-memory state changes. Reel must be non-null here.
			if( ticketReel.Id != Reel.Id )
			{
				needsProcess = ticketReel.ProcessDefect( reason, ticket );
			}
			else
			{
				needsProcess = Reel.ProcessDefect( reason, ticket );
			}

			if( reason.Reprint )
			{
				//"Проверка на предмет, не продана ли такая карта"
				
				if(! ticket.IsActive )
					throw new CashierException (Properties.Resources.Cashier_DublTicket );

				// The owner is reloaded, and all its strict tickets are collected to be returned
				// once the new ticket exists.
				client = SuperAccountAccessor.CreateInstance().SelectByKey( ticket.Owner.Id );
				
				if( client == null )
					throw new CashierException( Properties.Resources.Cashier_NoClient2 );

				blockList = client.FindAll<StrictTicket>();

				try
				{
					// A null result from TryGetOne throws Cashier_Bad. Otherwise the reprint
					// callback receives the return info and the new ticket code.
					List<ReturnInfo> retinfo = ReturnHelper.GetReturnInfo( client, StockName.VisitStock, StockName.PaidZoneVisitStock );
					ReturnInfo rinfo = ReturnHelper.TryGetOne( retinfo );
					if( null == rinfo )
						throw new CashierException( Properties.Resources.Cashier_Bad);
					newTicket = (StrictTicket)InitCard( StrictTicket.CreateInstance( c ) );
					reprint( rinfo, newTicket.Code );
				}
				catch( Exception ex )
				{
					// Reloading the reel discards the ProcessDefect changes. The error is then
					// wrapped.
					RejectReel();
					throw new CashierException( ex.Message, ex );
				}
			}

			// Without a reprint, newTicket and client are null and blockList is empty, so only the
			// defect and the reel are stored.
			WriteDefect( reason, ticket, ticketReel, needsProcess, newTicket, blockList, client );
		}

		private void ReturnStock( SuperAccount client, AccountStock toReturn, decimal moneyAmount, TransactionStack ts )
		{
			// Always returns with the ToAccount flag set and no check entry.
			ReturnStockOnCashdesk.Return( ts, client, _cashDesk, toReturn, moneyAmount, true, TimeCheck,false, null);
		}

		private void ReturnCard( SuperAccount client, Card card, TransactionStack ts )
		{
			ReturnCardActivity.Return(ts, _cashDesk, client, _cashDesk.SuperAccount, card, _cashdeskMoney,
				client.FindMoney(), TimeCheck);
		}

		private void WriteDefect( DefectReason reason, StrictTicket ticket, StrictTicketReel ticketReel, bool needsProcess, StrictTicket newTicket, List<StrictTicket> blockList, SuperAccount client )
		{
			using( DbManager db = new DbManager() )
			{
				try
				{
					CardAccessor a = StockDataAccess<Card, CardAccessor>.CreateInstance();
					db.BeginTransaction();

					// The defect is stamped with the current time. The reel is then saved and
					// reloaded inside the same transaction.
					DefectAccessor.WriteDefect( db, reason, ticket, ticketReel, needsProcess, newTicket, Belvinix.Common.Misc.Extensions.System.DateTimeExtensions.Now );
					AcceptReel( db );
					UpdateReel( db );

					if( newTicket != null )
					{
						CardAccessor.RegisterCard( newTicket, Organization );
					}

					TransactionStack
						ts = new TransactionStack();
					if( newTicket != null )
					{
						// Each old ticket is returned according to its media sell action: Stock
						// goes through ReturnStock with zero money, anything else through
						// ReturnCard. The new ticket is then sold or given out by the same rule.
						blockList.ForEach( st =>
						                   {
						                   	if( st.MediaType.SellAction == CardSellAction.Stock )
						                   		ReturnStock( client, st, 0, ts );
						                   	else
						                   		ReturnCard( client, st, ts );
						                   } );

						if( newTicket.MediaType.SellAction == CardSellAction.Stock )
							SellCard( client, newTicket, client.Money, 0, ts, null );
						else
							GiveOutCard( client, newTicket, client.Money, -1, ts, null );
					}

					// Applied even when the stack is empty, then committed.
					TransactionController.ProvideTransaction( db, ts, false );
					db.CommitTransaction();
				}
				catch( System.Exception e )
				{
					// Rolls back only if a transaction was started. The reel is then reloaded and
					// the error wrapped.
					if( db.Transaction != null )
						db.RollbackTransaction();
					RejectReel();
					throw new CashierException( e.Message, e );
				}
			}
		}

		public GoodsEntryEx AddTovar( decimal amountMinutes, AccountStock good, Card c, PersonalInfo pi = null,
									 DateTime? saleDateTime = null, bool isCheckForBooking = true, PriceContext pc = null,     
										List<ActivityBookingInfo> abi = null)
		{
			// Only abonement type stocks are accepted.
			if( good.StockType != StockName.AbonementTypeStock)
				throw new CashierException( Properties.Resources.Cashier_NoAbonement );
			try
			{
				AbonementTypeStock abonementTypeStock = (AbonementTypeStock)good;

				if (isCheckForBooking)
				{
					AbonementTypeAccessor aa = StockDataAccess<AbonementType, AbonementTypeAccessor>.CreateInstance();
					AbonementType at = abonementTypeStock.AbonementType;
					// If the abonement type needs a booking place, abi must hold at least one
					// item.
					bool addPlace = aa.CheckForBookingPlace(at);
					if (addPlace)
						if (abi == null || abi.Count == 0)
							throw new CashierException(string.Format(Properties.Resources.Cashier_SellAbonement_UnableToSellWithoutBooking, at.Name));
				}

				DateTime checkTime = TimeCheck;
				DateTime currentTime = checkTime;
				// saleDateTime, when given, replaces both the check time and the current time.
				if (saleDateTime != null)
				{
					currentTime = (DateTime)saleDateTime;
					checkTime = (DateTime)saleDateTime;
				}

				if (pc == null)
				{
					// The price context is built for one unit from the category and the card
					// owner. To = From + amountMinutes, cast to whole minutes: 90.5 becomes 90, so
					// From 10:00 gives To 11:30.
					pc = _priceManager.InitPriceContext(abonementTypeStock.StockCategory, null, null, 1,
														currentTime, currentTime, checkTime, c.Owner, false);
					pc.From = currentTime;
					TimeSpan ts = new TimeSpan(0, (int) amountMinutes, 0);
					pc.To = pc.From + ts;
				}

				// Delegates with count 0, then stores the minutes and booking info on the returned
				// entry.
				GoodsEntryEx gee = AddTovar(good, c, 0, null, pc, GoodsEntryEx.TypeGood.None, string.Empty, false, pi, (saleDateTime ?? checkTime), false);
				gee.AmountMinutes = amountMinutes;
				gee.ActivityBookingInfo = abi;

				return gee;
			}
			catch( PriceManagerException e )
			{
				// Price calculation errors are rethrown as CashierException with the same message.
				throw new CashierException( e.Message, e );
			}
		}

		public GoodsEntryEx AddTovar(AccountStock good, Card c, Decimal count, GoodsEntryEx.TypeGood typegood)
		{
			// Shorthand: no price info, an empty string, and true for the flag argument.
			return AddTovar(good, c, count, null, null, typegood, string.Empty, true, null);
		}

		public GoodsEntryEx AddTovar( AccountStock good, Card c, Decimal count)
		{
			// Same as the previous overload, with TypeGood.None.
			return AddTovar(good, c, count, null, null, GoodsEntryEx.TypeGood.None, string.Empty, true, null);
		}
	}
}
