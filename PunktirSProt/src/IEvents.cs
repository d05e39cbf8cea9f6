using System;

namespace PunktirSProt
{
	/// <summary>
	/// События драйвера протокола для ядра
	/// </summary>
	public interface IEvents
	{
		void OnEvent(int ADevSDN, int AMsgID, DateTime ADateTime, double ADistance = -1, double ACoreDistance = -1,
			int APerimeterState = -1);

		void OnState(int ADevSDN, int AState);

		void ClearPerimeterState(int ADevSDN);
	}
}
