/*
 * Implements ICardProcessor, exported through MEF, on top of an AXFarCards connection and a photo
 * folder, both set up from a config file that the constructor loads or creates. Card lookups by
 * code or by e-mail both end in the private CardInfo helper, which asks AXFarCards for balances
 * and holder data. GetCardBitmap adds the client photo on top of a successful lookup, and
 * Transaction collapses a batch of request lines into one sell or return call. Every path that
 * needs a cash desk id resolves it through GetCashdeskId, which reads the unit map filled by Init.
 */
using BLToolkit.Data;
using Belvinix.Common.Misc;
using Belvinix.Core.Data.Model.Base;
using ALVITIA.Common;
using HttpService.Contracts;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Belvinix.CashDesk.External
{
    [Export(typeof(ICardProcessor))]
    public class SkiBelvinix2CardProcessor : ICardProcessor
    {
        /// <summary> Соответствия оператора и номера кассира</summary>
        private Dictionary<string, int> _cashDeskMap;
        internal readonly SkiBelvinix2CardProcessorConfig _config;
        
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();

        private readonly AXFarCards _farCards = new AXFarCards();

        private GetPhotoService _getPhoto;

        public SkiBelvinix2CardProcessor()
        {
            // The config sits next to the entry assembly, falling back to this assembly's location
            // when there is no entry assembly.
            var fileName = Path.Combine(
                (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetPath(),
                "SkiBelvinix2CardProcessor.config");
            
            // On first start a default config is written out and used as is, so the processor
            // starts with its placeholder connection settings until the file is edited.
            if (!File.Exists(fileName))
            {
                _config = new SkiBelvinix2CardProcessorConfig();
                ConfigManager.Save(fileName, _config);
            }
            else
            {
                ConfigManager.Load(fileName, out _config);
            }

            Init();
        }

        /// <summary>
        /// Rebuilds the unit map from scratch and re-creates the photo service. When two map
        /// entries share a UnitNumber, the later one wins because the indexer overwrites.
        /// </summary>
        internal void Init()
        {
            _cashDeskMap = new Dictionary<string, int>();
            foreach (var map in _config.CashDeskMap)
            {
                _cashDeskMap[map.UnitNumber] = map.CashDeskId;
            }

            _farCards.InitDbConnection(_config.ConnectionString);
            _getPhoto = new GetPhotoService(_config.PhotoPath, _config.PhotoPath);
        }

        public Bitmap GetCardBitmap(CardInfoRequest request)
        {
            var info = GetCardInfo(request);
            // No photo is looked up for a card that AXFarCards did not report as OK.
            if (info == null)
            {
                return null;
            }

            try
            {
                // Photos are keyed by the client account, not the card code. Any failure while
                // loading or converting is logged and gives null, as does a missing photo.
                var photo = _getPhoto.GetPhoto(info.Account);
                if (photo != null)
                {
                    return new Bitmap(photo);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "GetCardBitmap");
            }

            return null;
        }

        public CardInfo GetCardInfo(CardInfoRequest request)
        {
            var card = request.Card;
            // Passed by reference into AXFarCards, and whatever value it leaves there becomes
            // CardInfo.Account.
            var cid = 0;
            var isTemplate = request.IsTemplate;
            var cashDeskId = GetCashdeskId(request.Unit);
            return CardInfo(card, isTemplate, cashDeskId, cid);
        }

        public CardInfo GetCardInfoByEmail(CardInfoByEmailRequest request)
        {
            using (var db = new DbManager())
            {
                // Only an unambiguous match is used: no client, or several clients with this
                // e-mail, gives null.
                var clients = db.GetTable<PersonalInfo>()
                    .Where(p => p.Email == request.Email)
                    .Select(p => p.SuperAccountId)
                    .ToList();

                if (clients.Count == 0)
                {
                    return null;
                }

                if (clients.Count > 1)
                {
                    _logger.Warn("Найдено более 1 клиента с почтой {0}", request.Email);
                    return null;
                }

                // Looks up by client id alone, with an empty card code and the default cash desk
                // id.
                return CardInfo(string.Empty, false, _config.CashDeskId, clients[0]);
            }
        }

        public TransactionResult Transaction(TransactionRequest request)
        {
            // A bonus kind without a deposit kind is rejected before any grouping.
            if (_config.Bonus != 0 && _config.Deposit == 0)
            {
                _logger.Error("Неверная настройка, задан тип для бонусов, но не задан для депозита");
                return new TransactionResult {IsOk = false, ErrorText = "Неверная настройка, задан тип для бонусов, но не задан для депозита"};
            }

            // Keeps only deposit and bonus lines and groups them by direction plus restaurant,
            // unit, check and second-precision time; a zero sum counts as a sell. For restaurant
            // 1, unit 2, check 33 and Summa -500 the key is sell$1$2$33$ followed by the time.
            var groupByCheck = request.Transactions
                .Where(t => t.Kind == _config.Deposit || t.Kind == _config.Bonus)
                .GroupBy(t => string.Format(
                    "{4}${0}${1}${2}${3}",
                    t.Restaurant, t.Unit, t.Check, t.Date.ToString(@"yyyy-MM-ddTHH:mm:ss"),
                    t.Summa <= 0 ? "sell" : "return"))
                .Select(r => new {r.Key, Trans = r.ToList()})
                .ToList();

            // Exactly one group is required: an empty batch, two checks, or a sale and a return on
            // the same check all fail here, so the loop below runs once.
            if (groupByCheck.Count != 1)
            {
                _logger.Error("Невозможно выполнить трaнзакцию: Несколько чеков в одной операции!");
                return new TransactionResult { IsOk = false, ErrorText = "Невозможно выполнить трaнзакцию: Несколько чеков в одной операции!" };
            }

            foreach (var grp in groupByCheck)
            {
                var deposit = grp.Trans.FirstOrDefault(a => a.Kind == _config.Deposit);
                if (deposit == null && _config.Deposit == 0 && grp.Trans.Count == 1)
                {
                    deposit = grp.Trans.First();
                }
                
                var bonus = grp.Trans.FirstOrDefault(a => a.Kind == _config.Bonus);

                if (deposit == null && bonus == null)
                {
                    _logger.Error("Не удалось определить транзакцию для списания депозита!");
                    return new TransactionResult {IsOk = false, ErrorText = "Не удалось определить транзакцию для списания депозита!"};
                }

                var depositSumma = deposit != null ? deposit.Summa : 0;
                var bonusSumma = bonus != null ? bonus.Summa : 0;

                // Account and unit come from the deposit line when present, otherwise from the
                // bonus line.
                var account = (deposit ?? bonus).Account;
                var unit = (deposit ?? bonus).Unit;

                int result;
                // All lines in the group share one sign, so the sum picks the direction. Deposit
                // -300 and bonus -200 give -500, a sale charging 300 and 200; a positive sum calls
                // Return with the deposit amount only.
                if (depositSumma + bonusSumma <= 0)
                {
                    // With TransactionControl on, the group key is passed as the operation id.
                    result = _farCards.Sell(string.Empty, account, false,
                        GetCashdeskId(unit.ToString()), Math.Abs(depositSumma), Math.Abs(bonusSumma),
                        _config.TransactionControl ? grp.Key : string.Empty);
                }
                else
                {
                    result = _farCards.Return(string.Empty, account, false,
                        GetCashdeskId(unit.ToString()), depositSumma,
                        _config.TransactionControl ? grp.Key : string.Empty);
                }


                // Only AXFarCards.Fail counts as an error; any other result code is treated as
                // success.
                if (result == AXFarCards.Fail)
                {
                    return new TransactionResult { IsOk = false, ErrorText = "Ошибка при проведении операции" };
                }
            }
            
            return new TransactionResult {IsOk = true};
        }

        private CardInfo CardInfo(string code, bool isTemplate, int cashDeskId, int clientId)
        {
            bool isActive;
            int discount;
            long deposit;
            long bonus;

            var holder = string.Empty;
            var result = _farCards.GetCardInfo(code, isTemplate, cashDeskId, out isActive, out discount,
                out deposit, out bonus, ref holder, ref clientId);

            // Any result other than OK yields null.
            if (result != AXFarCards.OK)
            {
                return null;
            }

            // Deleted and Locked both mirror the inactive flag, no discount limit is applied, and
            // each balance is reported only when its transaction kind is configured, otherwise it
            // reads 0.
            return new CardInfo
            {
                Account = clientId,
                Card = code,
                Deleted = !isActive,
                Locked = !isActive,
                DiscLimit = int.MaxValue,
                Discount = discount,
                Holder = holder,
                Summa = _config.Deposit != 0 ? (int) deposit : 0,
                Sum2 = _config.Bonus != 0 ? (int) bonus : 0
            };
        }

        /// <summary>
        /// Empty keys and unmapped units fall back to the configured CashDeskId. With a map of "5"
        /// to 3, unit "5" gives 3 and unit "7" gives _config.CashDeskId.
        /// </summary>
        private int GetCashdeskId(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return _config.CashDeskId;
            }

            int map;
            if (!_cashDeskMap.TryGetValue(key, out map))
            {
                return _config.CashDeskId;
            }

            return map;
        }
    }
}
