/*
 * Holds one ЦП-С's configuration, fixed at construction, together with its sensors, its other
 * elements and its polling bookkeeping. LastAnswer and IsLost are written by
 * TPunktirSProtDrv.OnTimer and reset by its Wait. TCUPList finds a unit by SDN with a linear scan
 * and returns the first match or null. Duplicate SDNs are not rejected, so a later duplicate is
 * never found.
 */
using System.Collections.Generic;

namespace PunktirSProt
{
	/// <summary>
	/// ЦП-С и его настройки
	/// </summary>
	public class TCUP
	{
		public readonly int SDN;
		public readonly string Login;
		public readonly string Password;
		public readonly string HardwareType;
		public readonly string IPAddress;
		/// <summary>
		/// When true, TCommunicate connects to IPAddressBSS, but the request it sends still carries
		/// IPAddress.
		/// </summary>
		public readonly bool BSS;
		public readonly string IPAddressBSS;
		public readonly bool WriteLog;
		public readonly string CUPKey;
		public readonly bool Circle;
		public readonly int SlaveCUP;
		/// <summary>
		/// Poll period in ms; TCommunicate uses 1000 when this is zero or negative.
		/// </summary>
		public readonly int QueryTimeout;
		public readonly bool ShowWarnings;
		/// <summary>
		/// Датчики (тип 6)
		/// </summary>
		public readonly List<TElement> SensorList = new List<TElement>();
		/// <summary>
		/// Остальные элементы: входы, входы МВ-С (LIP), выходы
		/// </summary>
		public readonly List<TElement> ElementList = new List<TElement>();
		/// <summary>
		/// Последний обработанный ответ, null - после потери связи
		/// </summary>
		public TAnswer LastAnswer;
		/// <summary>
		/// Set once loss of connection has been reported, so OnTimer reports it only once until an
		/// answer arrives again.
		/// </summary>
		public bool IsLost;

		public TCUP(int ASDN, string ALogin, string APassword, string AHardwareType, string AIPAddress, bool ABSS,
			string AIPAddressBSS, bool AWriteLog, string ACUPKey, bool ACircle, int ASlaveCUP, int AQueryTimeout,
			bool AShowWarnings)
		{
			SDN = ASDN;
			Login = ALogin;
			Password = APassword;
			HardwareType = AHardwareType;
			IPAddress = AIPAddress;
			BSS = ABSS;
			IPAddressBSS = AIPAddressBSS;
			WriteLog = AWriteLog;
			CUPKey = ACUPKey;
			Circle = ACircle;
			SlaveCUP = ASlaveCUP;
			QueryTimeout = AQueryTimeout;
			ShowWarnings = AShowWarnings;
		}
	}

	/// <summary>
	/// Список ЦП-С
	/// </summary>
	public class TCUPList : List<TCUP>
	{
		public TCUP GetCUPBySDN(int ASDN)
		{
			for (int i = 0; i < Count; ++i)
				if (this[i].SDN == ASDN)
					return this[i];
			return null;
		}
	}
}
