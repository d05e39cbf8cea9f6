using PunktirSCommon;

namespace PunktirSProt
{
	/// <summary>
	/// Элемент ЦП-С: датчик, вход, вход МВ-С (LIP) или выход
	/// </summary>
	public class TElement
	{
		public readonly int SDN;
		public readonly int DevType;
		public readonly int Address;
		public bool IsArmed;
		/// <summary>
		/// Адрес входа МВ-С на второй линии, -1 - нет
		/// </summary>
		public readonly int SecondLineAddr;
		public int State = (int)TState.Empty;

		public TElement(int ASDN, int ADevType, int AAddress, bool AIsArmed, int ASecondLineAddr)
		{
			SDN = ASDN;
			DevType = ADevType;
			Address = AAddress;
			IsArmed = AIsArmed;
			SecondLineAddr = ASecondLineAddr;
		}
	}
}
