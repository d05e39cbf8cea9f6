// Stand-in for the Punktir-S line controller (CUP) on the network: a TCP server that answers the
// placeholder protocol of the project (one exchange per connection). Its caller sets the element
// states; it checks the key, login and password it is sent and keeps the last time it was set.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs
{
    public class TCUPStandIn : IDisposable
    {
        private readonly TcpListener FListener;
        private readonly string FCUPKey, FLogin, FPassword;
        private readonly Dictionary<(int, int), int> FStates = new Dictionary<(int, int), int>();
        /// <summary>
        /// The time of the last request that set the clock, null before the first
        /// </summary>
        public DateTime? LastTime;

        public TCUPStandIn(string AIPAddress, int APort, string ACUPKey, string ALogin, string APassword)
        {
            FCUPKey = ACUPKey;
            FLogin = ALogin;
            FPassword = APassword;
            FListener = new TcpListener(IPAddress.Parse(AIPAddress), APort);
            FListener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void SetState(int ADevType, int AAddress, int AState)
        {
            lock (FStates)
                FStates[(ADevType, AAddress)] = AState;
        }

        private void Listen()
        {
            try
            {
                while (true)
                    using (var lClient = FListener.AcceptTcpClient())
                        Answer(lClient.GetStream());
            }
            catch (Exception)
            {
                // Stopped by Dispose
            }
        }

        private void Answer(NetworkStream AStream)
        {
            try
            {
                var lFields = (new StreamReader(AStream).ReadLine() ?? "").Split(';');
                var lAnswer = new StringBuilder();
                if (lFields[0] != FCUPKey)
                    lAnswer.Append("ERR неверный ключ CUPKey\n");
                else if (lFields.Length < 3 || lFields[1] != FLogin || lFields[2] != FPassword)
                    lAnswer.Append("ERR неверный логин или пароль\n");
                else
                {
                    if (lFields.Length > 4 && lFields[4].StartsWith("TIME="))
                        LastTime = DateTime.ParseExact(lFields[4].Substring(5), "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                    lAnswer.Append("OK\n");
                    lock (FStates)
                        foreach (var lState in FStates)
                            lAnswer.Append($"{lState.Key.Item1} {lState.Key.Item2} {lState.Value}\n");
                    lAnswer.Append('\n');
                }
                var lBytes = Encoding.UTF8.GetBytes(lAnswer.ToString());
                AStream.Write(lBytes, 0, lBytes.Length);
            }
            catch (IOException) { }
        }

        public void Dispose()
        {
            FListener.Stop();
        }
    }
}
