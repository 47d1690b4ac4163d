using ALVITIA.Common.Caption;

namespace Belvinix.Common.Misc
{
    /// <summary> Тип отправляемого на терминал сообщения </summary>
    public enum MessageType
    {
        /// <summary> Бонус не активирован
        /// sub_message = Время в минутах, показ после: 0 - Прохода, 1 - Окончания. </summary>
        [Caption(typeof(MessageTypeCaptions), "NotActive")]
        NotActive = 0,
        /// <summary>No tariff
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        /// </summary>
        [Caption(typeof(MessageTypeCaptions), "NoTariff")]
        NoTariff = 1,
        /// <summary>Deny Bonus By Tariff
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        /// sub_message = Код и название тарифного плана.
        /// </summary>
        [Caption(typeof(MessageTypeCaptions), "DeniedByTariff")]
        DeniedByTariff = 2,
        /// <summary> Абонемент на 15 минут
        /// Доп. банер: 1
        /// Данные в доп. банере: Бег.строка (настраивается Администратором)
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        /// </summary>
        [Caption(typeof(MessageTypeCaptions), "Abonement15Min")]
        Abonement15Min = 3,
        /// <summary> Абонемент на сегодня
        /// Доп. банер: 1
        /// Данные в доп. банере: Бег.строка (настраивается Администратором)
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания его
        /// нужным форматом
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "AbonementToday")]
        AbonementToday = 4,
        /// <summary> Разовый проход
        /// Доп. банер: 1
        /// Данные в доп. банере: Бег.строка (настраивается Администратором)
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "Abonement")]
        Abonement = 5,
        /// <summary> Разовый проход до
        /// Доп. банер: 1
        /// Данные в доп. банере: Бег.строка (настраивается Администратором)
        /// Время запуска: после декодирования сервисной карты
        /// Т.е. после сканирования чипа и опознания его нужным форматом
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "AbonementLimitedToday")]
        AbonementLimitedToday = 6,
        /// <summary> Разовый проход до времени и банер
        /// Доп. банер: 1
        /// Данные в доп. банере: Бег.строка (настраивается Администратором)
        /// Время запуска: после декодирования сервисной карты
        /// Т.е. после сканирования чипа и опознания его нужным форматом
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "AbonementLimited")]
        AbonementLimited = 7,
        /// <summary> Последняя кнопка до окончания
        /// Доп. банер: нет
        /// sub_message (Пример: 09:45) - время до которого осталось немного
        ///(минут 5-10) действующего разового прохода
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "TicketLastTime")]
        TicketLastTime = 8,
        /// <summary> Кнопка
        /// Доп. банер: 1
        /// Данные в доп. банере: Бег.строка (настраивается Администратором)
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "Ticket")]
        Ticket = 9,
        /// <summary>Перерасход по карточкам
        /// Примечание: срабатывает если карточка заказана, очень маловероятно что
        /// сработает
        /// Доп. банер: нет
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "MoneyOverdraft")]
        MoneyOverdraft = 10,
        /// <summary> Вы внесли на карточку
        /// Доп. банер: нет
        /// Время запуска: во время обработки прохода
        /// Т.е. когда определили какой проход и сделали продажу по карточке
        /// sub_message = сколько денег внесли. В приватном домене передаём
        ///"Новый остаток:USD" - на сколько увеличился остаток карточки.
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "MoneyDeposit")]
        MoneyDeposit = 11,
        /// <summary> С вашей карточки списано Х денег
        /// Доп. банер: 1
        /// Время запуска: во время обработки прохода
        /// Т.е. когда определили какой проход и сделали продажу по карточке
        /// Данные в доп. банере: Бег.строка (настраивается  Администратором)
        /// В сообщении:
        /// Линия 3 = Баланс, карточка XXXXXXXXXXXX Остаток = XXXX
        /// sub_message = сколько денег списали. В приватном домене передаем
        ///"Новый остаток:USD" - сколько осталось на карточке.
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "MoneyPay")]
        MoneyPay = 12,
        /// <summary> Бонус
        /// Доп. банер: 1
        /// Время запуска: во время обработки прохода
        /// Т.е. когда определили какой проход и сделали продажу по карточке
        /// Данные в доп. банере: Текст настраивается администратором
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "BonusPay")]
        BonusPay = 13,
        /// <summary> Бонус и с карточки списали денег
        /// Доп. банер: 1
        /// Время запуска: во время обработки прохода
        /// Т.е. когда определили какой проход и сделали продажу по карточке
        /// Данные в доп. банере: Текст настраивается администратором
        /// В сообщении:
        /// Линия 3 = Баланс, карточка XXXXXXXXXXXX
        /// Остаток = XXXX
        /// sub_message = сколько денег списали. В приватном домене передаем
        ///"Новый остаток:USD" - сколько осталось на карточке.
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "BonusMoneyPay")]
        BonusMoneyPay = 14,
        /// <summary> Оплачено по бронированию, продано Х инвентаря
        /// Доп. банер: 1
        /// Время запуска: во время обработки прохода
        /// Т.е. когда определили какой проход и сделали продажу по карточке
        /// Данные в доп. банере: Текст настраивается администратором
        /// В сообщении:
        /// Линия 3 = Бронирование: сеанс 12 часов. Название фирмы надпись.
        /// sub_message - не используется
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingPay")]
        BookingPay = 15,
        /// <summary> Нет требуемого оборудования
        /// Доп. банер: 1
        /// Время запуска: после валидирования
        /// Т.е. после сканирования чипа и опознания егонужным форматом
        /// Данные в доп. банере: Текст настраивается администратором:
        /// Например: ОБРАТИТЕСЬ к
        /// ПЕРСОНАЛУ!!!
        ///</summary>
        [Caption(typeof(MessageTypeCaptions), "NoFacility")]
        NoFacility = 16,
        /// <summary>Подтврерждение прохода по Default по Deny</summary>
        [Caption(typeof(MessageTypeCaptions), "DefaultDeny")]
        DefaultDeny = 17,
        /// <summary>Подтврерждение прохода по Default по Granted</summary>
        [Caption(typeof(MessageTypeCaptions), "DefaultAccess")]
        DefaultAccess = 18,
        /// <summary>
        /// Не хватило записей для проверки карточки
        /// </summary>
        [Caption(typeof(MessageTypeCaptions), "NoCard")]
        NoCard = 19,
        /// <summary>Не достаточно денег</summary>
        [Caption(typeof(MessageTypeCaptions), "NotEnoughMoney")]
        NotEnoughMoney = 20,
        /// <summary>
        /// Подсообщение, что средства неприкосновенного запаса сняты
        /// </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoDepositSubMessage")]
        InfoDepositSubMessage = 21,
        /// <summary> Не закончилось время в зоне </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoInZoneSubMessage1")]
        InfoInZoneSubMessage1 = 22,
        /// <summary> Истекло время в зоне </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoInZoneSubMessage2")]
        InfoInZoneSubMessage2 = 23,
        /// <summary>
        /// Информационное сообщение
        /// </summary>
        [Caption(typeof(MessageTypeCaptions), "Info")]
        Info = 24,
        /// <summary>Бронь отклонена по тарифу</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingTariffDeny")]
        BookingTariffDeny = 25,
        /// <summary>Вы пришли до начала, ждите...</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingNotInTime1")]
        BookingNotInTime1 = 26,
        /// <summary>Ваше время уже прошло</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingNotInTime2")]
        BookingNotInTime2 = 27,
        /// <summary> Нет бронирования </summary>
        [Caption(typeof(MessageTypeCaptions), "NoBooking")]
        NoBooking = 28,
        /// <summary> Не подходит для данного занятия </summary>
        [Caption(typeof(MessageTypeCaptions), "NoGoodForActivity")]
        NoGoodForActivity = 29,
        /// <summary> Вы находитесь не в той зоне </summary>
        [Caption(typeof(MessageTypeCaptions), "WrongPlaceForActivity")]
        WrongPlaceForActivity = 30,
        /// <summary> Нет занятия </summary>
        [Caption(typeof(MessageTypeCaptions), "NoActivity")]
        NoActivity = 31,

        /// <summary> Прооверка не подходящих занятий в бронировании </summary>
        [Caption(typeof(MessageTypeCaptions), "BookingWrongActivity")]
        BookingWrongActivity = 32,

        /// <summary> Проверка не подходящего инвентаря в бронировании </summary>
        [Caption(typeof(MessageTypeCaptions), "BookingWrongGood")]
        BookingWrongGood = 33,

        /// <summary> Прооверка на неверный статус бронирования </summary>
        [Caption(typeof(MessageTypeCaptions), "WrongBookingStatus")]
        WrongBookingStatus = 34,

        /// <summary> Клиент уже в зоне </summary>
        [Caption(typeof(MessageTypeCaptions), "AlreadyInZone")]
        AlreadyInZone = 35,
        /// <summary> не определён </summary>
        Undefined = int.MinValue,
        /// <summary> Клиент не зарегистрирован в зоне </summary>
        [Caption(typeof(MessageTypeCaptions), "NotInZone")]
        NotInZone = Undefined + 1,
        /// <summary>Скан брони. Платная зона с предоплатой по брони.</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingPayFromToday")]
        BookingPayFromToday = Undefined + 2,
        /// <summary>Скан брони. Платная зона с предоплатой по брони.</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingPayFrom")]
        BookingPayFrom = Undefined + 3,
        /// <summary>Скан брони. Платная зона с предоплатой по брони.</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingPayPeriodToday")]
        BookingPayPeriodToday = Undefined + 4,
        /// <summary>Скан брони. Платная зона с предоплатой по брони.</summary>
        [Caption(typeof(MessageTypeCaptions), "BookingPayPeriod")]
        BookingPayPeriod = Undefined + 5,
        /// <summary> Длительность посещения </summary>
        [Caption(typeof(MessageTypeCaptions), "VisitDuration")]
        VisitDuration = Undefined + 6,
        /// <summary> Платная зона без предиката </summary>
        [Caption(typeof(MessageTypeCaptions), "PaidZoneWithoutPredicate")]
        PaidZoneWithoutPredicate = Undefined + 7,

        /// <summary> Ваше время заказано на X минут. </summary>
        [Caption(typeof(MessageTypeCaptions), "ZoneEnterLeftMore")]
        ZoneEnterLeftMore = Undefined + 8,
        /// <summary> Ваше время заказано только на X минут. </summary>
        [Caption(typeof(MessageTypeCaptions), "ZoneEnterLeft")]
        ZoneEnterLeft = Undefined + 9,
        /// <summary> У вас осталось  X  минут. </summary>
        [Caption(typeof(MessageTypeCaptions), "ZoneExitLeftMore")]
        ZoneExitLeftMore = Undefined + 10,
        /// <summary> Ваше время заказано на X минут. У вас осталась только одна минута </summary>
        [Caption(typeof(MessageTypeCaptions), "ZoneExitLeft")]
        ZoneExitLeft = Undefined + 11,
        /// <summary> Ваше время оплачено на X минут. </summary>
        [Caption(typeof(MessageTypeCaptions), "AttendantPass")]
        AttendantPass = Undefined + 12,
        /// <summary> Это запрет на выход с карты. </summary>
        [Caption(typeof(MessageTypeCaptions), "ZoneDeposit")]
        ZoneDeposit = Undefined + 13,
        /// <summary> Нельзя закрывать счета. Остаток на карте А руб </summary>
        [Caption(typeof(MessageTypeCaptions), "CantCloseAccountTooMuchMoney")]
        CantCloseAccountTooMuchMoney = Undefined + 14,
        /// <summary> Проблемы с лицензией. </summary>
        [Caption(typeof(MessageTypeCaptions), "SoftwareLicenseError")]
        SoftwareLicenseError = Undefined + 15,
        /// <summary> Недостаточно локальных пропусков. </summary>
        [Caption(typeof(MessageTypeCaptions), "SoftwareLicenseNotEnoughPasses")]
        SoftwareLicenseNotEnoughPasses = Undefined + 16,
        /// <summary>Баланс</summary>
        [Caption(typeof(MessageTypeCaptions), "InfoTerminalBalance")]
        InfoTerminalBalance = Undefined + 17,
        /// <summary> {0} Шкафчик времени </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoTerminalLockerNumber")]
        InfoTerminalLockerNumber = Undefined + 18,
        /// <summary> {0} Бронь - {1} занятие; {2} - инвентарь </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoTerminalBookingName")]
        InfoTerminalBookingName = Undefined + 19,
        /// <summary> Время брони </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoTerminalBookingTimes")]
        InfoTerminalBookingTimes = Undefined + 20,
        /// <summary> В долг на сумму: </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoTerminalUpPay")]
        InfoTerminalUpPay = Undefined + 21,
        /// <summary> Зона(дата и время оплаты). Сумма оплаты </summary>
        [Caption(typeof(MessageTypeCaptions), "InfoTerminalZoneInfo")]
        InfoTerminalZoneInfo = Undefined + 22,
        /// <summary> слайд 25 Начало останова времени (пытаются после начала входить в зону)</summary>
        [Caption(typeof(MessageTypeCaptions), "BeginClientTimeStop")]
        BeginClientTimeStop = Undefined + 23,
        /// <summary> слайд 26 Конец останова времени</summary>
        [Caption(typeof(MessageTypeCaptions), "EndClientTimeStop")]
        EndClientTimeStop = Undefined + 24,
        /// <summary> слайд 27 нет останова по времени</summary>
        [Caption(typeof(MessageTypeCaptions), "NoTimeStopBegin")]
        NoTimeStopBegin = Undefined + 25,
        // имена, под которыми MessageHelper берёт эти сообщения
        [Caption(typeof(MessageTypeCaptions), "NotActive")]
        InActMessage = NotActive,
        [Caption(typeof(MessageTypeCaptions), "DeniedByTariff")]
        DeniedByTariif = DeniedByTariff,
        [Caption(typeof(MessageTypeCaptions), "NoFacility")]
        NoFacilityForServicePoint = NoFacility,
        [Caption(typeof(MessageTypeCaptions), "BookingNotInTime1")]
        BookingNotInTime = BookingNotInTime1,
        [Caption(typeof(MessageTypeCaptions), "BookingNotInTime2")]
        BookingNotIntTimeFrom = BookingNotInTime2,
        [Caption(typeof(MessageTypeCaptions), "WrongPlaceForActivity")]
        WrongForActivity = WrongPlaceForActivity
    }
}
