/*
 * Produces unique card codes from a card media type's prefix, length and chosen algorithm.
 * Generate checks the media type and wraps the code from GenerateCode in a new Card. GenerateCode
 * draws a raw seed from the sp_GenerateCardCode procedure through one shared accessor, may
 * transform it, and retries until no Card row holds it. The hash algorithms mix digits with a
 * 10-byte digit key that is read from storage once and then cached.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.AccessControl;
using System.Security.Cryptography;
using BLToolkit.DataAccess;
using System.Text;

using Belvinix.Common;
using Belvinix.Core.Data.Access.Properties;
using Belvinix.Core.Data.Model.Base;
using Belvinix.Core.Data.Model.Accounting;

namespace Belvinix.Core.Data.Access
{
    /// <summary>
    /// Класс для генерации кода карт и колод
    /// </summary>
    public abstract class CardGenerator : DataAccessor
    {
        /// <summary>
        /// BLToolkit supplies the body in the class it builds at runtime, calling
        /// sp_GenerateCardCode with prefix and len and returning its output parameter as code.
        /// </summary>
        [SprocName("sp_GenerateCardCode")]
        protected abstract void Generate(BLToolkit.Data.DbManager db, string prefix, int len, out string code);

        /// <summary>
        /// Built once when the type initializes; every GenerateCode call runs the procedure through
        /// this instance.
        /// </summary>
        private static readonly CardGenerator _instance = CreateInstance();

        protected CardGenerator()
        {
        }

        public static CardGenerator CreateInstance()
        {
            return DataAccessor.CreateInstance<CardGenerator>();
        }

        /// <summary>
        /// Сгенерировать карту
        /// </summary>
        public static Card Generate(CardMediaType mt)
        {
            if (mt == null)
            {
                return null;
            }

            // если алгоритм не соблюден, то ошибка
            if (mt.CodeEmitType != CodeEmit.Generated)
            {
                throw new Exception(
                    string.Format(
                        Resources.CardGenerator_Generate_MTIsNotGeneratableFormat,
                        mt.Name));
            }

            // если длина не задана - ошибка
            if (mt.CodeLength == 0)
            {
                throw new Exception(
                    string.Format(Resources.CardGenerator_Generate_MTWrongLength1, mt.Name));
            }

            // если длина меньше чем префикс - ошибка приложения
            if (mt.CodeLength - mt.CodePrefix.Length <= 0)
            {
                throw new Exception(
                    string.Format(Resources.CardGenerator_Generate_MTWrongLength2, mt.Name));
            }

            Card newCard = Card.CreateInstance(
                GenerateCode(mt.CardGenerrateAlgorithm, mt.CodePrefix, mt.CodeLength, mt.Name));

            newCard.MediaType = mt;

            return newCard;
        }

        public static string GenerateCode(CardGenerrateAlgorithm cardGenerrateAlgorithm, string codePrefix, int codeLength, string mediaName)
        {
            string code = "";
            int n = 1;
            // Up to ten attempts; n is the number of existing Card rows with the candidate code,
            // so the loop ends on the first code not yet stored.
            for (int i = 0; i < 10 && n > 0; i++)
            {
                using (var db = new BLToolkit.Data.DbManager())
                {
                    switch (cardGenerrateAlgorithm)
                    {
                        case CardGenerrateAlgorithm.Default:
                            _instance.Generate(db, codePrefix, codeLength, out code);
                            break;
                        case CardGenerrateAlgorithm.Gen2Of5:
                            // Only the body digits come from the procedure, without prefix, so
                            // DeckHashCodeInternal's length rule holds; the check digit, and a
                            // possible leading zero, make the result longer than codeLength.
                            _instance.Generate(db, "", codeLength - codePrefix.Length, out code);
                            code = DeckHashCodeInternal(code, codePrefix, codeLength, GetLockalHashData(), mediaName);
                            if (code.Length > 0)
                                code = Get2Of5WithCheck(code);
                            break;
                        case CardGenerrateAlgorithm.LockalHash:
                            _instance.Generate(db, "", codeLength - codePrefix.Length, out code);
                            code = DeckHashCodeInternal(code, codePrefix, codeLength, GetLockalHashData(), mediaName);
                            break;
                        case CardGenerrateAlgorithm.LotBarCode:
                            // Requests a nine-character seed, which must parse as an int before it
                            // becomes a five-symbol code.
                            _instance.Generate(db, codePrefix, 9, out code);
                            int num;
                            if (!int.TryParse(code, out num))
                                throw new Exception(string.Format(Resources.CardGenerator_WrongCardSeedFormat, code));
                            code = LOTBarCodC39(num);
                            break;
                        default:
                            throw new Exception(string.Format(Resources.CardGenerator_Generate_UnknownAlgorithm, cardGenerrateAlgorithm));
                    }
                    n = db.GetTable<Card>().Where(_ => _.Code == code).Count();
                }
            }

            // Fails when all ten candidates already existed or the last code is empty.
            if (string.IsNullOrEmpty(code) || n > 0) throw new Exception(Resources.CardGenerator_ErrorGeneratingUniqueCode);

            return code;
        }

        public static string StoregeLockalHashKey = "LockalHashData.Key";
        private static byte[] _localHashData = null;
        private static readonly object _hashSyncRoot = new object();
        /// <summary>
        /// Loads the key on first use and keeps it in a static field; the lock keeps concurrent
        /// first calls from loading it twice.
        /// </summary>
        private static byte[] GetLockalHashData()
        {
            lock (_hashSyncRoot)
            {
                return (_localHashData ?? (_localHashData = StorageAccessor<Belvinix.Core.Data.Model.Misc.StorageBase<object>, object>.GetValue<byte[]>(StoregeLockalHashKey, GetCardHashKey())));
            }
        }

        /// <summary>
        /// Returns digits 0 to 9 in random order, one per byte; slots start at 200, which no digit
        /// equals, so Contains sees only digits placed so far, and positions 0 to 8 never get their
        /// own index.
        /// </summary>
        public static byte[] GetCardHashKey()
        {
            RandomNumberGenerator rand = RandomNumberGenerator.Create();
            byte[] m = new byte[10];
            for (int i = 0; i < 10; i++)
            {
                m[i] = 200;
            }
            for (int i = 0; i < 10; i++)
            {
                // At the last slot the one unused digit is either 9, placed here directly since
                // the r == i rule would reject it forever, or another digit the loop then finds.
                if (i == 9 && !m.Contains<Byte>(9))
                {
                    m[9] = 9;
                    break;
                }
                byte r = NextDigit(rand);
                while (r == i || m.Contains<Byte>(r))
                    r = NextDigit(rand);
                m[i] = r;
            }
            return m;
        }

        /// <summary>
        /// Discards bytes 250 to 255 so the 250 accepted values map evenly onto ten digits, 25
        /// each.
        /// </summary>
        private static byte NextDigit(RandomNumberGenerator rand)
        {
            byte[] buf = new byte[1];
            do
            {
                rand.GetBytes(buf);
            } while (buf[0] >= 250);
            return (byte)(buf[0] % 10);
        }

        public static string GetDeckHashCode(CardMediaType mt, String code, byte[] cardHashData)
        {
            return DeckHashCodeInternal(code, mt.CodePrefix, mt.CodeLength, cardHashData, mt.Name);
        }

        /// <summary>
        /// Возвращает хэш-код колоды на последовательность префикс + cardSeed + хэш-код колоды,
        /// дополненной до требуемой длины
        /// </summary>
        private static string DeckHashCodeInternal(string code, string codePrefix, int length, byte[] cardHashData, string mediaName)
        {

            // Callers pass the body without prefix; body and prefix together must fill the target
            // length exactly.
            if (code.Length + codePrefix.Length != length)
                throw new InvalidOperationException(String.Format("Длф формирования хэша с префиксом, длинна требуемого кода ({0}), должна быть равна сумме длинн префикса {1}({2}) и тела {3}{4}", length, codePrefix, codePrefix.Length, code, (code).Length));

            StringBuilder s = new StringBuilder();

            int lengthOfSecretKy = cardHashData.Length;

            int deckLen = (code).Length;

            if (deckLen <= 0) throw new InvalidOperationException("Отрицательная длинна кода карты для типа " + mediaName);

            byte[] revCard = new byte[deckLen];
            int sum = 0;

            // Digits are read from the right and weighted 2, 1, 2, ... For body "123": revCard is
            // 3, 2, 1 and sum = 6 + 2 + 2 = 10, so var is 0.
            for (int i = 0; i < deckLen; i++)
            {
                revCard[i] = byte.Parse((code)[(code).Length - i - 1].ToString());
                sum += revCard[i] * (2 - (i % 2));
            }

            byte var = (byte)(sum % 10);

            for (int i = 0; i < deckLen; i++)
            {
                // Each reversed digit is shifted by the key digit at (var + i) modulo one less
                // than the key length, keeping reversed order. With key digits 5, 7, 2 first and
                // var 0, body "123" gives 893, and prefix "9" yields "9893".
                byte t = (byte)((revCard[i] + cardHashData[((var + i) % (lengthOfSecretKy - 1))]) % 10);
                s.Append(t);
            }

            code = s.ToString();
            code = codePrefix + code;
            return code;
        }

        public static string Get2Of5WithCheck(string code)
        {
            // A leading zero makes the length odd, so adding the check digit gives an even count
            // of digits.
            if (code.Length % 2 == 0) code = "0" + code;
            int sum = 0;
            bool inc = true;
            // Weights alternate 3, 1, 3 from the rightmost digit; the check digit brings the
            // weighted total to a multiple of ten. For "123": 9 + 2 + 3 = 14, check 6, result
            // "1236".
            for (int i = code.Length - 1; i >= 0; i--)
            {
                int tmp = int.Parse(code[i].ToString());
                sum += (inc ? 3 : 1) * tmp;
                inc = !inc;
            }
            int res = 10 - sum % 10;
            if (res == 10) res = 0;
            code += res;
            return code;
        }

        const string key = "YJKRSTHUEFG/+W01.$3IXZ5O76M428ABCDN-VL9PQ";
        /// <summary>
        /// Writes num in base key.Length as five symbols, most significant first, so 0 gives key[0]
        /// five times and higher places beyond five are dropped.
        /// </summary>
        static string LOTBarCodC39(int num)
        {
            int len = key.Length;
            string BarCod = "";
            for (int i = 0; i < 5; i++)
            {
                int id = num % len;
                BarCod = key[id] + BarCod;
                num = num / len;
            }
            return BarCod;
        }
    }


}
