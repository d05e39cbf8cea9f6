/*
 * Models a perimeter as a list of TSensor entries and turns arm and disarm commands into perimeter
 * events and sensor state changes, which it reports through IEvents. Command checks sensor states
 * and reports malfunctioning sensors through the owning TPerimeterList. It then calls SetIsArmed,
 * which acts only on a real change or on the first update after construction or Reload.
 * GetSensorDistance adds up distances in list order, so it relies on SortSensors having put the
 * sensors in FNumber order.
 */
using System;
using System.Collections.Generic;
using PunktirSCommon;

namespace PunktirSProt
{
	/// <summary>
	/// Класс периметра
	/// </summary>
	public class TPerimeter : List<TSensor>
	{
		private readonly IEvents FEvents;
		public readonly int SDN;
		public bool IsArmed;
		/// <summary>
		/// Makes the next SetIsArmed announce the armed state even when it has not changed; Reload
		/// sets it again.
		/// </summary>
		private bool FIsFirstUpdate = true;

		public TPerimeter(IEvents AEvents, int ASDN, bool AIsArmed)
		{
			FEvents = AEvents;
			SDN = ASDN;
			IsArmed = AIsArmed;
		}

		/// <summary>
		/// Установить состояние датчиков
		/// </summary>
		private void SetSensorState(int AState)
		{
			// Sensors in Malfunction keep that state; all others get AState and are reported one
			// by one.
			for (int i = 0; i < Count; ++i)
				if (this[i].Element.State != (int)TState.Malfunction)
				{
					this[i].Element.State = AState;
					FEvents.OnState(this[i].Element.SDN, this[i].Element.State);
				}
		}

		/// <summary>
		/// Команда на взятие/снятие
		/// </summary>
		private void SetIsArmed(bool AIsArmed, DateTime ADateTime)
		{
			// An empty perimeter ignores arming and keeps FIsFirstUpdate set.
			if (Count > 0)
			if (IsArmed != AIsArmed || FIsFirstUpdate)
			{
				FIsFirstUpdate = false;
				IsArmed = AIsArmed;
				if (IsArmed)
				{
					bool IsNormal = true;
					for (int i = 0; i < Count; ++i)
						if (this[i].Element.State == (int)TState.Malfunction)
						{
							IsNormal = false;
							break;
						}
					// проверить состояние датчиков периметра
					if (IsNormal)
					{
						FEvents.OnEvent(SDN, 3, ADateTime, -1, -1, -1);
						SetSensorState((int)TState.Normal);
					}
					else
					{
						FEvents.OnEvent(SDN, 5, ADateTime, -1, -1, -1);
						SetSensorState((int)TState.Normal);
					}
				}
				else
				{
					FEvents.OnEvent(SDN, 4, ADateTime, -1, -1, -1);
					SetSensorState((int)TState.Alarm);
				}
			}
		}

		/// <summary>
		/// Команда
		/// </summary>
		public void Command(int ACommand, TPerimeterList APerimeterList, DateTime ADateTime)
		{
			TCommandType Command = (TCommandType)ACommand;
			// Any sensor still Empty or Connection blocks the whole command, so IsArmed stays
			// unchanged.
			for (int i = 0; i < Count; ++i)
				if (this[i].Element.State == (int)TState.Empty ||
					this[i].Element.State == (int)TState.Connection)
					return;
			if (Command == TCommandType.Arm)
				for (int i = 0; i < Count; ++i)
				if (this[i].Element.State == (int)TState.Malfunction)
				{
					APerimeterList.NewEvent(this[i].Element.SDN, 7, ADateTime);
					FEvents.OnEvent(this[i].Element.SDN, 7, DateTime.Now, -1, -1, -1);
				}
			SetIsArmed(Command == TCommandType.Arm, ADateTime);
		}

		/// <summary>
		/// Получить относительную дистанцию до датчика
		/// </summary>
		public double GetSensorDistance(int ASDN, out double ACoreDistance)
		{
			double Result = 0;
			double CoreDistance = 0;
			bool IsCore = true;
			ACoreDistance = 0;
			// Example: with distances 10, 20 and 30, asking for the second sensor gives 30 and a
			// ratio of 0.5; an unknown SDN returns the full 60 and a ratio of 1.
			for (int i = 0; i < Count; ++i)
			{
				CoreDistance += this[i].Distance;
				if (IsCore)
					Result += this[i].Distance;
				if (this[i].Element.SDN == ASDN)
					IsCore = false;
			}
			if (CoreDistance > 0)
				ACoreDistance = Result / CoreDistance;
			return Result;
		}

		/// <summary>
		/// Перезагрузка параметров
		/// </summary>
		public void Reload()
		{
			FIsFirstUpdate = true;
			SetIsArmed(IsArmed, DateTime.Now);
		}

		/// <summary>
		/// Сортировка датчиков
		/// </summary>
		public void SortSensors()
		{
			Sort((sensor1, sensor2) => sensor1.FNumber.CompareTo(sensor2.FNumber));
		}

		/// <summary>
		/// Сброс состояния периметра
		/// </summary>
		public void ResetState()
		{
			FEvents.OnState(SDN, (int) TState.Connection);
		}
	}

	/// <summary>
	/// Класс датчика
	/// </summary>
	public class TSensor
	{
		public readonly double FNumber;
		public readonly TElement Element;
		public readonly float Distance;

		public TSensor(TElement AElement, int ANumber, float ADistance)
		{
			Element = AElement;
			Distance = ADistance;
			FNumber = ANumber;
		}
	}
}
