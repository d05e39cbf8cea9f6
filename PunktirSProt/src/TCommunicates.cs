/*
 * Keeps one TCommunicate per entry of a TCUPList: Start rebuilds and starts them, Stop stops and
 * empties the list, and GetCUPAnswer finds an answer by SDN.
 */
using System.Collections.Generic;
 
namespace PunktirSProt
{
	public class TCommunicates : List<TCommunicate>
	{
        public bool IsLicensed = true;
		public void Start(TCUPList ACUPList)
		{
			Stop();
			if (IsLicensed)
			{
				// Every object is created before any is started.
				for (int i = 0; i < ACUPList.Count; ++i)
					Add(new TCommunicate(this, ACUPList[i]));
				for (int i = 0; i < Count; ++i)
					this[i].Start();
			}
		}

		public void Stop()
		{
			for (int i = 0; i < Count; ++i)
			{
				this[i].Stop();
				this[i] = null;
			}
			Clear();
		}

		public TAnswer GetCUPAnswer(int ASDN)
		{
			for (int i = 0; i < Count; ++i)
				if (this[i].FCUP.SDN == ASDN)
					return this[i].Answer;
			return null;
		}
	}
}
