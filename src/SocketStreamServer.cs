/*
 * Runs a loopback TCP server on two low-priority background threads. One thread listens, accepts
 * one client at a time and passes each received line to MessageDispatcher as a command. The other
 * drains a locked queue filled by WriteLine and writes each message to the current client. Both
 * threads share the stream fields and the isStopping flag. Start can run only once, because each
 * Thread object can be started only once.
 */
namespace DeckTracker
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    using DeckTracker.Messages;

    public static class SocketStreamServer
    {
        private static readonly Queue<string> MessageQueue = new Queue<string>();
        private static readonly Thread SocketReadThread = new Thread(SocketReadThreadImpl) { Priority = ThreadPriority.Lowest };
        private static readonly Thread SocketWriteThread = new Thread(SocketWriteThreadImpl) { Priority = ThreadPriority.Lowest };
        private static TcpListener listener;
        private static NetworkStream networkStream;
        private static StreamWriter streamWriter;
        private static StreamReader streamReader;
        private static bool isStopping;

        public static void Start()
        {
            isStopping = false;
            SocketReadThread.Start();
            SocketWriteThread.Start();
        }

        public static void Stop()
        {
            isStopping = true;
            CloseSocket();
            SocketReadThread.Interrupt();
            SocketWriteThread.Interrupt();
            SocketReadThread.Abort();
            SocketWriteThread.Abort();

            // Polls every 50 ms until both threads have exited.
            while (SocketReadThread.IsAlive || SocketWriteThread.IsAlive)
            {
                Thread.Sleep(50);
            }
        }

        public static void WriteLine(string line)
        {
            lock (MessageQueue)
            {
                // Messages queue up even while no client is connected and are sent once one
                // connects.
                MessageQueue.Enqueue(line);
            }
        }

        private static void CloseSocket()
        {
            try
            {
                streamReader?.Dispose();
                streamReader = null;
                streamWriter?.Dispose();
                streamWriter = null;
                networkStream?.Dispose();
                networkStream = null;
                listener?.Stop();
                listener = null;
            }
            catch (Exception ex)
            {
                Logger.LogError(ex.ToString());
            }
        }

        private static void SocketReadThreadImpl()
        {
            while (!isStopping)
            {
                // The port depends on GameType, which is read each time a new listener is created.
                listener = new TcpListener(IPAddress.Loopback, State.GameType == GameType.TheElderScrollsLegends ? 50001 : 50002);

                try
                {
                    listener.Start();
                    listener.Server.NoDelay = true;

                    // Polling Pending instead of blocking in AcceptSocket lets the loop see
                    // isStopping within about 50 ms.
                    while (!isStopping && !listener.Pending())
                    {
                        Thread.Sleep(50);
                    }
                    networkStream = new NetworkStream(listener.AcceptSocket());
                    streamReader = new StreamReader(networkStream);
                    streamWriter = new StreamWriter(networkStream);

                    // Reading ends when the client closes the connection (ReadLine returns null)
                    // or when stopping begins. The finally block then closes everything, and the
                    // outer loop listens again.
                    while (!isStopping && streamReader?.ReadLine() is string line)
                    {
                        MessageDispatcher.OnMessage(line, MessageType.Command);
                    }
                }
                catch (ThreadAbortException)
                {
                    // An abort from Stop ends the thread instead of starting another listener.
                    break;
                }
                catch (Exception ex)
                {
                    // Logged, and the listener is made again a second later, e.g. once the port is free.
                    Logger.LogError(ex.ToString());
                    Thread.Sleep(1000);
                }
                finally
                {
                    CloseSocket();
                }
            }
        }

        private static void SocketWriteThreadImpl()
        {
            while (!isStopping)
            {
                bool isEmpty;
                lock (MessageQueue)
                {
                    isEmpty = CollectionUtil.IsEmpty(MessageQueue);
                }

                // Waits while the queue is empty or no client is connected, checking every 50 ms.
                if (isEmpty || streamWriter == null)
                {
                    Thread.Sleep(50);
                    continue;
                }

                string message;
                // Only this thread dequeues, so the queue that was non-empty above still holds an
                // item.
                lock (MessageQueue)
                {
                    message = MessageQueue.Dequeue();
                }

                try
                {
                    // A failed write drops that message, and it is not queued again.
                    streamWriter?.WriteLine(message);
                    streamWriter?.Flush();
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }
    }
}
