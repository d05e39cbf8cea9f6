/*
 * Models the configured ЦП-С units and perimeters and runs polling for each unit through
 * TCommunicates. Every 200 ms, a timer thread compares each unit's latest answer with the previous
 * one and reports changes through IEvents. Configuration goes AddPanel, then AddElement, then
 * AddElementToPerimeter, since each looks up what the earlier call added; all of it comes before
 * Restore. Restore sorts the perimeter sensors and starts polling and the timer, and Wait stops
 * both and forgets the last answers. FLock serialises the timer handler with ClearAll, Restore,
 * Wait, SetDate and Command.
 */
using System;
using System.Linq;
using System.Threading;
using PunktirSCommon;

namespace PunktirSProt
{
	/// <summary>
	/// Драйвер протокола: модель ЦП-С и периметров, опрос и разбор ответов
	/// </summary>
	public class TPunktirSProtDrv
	{
		/// <summary>
		/// Период разбора ответов ЦП-С, мс
		/// </summary>
		private const int TimerInterval = 200;
		private readonly IEvents FEvents;
		private readonly TCUPList FCUPList = new TCUPList();
		private readonly TPerimeterList FPerimeterList;
		private readonly TCommunicates FCommunicates = new TCommunicates();
		/// <summary>
		/// Created with no due time, so it does not fire until Restore calls Change.
		/// </summary>
		private readonly Timer FTimer;
		private readonly object FLock = new object();
		private bool FIsStarted;

		public TPunktirSProtDrv(IEvents AEvents)
		{
			FEvents = AEvents;
			FPerimeterList = new TPerimeterList(AEvents);
			FTimer = new Timer(OnTimer);
		}

		public void AddPanel(int ASDN, string ALogin, string APassword, string AHardwareType, string AIPAddress, bool ABSS,
			string AIPAddressBSS, bool AWriteLog, string ACUPKey, bool ACircle, int ASlaveCUP, int AQueryTimeout,
			bool AShowWarnings)
		{
			FCUPList.Add(new TCUP(ASDN, ALogin, APassword, AHardwareType, AIPAddress, ABSS, AIPAddressBSS, AWriteLog,
				ACUPKey, ACircle, ASlaveCUP, AQueryTimeout, AShowWarnings));
		}

		public void AddElement(int ACUPSDN, int ADevType, int ASDN, int AAddress, bool AIsArmed, int ALIPSecondLineAddr)
		{
			// Elements for an unknown ЦП-С SDN are dropped without notice, so the panel must be
			// added first.
			TCUP CUP = FCUPList.GetCUPBySDN(ACUPSDN);
			// Sensors are kept apart because AddElementToPerimeter searches only SensorList.
			if (CUP != null)
				(ADevType == 6 ? CUP.SensorList : CUP.ElementList).Add(
					new TElement(ASDN, ADevType, AAddress, AIsArmed, ALIPSecondLineAddr));
		}

		/// <summary>
		/// Добавить датчик в периметр, периметр создаётся при первом датчике
		/// </summary>
		public void AddElementToPerimeter(int APerimeterSDN, int ASensorSDN, int ANumber, bool AIsArmed, float ADistance)
		{
			// Searches the sensors of every unit by SDN; a sensor not yet added with AddElement is
			// ignored.
			TElement Sensor = FCUPList.SelectMany(CUP => CUP.SensorList).FirstOrDefault(Element => Element.SDN == ASensorSDN);
			if (Sensor == null)
				return;
			// The first call for a perimeter SDN creates the perimeter with that call's AIsArmed.
			// Later calls for the same perimeter do not use their AIsArmed.
			TPerimeter Perimeter = FPerimeterList.GetPerimeterBySDN(APerimeterSDN);
			if (Perimeter == null)
			{
				Perimeter = new TPerimeter(FEvents, APerimeterSDN, AIsArmed);
				FPerimeterList.Add(Perimeter);
			}
			Perimeter.Add(new TSensor(Sensor, ANumber, ADistance));
		}

		public void ClearAll()
		{
			lock (FLock)
			{
				// The lock keeps OnTimer from iterating FCUPList while it is being cleared.
				FCUPList.Clear();
				FPerimeterList.Clear();
			}
		}

		public void Restore()
		{
			lock (FLock)
			{
				FPerimeterList.SortSensors();
				FCommunicates.Start(FCUPList);
				FIsStarted = true;
			}
			// The first tick runs at once, then every 200 ms. FIsStarted is already true by then,
			// so the handler does not return early.
			FTimer.Change(0, TimerInterval);
		}

		public void Wait()
		{
			// The timer is stopped before the lock is taken. A tick already waiting on the lock
			// then finds FIsStarted false and returns.
			FTimer.Change(Timeout.Infinite, Timeout.Infinite);
			lock (FLock)
			{
				FIsStarted = false;
				FCommunicates.Stop();
				for (int i = 0; i < FCUPList.Count; ++i)
				{
					// Clearing these makes the first answer after the next Restore count as first,
					// so every state is sent again.
					FCUPList[i].LastAnswer = null;
					FCUPList[i].IsLost = false;
				}
			}
		}

