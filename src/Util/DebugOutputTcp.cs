/*
 * Serves a debug console over TCP on port 5555: text written to this TextWriter is sent as ASCII
 * to every logged-in client, and lines the clients type are handed to XriDebug.ParseDebugCommand.
 * The constructor starts the listener and two background threads that each poll every 250 ms:
 * ConnectionWorker accepts and logs in one connection at a time, and Reader collects input from
 * logged-in clients. The clients list is shared by both threads, Send and Close. It is iterated
 * under the read lock, while additions, removals and clearing take the write lock.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TridentCommon.Threading;
using System.Data.SqlClient;

namespace TalleNia.Util
{
    public class DebugOutputTcp : TextWriter
    {

        private const string DEBUG_USER_ID = "DebugXRI";
        private const string DEBUG_PASSWORD = "<DEBUG_PASSWORD>";
        /// <summary>
        /// Applied as the socket receive timeout, so each line read during login waits at most 30
        /// seconds.
        /// </summary>
        private const int LOGIN_TIMEOUT_MS = 30000;

        private bool isRunning;
        private TcpListener listener = new TcpListener(IPAddress.Any, 5555);
        private LockWrapper<ReaderWriterLockSlim> clientsLock = new LockWrapper<ReaderWriterLockSlim>("XriDebug_clientsLock",null);
        private List<DebugClient> clients = new List<DebugClient>();
        /// <summary>
        /// If the listener cannot start, isRunning stays false, no thread is started and writes go
        /// to an empty client list.
        /// </summary>
        public DebugOutputTcp()
            : base()
        {
            try
            {
                listener.Start();
                isRunning = true;

                Thread debugThread = new Thread(ConnectionWorker);
                debugThread.IsBackground = true;
                debugThread.Start();

                debugThread = new Thread(Reader);
                debugThread.IsBackground = true;
                debugThread.Priority = ThreadPriority.Lowest;
                debugThread.Start();
            }
            catch (Exception e)
            {
                isRunning = false;
                XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "Unable to instantiate DebugOutputTcp(). Error:{0}", e);
            }
        }

        public override void Close()
        {
            try
            {
                // Clearing the flag ends both polling loops after their current pass and sleep.
                isRunning = false;
                using (new WriteLock(clientsLock))
                {
                    clients.ForEach(client =>
                    {
                        client.socket.Close();
                    });
                    clients.Clear();
                }

                listener.Stop();
            }
            catch (Exception e)
            {
                XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "There was an error during the method call to DebugOutputTcp.Close(). Error:{0}", e);
            }
            // Runs even when the cleanup above fails, since the catch only logs.
            base.Close();
        }

        private class DebugClient
        {
            public Socket socket;
            public string command;
        }

        /// <summary>
        /// Checks Pending before accepting so AcceptSocket does not block. Login runs on this
        /// thread, so a slow client holds up other connections for up to the login timeout per
        /// prompt.
        /// </summary>
        private void ConnectionWorker()
        {
            while (isRunning)
            {
                try
                {
                    if (listener != null && listener.Pending())
                    {
                        Socket newConnection = listener.AcceptSocket();
                        newConnection.ReceiveTimeout = LOGIN_TIMEOUT_MS;
                        DebugClient client = new DebugClient { socket = newConnection, command = String.Empty };
                        bool passed;
                        try
                        {
                            passed = PassAuthentication(client);
                        }
                        catch
                        {
                            // A client that resets the connection, or sends nothing within the login timeout, is closed as one that closes it.
                            client.socket.Close();
                            // The rethrown exception is logged by the outer catch, and the loop
                            // continues after its sleep.
                            throw;
                        }
                        if (passed)
                        {
                            using (new WriteLock(clientsLock))
                            {
                                clients.Add(client);
                            }
                            // Issued after the add, so any output the parser writes in response
                            // also reaches the new client.
                            XriDebug.GetInstance().ParseDebugCommand("\r\n");
                        }
                        else
                        {
                            client.socket.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "An error occurred in method DebugOutputTcp.ConnectionWorker(). Error:{0}", e);
                }

                Thread.Sleep(250);
            }
        }

        /// <summary>
        /// Asks for the user name, and asks for the password only when the name matches exactly and
        /// case-sensitively. A wrong name or password gets a short message and false, and a prompt
        /// that reads end of stream returns false at once. Timeouts and resets surface as
        /// exceptions for the caller.
        /// </summary>
        private bool PassAuthentication(DebugClient prmClient)
        {
            bool isAuthenticated = true;
            NetworkStream ns = new NetworkStream(prmClient.socket);
            StreamReader sr = new StreamReader(ns);
            StreamWriter sw = new StreamWriter(ns);

            sw.Write("User Name : ");
            sw.Flush();
            string sUserName = sr.ReadLine();
            if (sUserName == null)
            {
                // The client closed the connection; the caller closes the socket.
                return false;
            }

            if (sUserName.Equals(DEBUG_USER_ID))
            {
                sw.Write("Password : ");
                sw.Flush();
                string sPassWord = sr.ReadLine();
                if (sPassWord == null)
                {
                    return false;
                }
                if (!sPassWord.Equals(DEBUG_PASSWORD))
                {
                    isAuthenticated = false;
                    sw.Write("Invalid Passwrod!");
                    sw.Flush();
                }
            }
            else
            {
                isAuthenticated = false;
                sw.Write("Invalid User Name!");
                sw.Flush();
            }
            // The NetworkStream was built without socket ownership, so closing these streams
            // leaves the client socket open for the list.
            sw.Close();
            sr.Close();
            ns.Close();

            return isAuthenticated;
        }

        void outputHandler(object sendingProcess, System.Diagnostics.DataReceivedEventArgs outLine)
        {
            Console.WriteLine("received output: {0}", outLine.Data);
        }

        /// <summary>
        /// Polls each client, reading only when Available is positive so Receive does not block
        /// while the read lock is held.
        /// </summary>
        private void Reader()
        {
            char[] delimiter = new char[] { '\n' };

            while (isRunning)
            {
                List<DebugClient> clientsToRemove = new List<DebugClient>();

                using (new ReadLock(clientsLock))
                {
                    clients.ForEach(client =>
                    {
                        try
                        {
                            if (client.socket.Available > 0)
                            {
                                byte[] block = new byte[1024];
                                int len = client.socket.Receive(block);
                                if (len > 0)
                                {
                                    // Each chunk of at most 1024 bytes is split on LF with empty
                                    // pieces dropped. A piece ending in CR completes a command,
                                    // and any other piece is kept as a partial; for example, "lvl
                                    // 3\r\nsh" dispatches "lvl 3" and keeps "sh" until the next
                                    // chunk. Lines ended by a bare LF carry no CR, so their text
                                    // is joined onto the next piece.
                                    string command = Encoding.ASCII.GetString(block, 0, len);    
                                    string[] inputLines = command.Split(delimiter,StringSplitOptions.RemoveEmptyEntries);
                                    foreach (string line in inputLines)
                                    {
                                        if (line.EndsWith("\r"))
                                        {
                                            // TrimEnd removes the CR and any other trailing
                                            // whitespace before dispatch.
                                            client.command += line.TrimEnd();
                                            XriDebug.GetInstance().ParseDebugCommand(client.command);
                                            client.command = String.Empty;
                                        }
                                        else
                                        {
                                            client.command += line;
                                        }
                                    }
                                }

                                // A partial command longer than 100 characters is discarded,
                                // bounding the buffer for input that never sends CR.
                                if (client.command.Length > 100)
                                {
                                    client.command = String.Empty;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Removal waits until iteration ends, since the list cannot change
                            // inside ForEach.
                            clientsToRemove.Add(client);
                            client.socket.Close();
                            
                            XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "An error occurred in method DebugOutputTcp.Reader(). Error:{0}", e);
                        }
                    });
                }

                // The write lock is taken only after the read lock above has been released.
                if (clientsToRemove.Any())
                {
                    using (new WriteLock(clientsLock))
                    {
                        clientsToRemove.ForEach(client =>
                        {
                            clients.Remove(client);
                        });
                    }
                }

                Thread.Sleep(250);
            }
        }

        public override void Write(String value)
        {
            try
            {
                // Encoding.ASCII turns any non-ASCII character into a question mark. Errors are
                // logged rather than thrown to the caller.
                var b = Encoding.ASCII.GetBytes(value);
                Send(b);
            }
            catch (Exception e)
            {
                XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "An error occurred in method DebugOutputTcp.Write(). Error:{0}", e);
            }
        }

        public override void WriteLine(String value)
        {
            try
            {
                // Appends the writer's NewLine before encoding, so the line and its terminator go
                // out in one send.
                var b = Encoding.ASCII.GetBytes(value + NewLine);
                Send(b);
            }
            catch (Exception e)
            {
                XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "An error occurred in method DebugOutputTcp.WriteLine(). Error:{0}", e);
            }
        }

        /// <summary>
        /// Broadcasts the same bytes to every client. A client whose socket reports not connected
        /// is dropped without Close, and one whose Send throws is closed and dropped.
        /// </summary>
        private void Send(byte[] buf)
        {
            List<DebugClient> clientsToRemove = new List<DebugClient>();

            using (new ReadLock(clientsLock))
            {
                clients.ForEach(client =>
                {
                    try
                    {
                        if (client.socket.Connected)
                        {
                            client.socket.Send(buf);
                        }
                        else
                        {
                            clientsToRemove.Add(client);
                        }
                    }
                    catch (Exception e)
                    {
                        clientsToRemove.Add(client);
                        client.socket.Close();
                        
                        XriDebug.GetInstance().LogLine(DebugLvl.XRI_GEN, "An error occurred in method DebugOutputTcp.Send(). Error:{0}", e);
                    }
                });
            }

            if (clientsToRemove.Any())
            {
                using (new WriteLock(clientsLock))
                {
                    clientsToRemove.ForEach(client =>
                    {
                        clients.Remove(client);
                    });
                }
            }
        }

        /// <summary>
        /// Reported to TextWriter users; the bytes actually sent are produced by Encoding.ASCII in
        /// Write and WriteLine.
        /// </summary>
        public override Encoding Encoding
        {
            get { return Encoding.Default; }
        }
    }
}
