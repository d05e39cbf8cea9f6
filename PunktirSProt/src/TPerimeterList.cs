/*
 * Holds all perimeters and routes device messages and commands to them. NewEvent maps a message id
 * to a sensor state and passes both to NewState. NewState finds the sensor's perimeter, computes
 * the sensor's distance, decides which perimeter events to raise, and then reports the state for
 * that perimeter. Command forwards requests to the perimeter with the matching SDN, and the lookup
 * helpers search every perimeter's sensors by sensor SDN.
 */
using System;
using System.Collections.Generic;
using PunktirSCommon;

namespace PunktirSProt
{
	/// <summary>
	/// Список периметров
	/// </summary>
	public class TPerimeterList : List<TPerimeter>
	{
		private readonly IEvents FEvents;

		public TPerimeterList(IEvents AEvents)
		{
			FEvents = AEvents;
		}

		/// <summary>
		/// Получить периметр
		/// </summary>
		public TPerimeter GetPerimeterBySDN(int ASDN)
		{
			for (int i = 0; i < Count; ++i)
				if (this[i].SDN == ASDN)
					return this[i];
			return null;
		}

		/// <summary>
		/// Новое событие
		/// </summary>
		public void NewEvent(int ADevSDN, int AMsgID, DateTime ADateTime)
		{
			// Any message id not listed below keeps State at Normal and is still passed on with its
			// original id.
			int State = (int)TState.Normal;
			switch (AMsgID)
			{
				case 3:
				case 6:
					State = (int)TState.Normal;
					break;
				case 4:
					State = (int)TState.Alarm;
					break;
				case 7:
					State = (int)TState.Malfunction;
					break;
				case 8:
					State = (int)TState.Reserv;
					break;
				case 9:
					State = (int)TState.SabotageSensor;
					break;
			}
			NewState(ADevSDN, State, ADateTime, AMsgID);
		}

		/// <summary>
		/// Новое состояние
		/// </summary>
		public void NewState(int ADevSDN, int AState, DateTime ADateTime, int AMsgID = -1, bool AIsNeedMessage = true)
		{
			TSensor Sensor;
			TPerimeter Perimeter = GetPerimeterBySensorSDN(ADevSDN, out Sensor);
			if (Perimeter != null && Sensor != null)
			{
				double CoreDistance;
				double Distance = Perimeter.GetSensorDistance(ADevSDN, out CoreDistance);
				// With no id given, the id comes from the state: Normal gives 3, Alarm 4,
				// Malfunction 7, Reserv 8 and SabotageSensor 9. Any other state leaves -1, so no
				// event is raised and only OnState runs.
				if (AMsgID == -1)
					switch ((TState)AState)
					{
						case TState.Normal:
							AMsgID = 3;
							break;
						case TState.Alarm:
							AMsgID = 4;
							break;
						case TState.Malfunction:
							AMsgID = 7;
							break;
						case TState.Reserv:
							AMsgID = 8;
							break;
						case TState.SabotageSensor:
							AMsgID = 9;
							break;
						default:
							break;
					}
				if (AMsgID > -1)
				{
					// When messages are not wanted, any id is raised only if all other sensors in
					// the perimeter are normal.
					if (AIsNeedMessage)
					{
						// Ids 6, 7, 8, 9, 31 and 32 go straight out. Id 3 first raises 12, then
						// raises 3 only once the rest of the perimeter is normal. Any other id,
						// such as 4, raises no event here.
						if (AMsgID == 6 || AMsgID == 7 || AMsgID == 8 || AMsgID == 9 ||
						    AMsgID == 31 || AMsgID == 32)
						{
							FEvents.OnEvent(Perimeter.SDN, AMsgID, ADateTime, Distance, CoreDistance, AState);
						}
						else if (AMsgID == 3)
						{
							FEvents.OnEvent(Perimeter.SDN, 12, ADateTime, Distance, CoreDistance, AState);
							if (IsAllPerimeterNormal(Perimeter, ADevSDN))
								FEvents.OnEvent(Perimeter.SDN, AMsgID, ADateTime, Distance, CoreDistance, AState);
						}
					}
					else
					if (IsAllPerimeterNormal(Perimeter, ADevSDN))
						FEvents.OnEvent(Perimeter.SDN, AMsgID, ADateTime, Distance, CoreDistance, AState);
				}
				// Runs for every sensor that is found, even when no event was raised; a sensor SDN
				// outside all perimeters is ignored entirely.
				FEvents.OnState(Perimeter.SDN, AState);
			}
		}

