/*
 * Polls one ЦП-С on a background thread. Each cycle opens a new TCP connection, sends one request
 * line and reads lines until an empty line or end of stream. The parsed answer is stored in
 * Answer, or null on any failure or while the owner is not licensed. Answer is replaced whole each
 * cycle, never changed in place. SetDate only raises a flag that a later exchange consumes. Start
 * must come before Stop, since Stop joins the thread that Start created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using BastionCommonConst;

namespace PunktirSProt
{
	/// <summary>
	/// Связь с одним ЦП-С: опрос в своём потоке
	/// </summary>
	public class TCommunicate
	{
		/// <summary>
		/// TCP-порт ЦП-С
		/// </summary>
		public const int Port = 4001;
		/// <summary>
		/// Used both as the connect wait and as the socket receive timeout, in ms.
		/// </summary>
		private const int ExchangeTimeout = 2000;
		private readonly TCommunicates FOwner;
		public readonly TCUP FCUP;
		/// <summary>
		/// Последний ответ ЦП-С, null - нет связи
		/// </summary>
		public TAnswer Answer;
		/// <summary>
		/// Set only by Stop. The wait in Execute is also the delay between polls, and it wakes at
		/// once when this is set.
		/// </summary>
		private readonly ManualResetEvent FStopEvent = new ManualResetEvent(false);
		private Thread FThread;
		private bool FIsSetDate;

		public TCommunicate(TCommunicates AOwner, TCUP ACUP)
		{
			FOwner = AOwner;
			FCUP = ACUP;
		}

		public void Start()
		{
			FThread = new Thread(Execute) { IsBackground = true };
			FThread.Start();
		}

		public void Stop()
		{
			FStopEvent.Set();
			FThread.Join();
		}

		/// <summary>
		/// Установить время ЦП-С при следующем запросе
		/// </summary>
		public void SetDate()
		{
			FIsSetDate = true;
		}

		private void Execute()
		{
			// The first exchange runs immediately, then repeats after QueryTimeout ms until Stop;
			// for example, QueryTimeout 0 gives one poll per second.
			do
				// Без лицензии ЦП-С не опрашивается
				Answer = FOwner.IsLicensed ? Exchange() : null;
			while (!FStopEvent.WaitOne(FCUP.QueryTimeout > 0 ? FCUP.QueryTimeout : 1000));
		}

		/// <summary>
		/// Один обмен с ЦП-С: запрос и ответ, null - нет связи или отказ
		/// </summary>
		private TAnswer Exchange()
		{
			var Address = FCUP.BSS ? FCUP.IPAddressBSS : FCUP.IPAddress;
			try
			{
				using (var Client = new TcpClient())
				{
					// If the connection has not completed within 2 s, an IOException goes to the
					// catch below, which returns null.
					if (!Client.ConnectAsync(Address, Port).Wait(ExchangeTimeout))
						throw new IOException("Превышено время ожидания подключения");
					Client.ReceiveTimeout = ExchangeTimeout;
					var Reader = new StreamReader(Client.GetStream());
					var Writer = new StreamWriter(Client.GetStream()) { AutoFlush = true };
					var Request = FCUP.CUPKey + ";" + FCUP.Login + ";" + FCUP.Password + ";" + FCUP.IPAddress;
					if (FIsSetDate)
						Request += ";TIME=" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
					Writer.WriteLine(Request);
					// The flag is cleared only after the write, so a failed connect keeps the
					// clock request for the next cycle.
					FIsSetDate = false;
					Log(Request, Address, "Запрос");

					var Lines = new List<string>();
					string Line;
					// An empty line or a null from ReadLine (stream closed) ends the answer. A
					// read that exceeds the receive timeout throws IOException and fails the
					// cycle.
					while (!string.IsNullOrEmpty(Line = Reader.ReadLine()))
						Lines.Add(Line);
					Log(string.Join(" | ", Lines), Address, "Ответ");
					// The first line must be exactly "OK". Otherwise that line's text, or "Пустой
					// ответ" for no lines, becomes the exception message shown in the warning.
					if (Lines.Count == 0 || Lines[0] != "OK")
						throw new IOException(Lines.Count > 0 ? Lines[0] : "Пустой ответ");
					Lines.RemoveAt(0);
					return new TAnswer(Lines);
				}
			}
			catch (Exception e)
			{
				// Answer still holds the previous cycle's result here, so the warning is shown
				// when a working link fails, not again on each failed retry.
				if (FCUP.ShowWarnings && Answer != null)
					TLogCommonFunc.WarningMes("Потеря связи с ЦП-С " + Address + ": " + e.Message);
				return null;
			}
		}

		private void Log(string AStr, string AAddress, string ABeforeStr)
		{
			if (FCUP.WriteLog)
				TLogCommonFunc.WriteLog(AStr, "PunktirS", AAddress, ABeforeStr);
		}
	}
}
