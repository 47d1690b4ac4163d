/*
 * Plain card record with public fields. Inheriting WithToString gives it a generated ToString that
 * prints "CardInfo:" and then each public field as name=value, in the order reflection returns
 * them.
 */
namespace HttpService.Contracts
{
    public class CardInfo : WithToString<CardInfo>
    {
        public int Account;
        public int Bonus;
        public bool Deleted;
        public int DiscLimit;
        public int Discount;
        public string DopInfo;
        public string Holder;
        public bool Locked;
        public string PrnMessage;
        public string ScrMessage;
        public int Seize;
        public int Sum2;
        public int Sum3;
        public int Sum4;
        public int Sum5;
        public int Sum6;
        public int Sum7;
        public int Sum8;
        public int Summa;
        public string WhyLock;
        public string Card;
        public string Email;
    }
}