		/// <summary>
		/// Команда
		/// </summary>
		public void Command(int ADevSDN, int ACommand, DateTime ADateTime)
		{
			TPerimeter Perimeter = GetPerimeterBySDN(ADevSDN);
			if (Perimeter != null)
				Perimeter.Command(ACommand, this, ADateTime);
		}

		/// <summary>
		/// Все ли датчики в периметре в норме
		/// </summary>
		private bool IsAllPerimeterNormal(TPerimeter APerimeter, int ASensorSDN)
		{
			// The sensor given by ASensorSDN is skipped, so only the other sensors decide; an
			// empty perimeter counts as normal.
			for (int i = 0; i < APerimeter.Count; ++i)
				if (APerimeter[i].Element.State != (int)TState.Normal && APerimeter[i].Element.SDN != ASensorSDN)
					return false;
			return true;
		}

		/// <summary>
		/// Получить периметр по SDN датчика
		/// </summary>
		public TPerimeter GetPerimeterBySensorSDN(int ASDN, out TSensor ASensor)
		{
			// Returns the first perimeter holding the SDN; the break leaves only the inner loop,
			// so the outer loop checks Result to stop.
			TPerimeter Result = null;
			ASensor = null;
			for (int i = 0; i < Count; ++i)
			{
				for (int j = 0; j < this[i].Count; ++j)
					if (this[i][j].Element.SDN == ASDN)
					{
						Result = this[i];
						ASensor = this[i][j];
						break;
					}
				if (Result != null)
					break;
			}
			return Result;
		}

		/// <summary>
		/// На охране ли датчик
		/// </summary>
		public bool IsPerimeterArmed(int ASensorSDN)
		{
			// Returns the armed flag of the first perimeter containing the sensor, or false when
			// none does.
			for (int i = 0; i < Count; ++i)
				for (int j = 0; j < this[i].Count; ++j)
					if (this[i][j].Element.SDN == ASensorSDN)
						return this[i].IsArmed;
			return false;
		}

		/// <summary>
		/// Датчик ли в периметре
		/// </summary>
		public bool IsSensorInPerimeter(int ASensorSDN)
		{
			for (int i = 0; i < Count; ++i)
				for (int j = 0; j < this[i].Count; ++j)
					if (this[i][j].Element.SDN == ASensorSDN)
						return true;
			return false;
		}

		/// <summary>
		/// Перезагрузка данных
		/// </summary>
		public void Reload()
		{
			for (int i = 0; i < Count; ++i)
				this[i].Reload();
		}

		/// <summary>
		/// Сортировка датчиков
		/// </summary>
		public void SortSensors()
		{
			for (int i = 0; i < Count; ++i)
				this[i].SortSensors();
		}

		/// <summary>
		/// Сброс состояний периметров прибора
		/// </summary>
		public void ResetAllPerimetersByCUPSDN(TCUP ACUP)
		{
			// A perimeter is reset once for each of the TCUP's sensors it contains, so several
			// such sensors cause repeated Connection reports.
			for (int i = 0; i < ACUP.SensorList.Count; ++i)
			{
				TSensor Sensor;
				TPerimeter Perimeter = GetPerimeterBySensorSDN(ACUP.SensorList[i].SDN, out Sensor);
				if (Perimeter != null)
					Perimeter.ResetState();
			}
		}
	}
}
