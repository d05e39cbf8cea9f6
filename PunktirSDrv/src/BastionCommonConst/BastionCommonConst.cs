namespace BastionCommonConst
{
    //Константы состояний БД
    internal static class TBastionDevStates
    {
        /// <summary>
        /// Zero is also the default of an uninitialised int, so a state that was never set reads as
        /// unknown.
        /// </summary>
        public const int pstUnknown = 0;                //Неизвестен
        public const int pstNormal = 1;                 //Норма
        public const int pstNot = 2;                    //Нет
        public const int pstNotActive = 3;              //Не активен
        public const int pstAlarm = 4;                  //Тревога
        public const int pstTrouble = 5;                //Неисправность
        public const int pstAlarmIn = 6;                //Тревога вход
        /// <summary>
        /// pstOpen and pstOpened carry the same description but are separate codes, so code that
        /// handles one does not handle the other.
        /// </summary>
        public const int pstAlarmOut = 7;               //Тревога выход
        /// <summary>
        /// Each code is stored and compared as a plain int, so renumbering any value changes what
        /// stored or exchanged states mean.
        /// </summary>
        public const int pstAlarmInLimit = 8;           //Тревога вход по уставке
        public const int pstAlarmOutLimit = 9;          //Тревога выход по уставке
        public const int pstCrack = 10;                 //Взрыв
        public const int pstCrackLimit = 11;            //Взрыв по уставке
        /// <summary>
        /// Each "Limit" code is the "by setpoint" form of the code before it, so the two are
        /// distinct states.
        /// </summary>
        public const int pstIn = 12;                    //Вход
        public const int pstInLimit = 13;               //Вход по уставке
        public const int pstNormLimit = 14;             //Норма по уставке
        public const int pstNotLimit = 15;
        public const int pstNotLockLimit = 16;          //Не блокируется по уставке
        public const int pstOpen = 17;                  //Открыта
        public const int pstOpened = 18;                //Открыта
        public const int pstOpenLimit = 19;             //Открыта по уставке
        public const int pstOut = 20;                   //Выход
        public const int pstOutLimit = 21;

        /// <summary>
        /// Trouble codes are split by direction: 22 and 23 mean switched on, 24 and 25 mean
        /// switched off.
        /// </summary>
        public const int pstTroubleClose = 22;          //Неиспр-ть вкл
        public const int pstTroubleCloseLimit= 23;      //Неиспр-ть вкл по уставке
        public const int pstTroubleOpen = 24;           //Неиспр-ть выкл
        public const int pstTroubleOpenLimit = 25;      //Неиспр-ть выкл по уставке

        public const int pstAlarmOpenHalf = 26;         //Тревога открыта наполовину
        public const int pstAlarmOpenHalfLimit = 27;    //Тревога открыта наполовину по уставке
        public const int pstAlarmNotLock = 28;          //Тревога не заблокирован

        public const int pstOpenHalf = 29;              //Открыта наполовину
        public const int pstOpenHalfLimit = 30;         //Открыта наполовину по уставке

        public const int pstOn = 31;
        public const int pstOff = 32;

        public const int pstNotReady = 33;              //Не готов

        public const int pstActive = 34;                //Активен
        public const int pstLock = 35;                  //Заблокирован
        public const int pstNotLock = 36;               //Не заблокирован


        /// <summary>
        /// These two codes serve DacsSysDevice bindings, for forced control and for its release.
        /// </summary>
        public const int pstInForce = 37;               //Управление насильственное (используется для привязок DacsSysDevice)
        public const int pstOutForce = 38;              //Отказ от насильственного управления (используется для привязок DacsSysDevice)

        // Доп константы состояний (прямого применения исмпользоваться не должны,
        // отображение должно обрабатываться согласно pstTroubleClose и pstTroubleOpen)
        public const int pstAlarmTrouble = 39;          //используется для совместимости. Драйверы отправляют это состояния, если оно пришло от КП и нет обработчика.
        /// <summary>
        /// Like 39 and 41, this is a pass-through for controller states that have no handler, and
        /// per the note above it is displayed by the pstTroubleClose and pstTroubleOpen rules.
        /// </summary>
        public const int pstEntry = 40;                 //используется для совместимости. Драйверы отправляют это состояния, если оно пришло от КП и нет обработчика.
        public const int pstRecord = 41;                //используется для совместимости. Драйверы отправляют это состояния, если оно пришло от КП и нет обработчика.

        /// <summary>
        /// Codes 42 to 47 name both orderings of each pair, so for example 42 and 43 are different
        /// values.
        /// </summary>
        public const int pstLockedNormal = 42;
        public const int pstNormalLocked = 43;
        public const int pstOpenNormal = 44;
        public const int pstNormalOpen = 45;
        public const int pstOpenLocked = 46;
        public const int pstLockedOpen = 47;
        public const int pstHalfArmed = 48;             //Частично на охране
        public const int pstPreAlarm  = 49;             //Первич. тревога
    }

    internal static class TBastionDevTypes
    {
        /// <summary>
        /// tpSystem, tpUser and tpDriverDevice all equal 0, so a switch or lookup on the type
        /// cannot tell them apart, and only one case label for 0 is allowed.
        /// </summary>
        public const int tpSystem = 0;                       	//Система
        public const int tpUser = 0;								//пользователь

        public const int tpDriverDevice = 0;                       	//Устройство драйвера

        public const int tpCamera = 1;								//КТВ
        public const int tpMCam = 2;								//УСВА
        public const int tpDoor = 3;								//Дверь
        public const int tpGate = 4;								//Шлагбаум
        public const int tpCU = 5;									//УУ
        public const int tpAlarmInput = 6;							//ТС
        public const int tpDetMet = 7;								//ТВМ
        public const int tpFlame = 8;								//ТВП
        public const int tpKey = 9;									//Кнопка автомат. пуска
        public const int tpOut = 10;								//Выход
        /// <summary>
        /// tpPlan and tpMap share the value 11 and both stand for the screen form.
        /// </summary>
        public const int tpPlan = 11;							    //Экранная форма
        public const int tpMap = 11;								//Экранная форма /Плана
        public const int tpZone = 12;								//Зона
        public const int tpPart = 13;								//Раздел
        public const int tpAdrSmoke = 14;							//АИД
        public const int tpAdrHeat = 15;							//АМТ
        public const int tpAdrFireKey = 16;							//АКн
        public const int tpAdrSubZone = 17;
        public const int tpFireGroup = 18;							//Группа ПОПС
        public const int tpReader = 19;								//Считыватель
        public const int tpKeyboard = 20;							//Снять/взять
        public const int tpAlarmZone24h = 21;						//Адресный охранный шлейф
        public const int tpTurnstation = 22;						//Турникет
        public const int tpMonitorModule = 23;						//Монит. модуль
        public const int tpControlModule = 24;						//Выход. модуль
        public const int tpGateway = 25;							//Gateway
        public const int tpServer = 26;								//Сервер
        public const int tpPartsGroup = 27;							//Группа разделов
        public const int tpElsysMBNet = 28;							//Сеть Элсис
        public const int tpOper = 29;								//Операторский терминал
        public const int tpPanelUser = 30;							//Пользователь ОП
        public const int tpLocalPart = 31;							//Под-зона
        public const int tpAddressDevice = 32;						//Адресное устройство
        public const int tpRROP = 33;								//Радио-расширитель
        public const int tpGlobalPart = 34;							//Охранный раздел
        public const int tpBRoute = 35;								//Маршрут доступа
        public const int tpBCheckpoint = 36;						//Проход
        public const int tpVirtual1 = 37;							//Виртуальный раздел серверов 1
        public const int tpVirtual2 = 38;							//Виртуальный раздел серверов 2
        public const int tpVirtual3 = 39;							//Виртуальный раздел серверов 3
        public const int tpElsysMBESubNet = 40;						//Подсеть ЭЛСИС-МБЭ
        public const int tpElsysMBEDevice = 41;						//Устройство ЭЛСИС-МБЭ
        public const int tpSerialPort = 42;							//serial порт
        public const int tpGroup = 43;								//группа
        public const int tpCUEsa = 44;								//УУ ЭСА_ПТ
        public const int tpCUMesa = 45;								//УУ МЭСА
        public const int tpScript = 46;
        public const int tpOPSGroup = 47;							//Указатель группы пожаротушения
        public const int tpLamp = 48;								//Лампа
        /// <summary>
        /// 255 sits outside the contiguous range 0 to 48, so range checks on type codes must treat
        /// it separately.
        /// </summary>
        public const int tpEmpty = 255;
    }
}
