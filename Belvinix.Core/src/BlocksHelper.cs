using DordaRex;
using System;
using System.Linq;
using Belvinix.Core.Data.Model;
using Belvinix.Core.Data.Model.Hardware;
using Belvinix.Core.Data.Access;
using Belvinix.Core.Data.Access.Base;
using Belvinix.Core.Data.Access.Helpers;
using BLToolkit.EditableObjects;
using Belvinix.Common;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Bookings;
using Belvinix.Core.Data.Model.Procat;
using Belvinix.Core.Properties;
using Belvinix.Core.Data.Model.Misc;
using Belvinix.Core.Controllers;
using Belvinix.Core.Helpers;
using Belvinix.Core.Data.Model.Facilities;
using Belvinix.Core.Data.Model.Accounting;
using Belvinix.Core.Data.Model.MoneyStocks;
using Belvinix.Core.Data.Model.PaidZones;
using Belvinix.Core.Composite;
using Belvinix.Core.Composite.Stirrup.Determination;

namespace Belvinix.Core
{
    /// <summary>
    /// Специализированные методы общие для нескольких обработчиков событий
    /// считывателя
    /// </summary>
    public static partial class BlocksHelper
    {
        /// <summary>
        /// Denial checks run in a fixed order and stop at the first one that denies, so the message
        /// and indication the reader shows come from that first failing check. The pass delay check
        /// runs only for readers whose facility resolves to a FacilityType, and the register delay
        /// is checked last.
        /// </summary>
        public static bool CheckCanPass(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            Reader reader = (Reader)pass.Reader;
            var category = StockDataAccess<Category, CategoryAccessor>.CreateInstance().SelectByKey(reader.FacilityId);
            // Each deny check overwrites message and ind, so only the values from the check that
            // returned true survive.
            if (
                DenyReaderAccess(pass, now, out message, out ind)
                || DenyOnCloseAccountImpossible(pass, now, out message, out ind)
                || DenyWithInventory(pass, now, out message, out ind)
                || DenyWithDebt(pass, now, out message, out ind)
                || IsBlocked(pass, now, out message, out ind)
                || DenyByStoredPledge(pass, now, out message, out ind)
                || DenyStuffWithoutBooking(pass, now, out message, out ind)
                || DenyWithLocker(pass, now, out message, out ind)
                || DenyNotStuff(pass, now, out message, out ind)
                )
            {
                return false;
            }
            // The key lookup goes through the Category accessor, so a facility of another category
            // type skips the pass delay check entirely.
            if (category is FacilityType)
            {
                if (!CanPass(pass, now, out message, out ind))
                {
                    return false;
                }
            }
            // CanRegister writes a new register deadline when it succeeds, so it has to stay the
            // last check; run earlier, a later denial would still start the register delay.
            if (!CanRegister(pass, now, out message, out ind))
            {
                return false;
            }
            // On success the caller gets an empty message and a fresh indication, never one left
            // behind by a deny check that did not fire.
            message = string.Empty;
            ind = Indicate.CreateInstance();
            return true;
        }

        /// <summary>
        /// Отказ если только для служебных проходов
        /// </summary>
        /// <param name="pass">
        /// Универсальное представление прохода
        /// </param>
        /// <param name="now">
        /// Текущее время проверки
        /// </param>
        /// <param name="message">
        /// Сообщение о причине отказа, выводимое на светодиодное табло считывателя
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Причина отказа истина/ложь
        /// </returns>
        private static bool DenyNotStuff(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            message = string.Empty;
            ind = Indicate.CreateInstance();
            Reader reader = (Reader)pass.Reader;
            // Readers not marked for staff only never deny here, whoever the client is.
            if (!reader.StuffOnly)
            {
                return false;
            }
            SuperAccount client = ((SkiPassContext)pass.PassContext).Client;
            if (!client.IsStuff)
            {
                message = Resources.BlocksHelper_DenyNotStuff;
                ind = DenyIndicate;
                return true;
            }
            return false;
        }


