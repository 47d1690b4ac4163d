namespace ALVITIA.License.Core
{
    /// <summary>
    /// Тип значения свойства лицензии
    /// </summary>
    public enum FeatureValueType
    {
        Null,
        String,
        Int,
        Boolean,
        DateTime,
        Decimal
    }
}
