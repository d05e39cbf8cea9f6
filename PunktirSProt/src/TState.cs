namespace PunktirSCommon
{
	/// <summary>
	/// Состояния элементов: коды состояний устройств ядра (TBastionDevStates)
	/// </summary>
	public enum TState
	{
		Empty = 0,              //pstUnknown - Неизвестен
		Normal = 1,             //pstNormal - Норма
		Alarm = 4,              //pstAlarm - Тревога
		Malfunction = 5,        //pstTrouble - Неисправность
		Reserv = 3,             //pstNotActive - Не активен
		SabotageSensor = 17,    //pstOpen - Открыта (вскрытие датчика)
		Connection = 33         //pstNotReady - Не готов (нет связи)
	}

	/// <summary>
	/// Коды команд оператора
	/// </summary>
	public enum TCommandType
	{
		Arm = 1,                //Взять на охрану
		Disarm = 2              //Снять с охраны
	}
}
