namespace ALVITIA.License.Core
{
    /// <summary>
    /// Состояние лицензии
    /// </summary>
    public enum LifeCycleState
    {
        Created,
        Active,
        Closed
    }
}
