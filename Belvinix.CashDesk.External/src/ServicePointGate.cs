namespace Belvinix.CashDesk.External
{
    /// <summary>
    /// Режим регистрации карт точки обслуживания: значение параметра registerCard кассира (Cashier)
    /// </summary>
    public static class ServicePointGate
    {
        /// <summary> Вход: новые карты регистрируются при продаже</summary>
        public const int IN = 1;
    }
}
