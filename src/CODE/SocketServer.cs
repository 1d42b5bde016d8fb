/*
 * Runs a TCP listener. StartService binds an IPv4 socket to ServerIP and MyPort, listens, and
 * starts a thread running Run, which accepts connections in a loop. Each accepted socket gets an
 * HTTPObj on its own thread, and its received data is forwarded through WinSockReceiveEvent to
 * this class's ReceiveDataEvent. The accept thread and StopService share AllHTTPObj under a lock,
 * and finished connections are pruned after each accept. SetPort and SetIP only take effect if
 * called before StartService.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace CODE
{
    class SocketServer
    {
        private int MyPort = 80;
        private Socket ServerSocket;
        private Thread ListenThread;
        public IPAddress ServerIP = IPAddress.Any;
        private List<HTTPObj> AllHTTPObj = new List<HTTPObj>();
        private string RootPath = "";
        public event ReceiveDataDelagte ReceiveDataEvent;
        public void SetPort(int Inport)
        {
            MyPort = Inport;
        }
        public void SetIP(IPAddress InIP)
        {
            ServerIP = InIP;
        }
        public bool StartService(string InRootPath)
        {
            RootPath = InRootPath;
            try
            {
                ServerSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint EP = new IPEndPoint(ServerIP, MyPort);
                ServerSocket.Bind(EP);
                // Up to 64 pending connections can queue before Accept takes them.
                ServerSocket.Listen(64);
            }
            catch (SocketException e)
            {
                Console.Write(e.ToString());
                // On a bind or listen failure no accept thread is started.
                return false;
            }
            ListenThread = new Thread(new ThreadStart(Run));
            ListenThread.Start();
            return true;
        }
        public void StopService()
        {
            if (ListenThread != null)
            {
                ListenThread.Abort();
            }

            ServerSocket.Close();

            // The accept thread adds and prunes clients under the same lock.
            lock (AllHTTPObj)
            {
                foreach (HTTPObj AnHTTPObj in AllHTTPObj)
                {
                    AnHTTPObj.Close();
                }
            }
        }

        private byte[] KeepAlive(int onOff, int keepAliveTime, int keepAliveInterval)
        {
            // Packs three 32-bit ints in machine byte order: bytes 0-3 hold onOff, bytes 4-7
            // keepAliveTime and bytes 8-11 keepAliveInterval.
            byte[] buffer = new byte[12];
            BitConverter.GetBytes(onOff).CopyTo(buffer, 0);
            BitConverter.GetBytes(keepAliveTime).CopyTo(buffer, 4);
            BitConverter.GetBytes(keepAliveInterval).CopyTo(buffer, 8);
            return buffer;
        }
        void Run()
        {
            while (true)
            {
                Socket MySocket = ServerSocket.Accept();
         

                HTTPObj AnHTTPObj = new HTTPObj();
                AnHTTPObj.SetSocket(MySocket);
                AnHTTPObj.SetRootPath(RootPath);
                AnHTTPObj.ReceiveDataEvent += new ReceiveDataDelagte(WinSockReceiveEvent);
                lock (AllHTTPObj)
                {
                    AllHTTPObj.Add(AnHTTPObj);
                }
                Thread AThread = new Thread(new ThreadStart(AnHTTPObj.RunMe));
                AThread.Start();

                // Pruning runs only after an accept, so finished clients stay in the list until
                // the next connection arrives.
                ClearHttpObj();
            }
        }
        private void ClearHttpObj()
        {
            lock (AllHTTPObj)
            {
                // Iterates backwards so removing an entry does not shift the indexes still to be
                // visited.
                for (int i = AllHTTPObj.Count - 1; i >= 0; i--)
                {
                    HTTPObj AnHTTPObj = AllHTTPObj[i];
                    if (AnHTTPObj.Going == false)
                    {
                        AllHTTPObj.Remove(AnHTTPObj);
                        AnHTTPObj.Dispose();
                    }
                }
            }
        }
        void WinSockReceiveEvent(Socket MySocket, byte[] Data)
        {
            ReceiveDataEvent(MySocket, Data);
        }
        public string GetLocalHostname()
        {
            return Dns.GetHostName();
        }

        public string GetLocalIP()
        {
            IPAddress[] AL = Dns.GetHostByName(Dns.GetHostName()).AddressList;
            // Returns the first address the resolver lists for the host name.
            return AL[0].ToString();
        }
    }
}
