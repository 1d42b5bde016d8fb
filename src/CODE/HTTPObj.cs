/*
 * Wraps one accepted TCP connection. RunMe loops on a blocking Receive into a 64 KB buffer and
 * raises ReceiveDataEvent with the socket and the bytes read. It stops when the peer closes or
 * Receive throws, then closes the socket. The owner reads Going to learn when the connection has
 * ended.
 */
using System;
using System.Net.Sockets;

namespace CODE
{
    class HTTPObj : IDisposable
    {
        private Socket MySocket;
        public event ReceiveDataDelagte ReceiveDataEvent;
        private string RootPath = "";
        /// <summary>
        /// Set to false when the receive loop ends, and polled by the server to prune and dispose
        /// this object.
        /// </summary>
        public bool Going = true;
        public void SetSocket(Socket InSocket)
        {
            MySocket = InSocket;
        }
        public void SetRootPath(string InRootPath)
        {
            RootPath = InRootPath;
        }
        public void RunMe()
        {
            byte[] Buffer = new byte[65536];
            while (Going == true)
            {
                int Len = 0;
                try
                {
                    Len = MySocket.Receive(Buffer);

                }
                catch
                {
                    Going = false;
                    break;
                }
                if (Len != 0)
                {
                    byte[] data = new byte[Len];
                    // Gives handlers an array of exactly Len bytes, so 300 bytes read gives a
                    // 300-byte array, and the reused buffer can be overwritten by the next
                    // Receive.
                    Array.Copy(Buffer, data, Len);
                    ReceiveDataEvent(MySocket, data);
                }
                else
                {
                    // A Receive result of 0 means the peer has shut down its side.
                    Going = false;
                }
            }
            MySocket.Close();
        }
        public void Close()
        {
            MySocket.Close();
        }
        public void Dispose()
        {
            MySocket.Close();
        }
    }
}