		public void SetDate()
		{
			// Each unit sends its clock on its next exchange, not at this moment.
			lock (FLock)
				for (int i = 0; i < FCommunicates.Count; ++i)
					FCommunicates[i].SetDate();
		}

		/// <summary>
		/// Лицензия: опрос только если разрешено не меньше ЦП-С, чем их в конфигурации
		/// </summary>
		public void SetLimit(int ACount)
		{
			// All or nothing: with 3 units configured and a limit of 2, polling stops for every
			// unit, not just one.
			FCommunicates.IsLicensed = ACount >= FCUPList.Count;
		}

		public void Command(int ACUPSDN, int ADevSDN, int ADevType, int AActionCode, DateTime ADateTime)
		{
			lock (FLock)
				if (ADevType == 13)
				{
					if (AActionCode == (int)TCommandType.Arm)
						FEvents.ClearPerimeterState(ADevSDN);
					FPerimeterList.Command(ADevSDN, AActionCode, ADateTime);
				}
				else if (ADevType == 32 && (AActionCode == (int)TCommandType.Arm || AActionCode == (int)TCommandType.Disarm))
				{
					TCUP CUP = FCUPList.GetCUPBySDN(ACUPSDN);
					// The match needs both the SDN and type 32 within the given unit, so the same
					// SDN under another unit is not matched.
					TElement Element = CUP == null ? null : CUP.ElementList.Find(E => E.SDN == ADevSDN && E.DevType == 32);
					if (Element != null)
					{
						Element.IsArmed = AActionCode == (int)TCommandType.Arm;
						FEvents.OnEvent(ADevSDN, Element.IsArmed ? 3 : 4, ADateTime);
					}
				}
		}

		/// <summary>
		/// Состояние элемента в ответе: вход МВ-С (LIP), не переданный по своему адресу, берёт
		/// состояние адреса второй линии
		/// </summary>
		private static int GetElementState(TAnswer AAnswer, TElement AElement)
		{
			int State = AAnswer.GetState(AElement.DevType, AElement.Address);
			if (State < 0 && AElement.SecondLineAddr != -1)
				State = AAnswer.GetState(AElement.DevType, AElement.SecondLineAddr);
			return State;
		}

		/// <summary>
		/// Разбор ответов ЦП-С
		/// </summary>
		private void OnTimer(object AState)
		{
			lock (FLock)
			{
				// A tick queued before Wait returns here rather than reporting on stopped polling.
				if (!FIsStarted)
					return;
				for (int i = 0; i < FCUPList.Count; ++i)
				{
					TCUP CUP = FCUPList[i];
					TAnswer Answer = FCommunicates.GetCUPAnswer(CUP.SDN);
					if (Answer == null)
					{
						// Потеря связи: сообщается один раз
						if (CUP.IsLost)
							continue;
						// LastAnswer is cleared so that the next answer counts as first. Every
						// element of the unit, and the unit itself, go to the Connection state.
						CUP.IsLost = true;
						CUP.LastAnswer = null;
						foreach (TElement Element in CUP.SensorList.Concat(CUP.ElementList))
						{
							Element.State = (int)TState.Connection;
							FEvents.OnState(Element.SDN, Element.State);
						}
						FEvents.OnState(CUP.SDN, (int)TState.Connection);
						FPerimeterList.ResetAllPerimetersByCUPSDN(CUP);
						continue;
					}

					// Первый ответ после появления связи передаёт все состояния, датчики периметров - без сообщений
					bool IsFirst = CUP.LastAnswer == null;
					CUP.IsLost = false;
					if (IsFirst)
						FEvents.OnState(CUP.SDN, (int)TState.Normal);
					foreach (TElement Element in CUP.SensorList.Concat(CUP.ElementList))
					{
						int State = GetElementState(Answer, Element);
						// Elements the answer omits are skipped and keep their old State. After
						// the first answer, unchanged states are skipped too. Example: a sensor at
						// 1 in both answers gives no event, while 1 then 4 gives OnState 4. An
						// element missing from the previous answer compares against -1, so it is
						// reported.
						if (State < 0 || !IsFirst && State == GetElementState(CUP.LastAnswer, Element))
							continue;
						Element.State = State;
						FEvents.OnState(Element.SDN, State);
						// Only sensors that belong to armed perimeters reach the perimeter logic,
						// timed at this tick rather than by the ЦП-С.
						if (Element.DevType == 6 && FPerimeterList.IsPerimeterArmed(Element.SDN))
							FPerimeterList.NewState(Element.SDN, State, DateTime.Now, -1, !IsFirst);
					}
					// Stored only after the loop, so that every element is compared against the
					// same previous answer.
					CUP.LastAnswer = Answer;
					// Runs only after all states of the first answer have been written to the
					// elements.
					if (IsFirst)
						FPerimeterList.Reload();
				}
			}
		}
	}
}
