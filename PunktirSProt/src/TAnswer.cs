using System.Collections.Generic;

namespace PunktirSProt
{
	/// <summary>
	/// Ответ ЦП-С: состояния элементов по типу и адресу
	/// </summary>
	public class TAnswer
	{
		private readonly Dictionary<(int, int), int> FStates = new Dictionary<(int, int), int>();

		/// <summary>
		/// Строки ответа после "OK": "&lt;DevType&gt; &lt;Address&gt; &lt;State&gt;"
		/// </summary>
		public TAnswer(List<string> ALines)
		{
			for (int i = 0; i < ALines.Count; ++i)
			{
				var Fields = ALines[i].Split(' ');
				FStates[(int.Parse(Fields[0]), int.Parse(Fields[1]))] = int.Parse(Fields[2]);
			}
		}

		/// <summary>
		/// Состояние элемента, -1 - ЦП-С его не передал
		/// </summary>
		public int GetState(int ADevType, int AAddress)
		{
			int State;
			return FStates.TryGetValue((ADevType, AAddress), out State) ? State : -1;
		}
	}
}
