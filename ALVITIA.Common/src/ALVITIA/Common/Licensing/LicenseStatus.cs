namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Состояние лицензии
    /// </summary>
    public enum LicenseStatus
    {
        /// <summary>Лицензия не найдена</summary>
        NoLicense = 0,
        /// <summary>Демонстрационная лицензия</summary>
        Demo = 1,
    }

    /// <summary>
    /// Опции лицензии (битовая маска, значения задаёт ключ)
    /// </summary>
    [System.Flags]
    public enum LicenseOptions
    {
        None = 0,
    }
}
