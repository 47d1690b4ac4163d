using System;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Лицензия: состояние и срок действия (без срока — бессрочная)
    /// </summary>
    public class LicenseBase
    {
        public LicenseStatus Status { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