        /// <summary>
        /// Отказывает в проходе, если на карте числятся ключи от шкафчиков.
        /// </summary>
        /// <param name="pass">
        /// Данные прохода в универсальном формате
        /// </param>
        /// <param name="now">
        /// Дата и время на сервере
        /// </param>
        /// <param name="message">
        /// Сообщение с номерами шкафчиков
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Истина - если должен быть отказ
        /// </returns>
        private static bool DenyWithLocker(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            message = string.Empty;
            ind = Indicate.CreateInstance();
            Reader reader = (Reader)pass.Reader;
            // Only readers set to deny with lockers and cards that carry locker data can deny
            // here.
            if (!reader.DenyWithLocker || !(pass.CardData is CardWithLocker))
            {
                return false;
            }
            CardWithLocker cwl = (CardWithLocker)pass.CardData;
            bool keyPositioned = false;
            message = "";
            // Each locker number is appended, separated by a space, so the message lists every key
            // still held. An empty locker list leaves keyPositioned false, and the pass is not
            // denied.
            foreach (CardLockerData lockerData in cwl.LockerData)
            {
                keyPositioned = true;
                if (!string.IsNullOrEmpty(message))
                {
                    message += " ";
                }
                message += string.Format(Resources.BlocksHelper_DenyWithLockerFormat,
                    lockerData.LockerNumber);
                ind = DenyIndicate;
            }
            return keyPositioned;
        }

