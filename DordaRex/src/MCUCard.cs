/*
 * Card data passed with a pass: McuCard holds a code that cannot be changed after construction,
 * and CardWithLocker adds a public, replaceable array of locker records.
 */
namespace DordaRex
{
    public class McuCard
    {
        public McuCard(string inCardCode)
        {
            CardCode = inCardCode;
        }

        public string CardCode { get; private set; }
    }

    public class CardLockerData
    {
        public string LockerNumber { get; set; }
    }

    public class CardWithLocker : McuCard
    {
        /// <summary>
        /// Stored as passed, without copying or a null check.
        /// </summary>
        public CardLockerData[] LockerData;

        public CardWithLocker(string inCardCode, CardLockerData[] lockerData) 
            : base(inCardCode)
        {
            LockerData = lockerData;
        }
    }
}