        /// <summary>
        /// Отказывает в проходе если требуется закрыть закрыть счет и имеется активный Stored pledge
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущая метка времени
        /// </param>
        /// <param name="message">
        /// Сообщение для индикатора хода
        /// </param>
        /// <param name="ind">
        /// Индикация для индикатора хода
        /// </param>
        /// <returns>
        /// Истина - если должен быть отказ
        /// </returns>
        internal static bool DenyOnCloseAccountImpossible(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            ind = Indicate.CreateInstance();
            message = string.Empty;
            Reader reader = (Reader)pass.Reader;
            SkiPassContext passContext = (SkiPassContext)pass.PassContext;
            // Every check below applies only to readers that close the client account.
            if (!reader.CloseClientAccount)
            {
                return false;
            }
            PaidZoneVisit buzzyPaidVisit = passContext.Client.FindAll<PaidZoneVisit>()
                .FirstOrDefault(a => ((Stock)((AccountStock)a).StockCategory).Id == reader.FacilityId);
            // A visit to this facility with an amount above 1 means the client is accompanying
            // others who are still inside, so closing the account is not required here and the
            // pass is let through.
            if (buzzyPaidVisit != null && buzzyPaidVisit.Amount > 1m)
            {
                return false;
            }
            // Rented inventory denies the close regardless of the reader's DenyWithInventory
            // setting.
            if (CheckDenyInventory(pass, ind, out message))
            {
                return true;
            }
            StoredPledge storedPledge =
                    StoredPledgeController.GetActive(passContext.Client);
            if (storedPledge != null)
            {
                ind = DenyIndicate;
                message = Resources.BlocksHelper_GetStoredPledge;
                return true;
            }
            // A positive visit to any other facility means the client is still inside another paid
            // zone and has to leave it first.
            bool gotOut = passContext.Client.FindAll<PaidZoneVisit>().FirstOrDefault(
                a => a.Amount > 0 && !(((Stock)((AccountStock)a).StockCategory).Id ==
                    reader.FacilityId)) != null;
            if (gotOut)
            {
                ind = DenyIndicate;
                message = Resources.BlocksHelper_GetOutOfZone;
                return true;
            }
            if (reader.ExtendedData.CheckDepositOnCloseAccount)
            {
                var cards = passContext.Client.FindAll<Card>();
                var pc = passContext.Client.GetPledgeCards().ToList();
                // The money check runs only when every card of the client is a pledge card; the
                // pledge amounts are then added to the money balance.
                if (pc.Count == cards.Count)
                {
                    PaidZoneVisit activeVisit = passContext.Client.FindAll<PaidZoneVisit>().FirstOrDefault(
                            a =>
                                a.Amount > 0 &&
                                (((Stock)((AccountStock)a).StockCategory).Id ==
                                    reader.FacilityId));

                    decimal clientMoneyAmount = passContext.Client.MoneyAmount + pc.Sum(a => a.Item2);
                    // The check only applies to an entry reader, when the client has exactly one
                    // open visit here and a positive balance. For example, with a balance of 300
                    // and a possible exit charge of 200, the client is denied because more money
                    // is left than the exit would take.
                    if (activeVisit != null && activeVisit.Amount == 1 && clientMoneyAmount > 0 && reader.Entry == DordaRex.Hardware.EntryType.Entry)
                    {
                        // The client is loaded again by key so the exit decision works on stored
                        // data rather than on the context object.
                        SuperAccount client = StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().SelectByKey(passContext.Client.Id);
                        PaidZoneDecideResult pzDec = DecidePaidZoneExit.Decide(passContext.ServicePoint, client,
                            (PaidZone)activeVisit.StockCategory, client, pass.PassTime, false, false, null,
                            reader.ActivityPlaceId, reader.ActivityId, false);
                        // A mixed payment result takes priority; otherwise the full price stack
                        // amount is what the exit may charge.
                        decimal mayPay = pzDec.MixPayResult != null
                                             ? pzDec.MixPayResult.MoneyAmountToPay
                                             : pzDec.PriceStack.Amount;
                        if (clientMoneyAmount > mayPay)
                        {
                            ind = DenyIndicate;
                            message = MessageHelper.CantCloseAccountTooMuchMoney(mayPay,
                                                                                 clientMoneyAmount);
                            return true;
                        }
                    }
                }
            }

            int clientId = passContext.Client.Id;
            var db = new BLToolkit.Data.Linq.DataContext();
            // Any open span for the client denies the close until those resources are released.
            var actualSpans = db.GetClientOpenSpans(clientId);
            var openPpId = (from _ in actualSpans select _.Id).Count();
            if (openPpId > 0)
            {
                ind = DenyIndicate;
                message = Resources.BlocksHelper_CloseResources;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Определяет необходимость отказать в проходе из (stored pledge)
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущая метка времени
        /// </param>
        /// <param name="message">
        /// Сообщение для индикатора хода
        /// </param>
        /// <param name="ind">
        /// Индикация для индикатора хода
        /// </param>
        /// <returns>
        /// Истина - если должен быть отказ
        /// </returns>
        private static bool DenyByStoredPledge(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            ind = Indicate.CreateInstance();
            message = string.Empty;
            Reader reader = (Reader)pass.Reader;
            // Two independent reader flags are handled: one denies a client without a stored
            // pledge, the other denies a client who has one. When both flags are off, the check
            // returns early.
            if (!reader.DenyWithoutStoredPledge && !reader.ExtendedData.DenyWithStoredPledge)
            {
                return false;
            }
            SkiPassContext passContext = (SkiPassContext)pass.PassContext;
            bool hasStoredPledge =
                    StoredPledgeController.GetActive(passContext.Client) != null;
            if (!hasStoredPledge && reader.DenyWithoutStoredPledge)
            {
                ind = DenyIndicate;
                message = Resources.BlocksHelper_DenyWithoutStoredPledge;
                return true;
            }
            if (hasStoredPledge && reader.ExtendedData.DenyWithStoredPledge)
            {
                ind = DenyIndicate;
                message = Resources.BlocksHelper_GetStoredPledge;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Проверяет можно ли регистрировать проход сейчас
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущая метка времени
        /// </param>
        /// <param name="message">
        /// Сообщение причины недоступности регистрации
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Истина - если проход можно регистрировать сейчас
        /// </returns>
        private static bool CanRegister(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            ind = Indicate.CreateInstance();
            // The block check runs again here because this method is also reached through
            // CheckCanPass after the pass delay check.
            if (IsBlocked(pass, now, out message, out ind))
            {
                return false;
            }

            // Database time replaces the caller's now, so every server measures delays against one
            // clock.
            now = GetDatabaseTime();
            SkiPassContext pc = (SkiPassContext)pass.PassContext;
            TimeSpan timeToRegister = pc.Client.CanRegister - now;
            // The remaining time is rounded to whole seconds before comparison, so up to half a
            // second left still counts as ready. For example, 0.4 s rounds to 0 and the client
            // passes.
            double timeToRegisterSeconds = Math.Round(timeToRegister.TotalSeconds);
            bool canPass = timeToRegisterSeconds <= 0;
            message = canPass
                ? string.Empty
                : string.Format(Resources.BlocksHelper_CanRegister, Math.Round(timeToRegisterSeconds));
            // A successful check pushes CanRegister forward by RegisterDelay milliseconds, so a
            // second read right after is refused. Errors while saving are swallowed and do not
            // block the pass.
            if (canPass)
            {
                try
                {
                    pc.Client.CanRegister =
                        now.AddMilliseconds(Configuration<GlobalConfiguration, EmptyConfig>.Global.RegisterDelay);
                    StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().UpdateCanRegister(pc.Client);
                }
                catch { }
            }
            if (!canPass)
            {
                ind.AccessCode = DenyIndicate.AccessCode;
            }
            return canPass;
        }

        /// <summary>
        /// Определяет является ли текущий момент временем когда можно пройти.
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущее время проверки
        /// </param>
        /// <param name="message">
        /// Сообщение о причине отказа, выводимое на светодиодное табло считывателя
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Можно ли пройти через точку доступа
        /// </returns>
        private static bool CanPass(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            // The block and inventory checks repeat here for callers that reach CanPass directly.
            if (IsBlocked(pass, now, out message, out ind))
            {
                return false;
            }
            if (DenyWithInventory(pass, now, out message, out ind))
            {
                return false;
            }
            bool canPass = CheckCanPassDelay(pass, ind, out message);
            return canPass;
        }

        private static bool CheckCanPassDelay(UnifiedPass pass, Indicate ind, out string message)
        {
            DateTime now = GetDatabaseTime();
            SkiPassContext pc = (SkiPassContext)pass.PassContext;
            // Unlike CanRegister, no rounding is applied before comparing, so any positive
            // remainder denies; the displayed seconds are rounded.
            TimeSpan timeToPass = pc.Client.CanPass - now;
            bool canPass = timeToPass.TotalSeconds <= 0;
            message = canPass
                ? string.Empty
                : string.Format(Resources.BlocksHelper_CanPass, Math.Round(timeToPass.TotalSeconds));
            if (!canPass)
            {
                ind.AccessCode = DenyIndicate.AccessCode;
            }
            return canPass;
        }

        /// <summary>
        /// Определяет можно ли находиться в клиенте с оборудованием (инвентарём)
        /// Отказывает в случае отрицательного ответа
        /// </summary>
        /// <param name="pass">Данные прохода</param>
        /// <param name="now">Текущая метка времени</param>
        /// <param name="message">Сообщение для индикатора хода</param>
        /// <param name="ind">Индикация для индикатора хода</param>
        /// <returns>Истина - если должен быть отказ</returns>
        private static bool DenyWithInventory(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            message = string.Empty;
            ind = Indicate.CreateInstance();
            Reader reader = (Reader)pass.Reader;
            if (!reader.DenyWithInventory)
            {
                return false;
            }

            return CheckDenyInventory(pass, ind, out message);
        }

        private static bool CheckDenyInventory(UnifiedPass pass, Indicate ind, out string message)
        {
            SkiPassContext passContext = (SkiPassContext)pass.PassContext;
            // Only active inventory with a positive amount counts as rented equipment.
            bool hasInventory =
                (from a in passContext.Client.AccountStocks
                 where a is InventoryBase && a.IsActive && a.Amount > 0
                 select a).FirstOrDefault() != null;
            message = hasInventory ? Resources.BlocksHelper_DenyWithInventory : string.Empty;
            if (hasInventory)
            {
                ind.AccessCode = DenyIndicate.AccessCode;
            }
            return hasInventory;
        }

        /// <summary>
        /// Определяет наличие долга в клиенте
        /// Отказывает в случае наличия долга
        /// </summary>
        /// <param name="pass">Данные прохода</param>
        /// <param name="now">Текущая метка времени</param>
        /// <param name="message">Сообщение для индикатора хода</param>
        /// <param name="ind">Индикация для индикатора хода</param>
        /// <returns>Истина - если должен быть отказ</returns>
        private static bool DenyWithDebt(UnifiedPass pass, DateTime now, out string message, out Indicate ind)
        {
            message = string.Empty;
            ind = Indicate.CreateInstance();
            Reader reader = (Reader)pass.Reader;
            if (!reader.DenyWithDebt)
            {
                return false;
            }
            bool owe = false;
            SkiPassContext passContext = (SkiPassContext)pass.PassContext;
            Money money = passContext.Client.FindFirst<Money>();
            if (money != null)
            {
                owe = money.Amount < 0;
            }
            // The debt shown is the absolute value of the negative balance. For example, a balance
            // of -150 displays as 150.
            message = owe ? string.Format(Resources.BlocksHelper_DenyWithDebt_Format, Math.Abs(((AccountStock)money).Amount)) : "";
            if (owe)
            {
                ind.AccessCode = DenyIndicate.AccessCode;
            }
            return owe;
        }

        /// <summary>
        /// Проверка блокировки
        /// </summary>
        /// <param name="inPass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущее время проверки
        /// </param>
        /// <param name="message">
        /// Сообщение о блокировке
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Заблокирован ли ресурс
        /// </returns>
        private static bool IsBlocked(UnifiedPass inPass, DateTime now, out string message, out Indicate ind)
        {
            SkiPassContext pc = (SkiPassContext)inPass.PassContext;
            // An account block uses its own configured access code rather than the general deny
            // code.
            bool blocked = pc.Client.IsBlocked;
            message = blocked ? Resources.BlocksHelper_IsBlocked : string.Empty;
            ind = Indicate.CreateInstance();
            if (blocked)
            {
                ind.AccessCode = Configuration<GlobalConfiguration, EmptyConfig>.Global.AccountBlockedAccessCode;
                return true;
            }
            // A discount card also denies, but the indication stays the default one rather than
            // the deny access code.
            blocked = pc.Client.DiscountCard;
            message = blocked ? Resources.DiscountCard : "";
            return blocked;
        }

        /// <summary>
        /// Определяет, нужно ли отказать в проходе по типу носителя
        /// </summary>
        /// <param name="inPass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущее время проверки
        /// </param>
        /// <param name="message">
        /// Сообщение о причине отказа, выводимое на светодиодное табло считывателя
        /// </param>
        /// <param name="ind">
        /// Индикация
        /// </param>
        /// <returns>
        /// Истина - если должен быть отказ
        /// </returns>
        private static bool DenyReaderAccess(UnifiedPass inPass, DateTime now, out string message, out Indicate ind)
        {
            SkiPassContext pc = (SkiPassContext)inPass.PassContext;
            // The card matching the read code is preferred; otherwise the client's first card is
            // used. The code goes on to read card.MediaType whichever card is chosen.
            var maybeCard = pc.Client.FindAll<Card>()
                .Where(a => a.Code == inPass.CardData.CardCode).FirstOrDefault();
            Card card = maybeCard ?? pc.Client.FindFirst<Card>();

            ind = Indicate.CreateInstance();
            message = string.Empty;
            Reader r = (Reader)inPass.Reader;
            // A OneTime reader denies every media that is not one time, and a Permanent reader
            // denies one time media. The message is always set in these two branches, even when
            // the method returns false.
            switch (r.Use)
            {
                case ReaderUseType.Any:
                    return false;
                case ReaderUseType.OneTime:
                    message = Resources.BlocksHelper_DenyReaderAccess_ForOneTime;
                    ind.AccessCode = DenyIndicate.AccessCode;
                    return !card.MediaType.OneTime;
                case ReaderUseType.Permanent:
                    message = Resources.BlocksHelper_DenyReaderAccess_NotForOneTime;
                    ind.AccessCode = DenyIndicate.AccessCode;
                    return card.MediaType.OneTime;
            }
            return false;
        }

        /// <summary>
        /// Нужно ли выдавать карточку
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="now">
        /// Текущее время
        /// </param>
        /// <returns>
        /// Выдавать карточку или нет
        /// </returns>
        public static bool ShouldGetCard(UnifiedPass pass, DateTime now)
        {
            SkiPassContext passContext = (SkiPassContext)pass.PassContext;
            Reader reader = (Reader)pass.Reader;
            SuperAccount client = passContext.Client;
            if (client.IsStuff)
            {
                return false;
            }
            // Staff never hand in a card. Otherwise a card is held back only when the reader
            // allows an attendant to keep theirs and the client has more than one visit here.
            bool needCard = !client.FindAll<PaidZoneVisit>().Any(
                a => a.Amount > 1 && ((Stock)((AccountStock)a).StockCategory).Id == reader.FacilityId)
                || !reader.ExtendedData.DoNotGetCardForAttendant;
            return needCard;
        }

        /// <summary>
        /// Обработчик события после прохода
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="right">
        /// Фрагмент пропуска полученный при проходе
        /// </param>
        /// <param name="now">
        /// Текущие дата и время
        /// </param>
        public static void AfterPass(UnifiedPass pass, AccountStock right, DateTime now)
        {
            try
            {
                // Database time replaces the argument so the stored CanPass uses the same clock as
                // CheckCanPassDelay.
                now = GetDatabaseTime();
                ITimeDelay delay = right as ITimeDelay;
                if (delay == null)
                {
                    return;
                }
                Reader reader = (Reader)pass.Reader;
                FacilityType cat = StockDataAccess<FacilityType, FacilityTypeAccessor>.CreateInstance().SelectByKey(reader.FacilityId);
                if (cat == null)
                {
                    return;
                }
                
                // The delay multiplies three factors: facility, reader and pass fragment. A zero
                // in any of them means no delay is written; for example, 2 × 1 × 30 gives 60
                // seconds.
                float timeDelay = cat.TimeDelay * reader.TimeDelay * delay.TimeDelay;
                SuperAccountAccessor saa = StockDataAccess<SuperAccount,
                  SuperAccountAccessor>.CreateInstance();
                if (timeDelay > 0)
                {
                    SkiPassContext pc = (SkiPassContext)pass.PassContext;
                    pc.Client.CanPass = now.AddSeconds(Math.Round(timeDelay));
                    saa.UpdateCanPass(pc.Client);
                }
                // After a pass the register delay is cleared, so the client may register again at
                // once. Any failure is swallowed so it cannot undo the pass.
                ResetRegisterDelay(pass);

            }
            catch
            {
            }
        }

        /// <summary>
        /// Возвращает текущее время на сервере БД
        /// </summary>
        /// <returns>
        /// Время GMT
        /// </returns>
        private static DateTime GetDatabaseTime()
        {
            return DbTimeService.CurrentDbTime;
        }

        /// <summary>
        /// One Indicate instance is shared by every caller, and its access code is set again from
        /// configuration on each read.
        /// </summary>
        private static Indicate _indicate;
        /// <summary>
        /// Возвращает индикацию отказа
        /// </summary>
        public static Indicate DenyIndicate
        {
            get
            {
                // The lazy creation has no locking, so concurrent first reads may create more than
                // one instance.
                if (_indicate == null) {
                    _indicate = Indicate.CreateInstance();
                }
                _indicate.AccessCode = Configuration<GlobalConfiguration, EmptyConfig>.Global.DenyAccessCode;
                return _indicate;
            }
        }

        /// <summary>
        /// Сбрасывает задержку на регистрацию
        /// </summary>
        /// <param name="inPass">
        /// Данные прохода
        /// </param>
        public static void ResetRegisterDelay(UnifiedPass inPass)
        {
            try
            {
                SkiPassContext pc = (SkiPassContext)inPass.PassContext;
                pc.Client.CanRegister = GetDatabaseTime();
                StockDataAccess<SuperAccount, SuperAccountAccessor>.CreateInstance().UpdateCanRegister(pc.Client);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Определяет, нужно ли пропустить закрытие счета, пока сопровождаемый находится в зоне
        /// </summary>
        /// <param name="pass">
        /// Данные прохода
        /// </param>
        /// <param name="passTime">
        /// Время прохода
        /// </param>
        /// <param name="message">
        /// Сообщение о причине
        /// </param>
        /// <returns>
        /// Истина - если закрытие счета нужно пропустить
        /// </returns>
        public static bool SkipCloseAccount(UnifiedPass pass,
            DateTime passTime, out string message)
        {
            SkiPassContext passContext = (SkiPassContext)pass.PassContext;
            // Any visit with a positive amount, at any facility, counts as an accompanied person
            // still in a zone.
            bool attendantInZone = passContext.Client.FindAll<PaidZoneVisit>().FirstOrDefault(
                                   a => a.Amount > 0) != null;
            message = attendantInZone ? Resources.BlocksHelper_SkipCloseAccount_AttendantInZone : "";
            return attendantInZone;
        }
    }
}
