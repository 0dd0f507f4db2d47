// Stand-in for the game's dwd.core session (assembly sausage-core): the connection to the game's
// server. Messages the host delivers are raised as received; messages the game writes are raised
// as written, as the real session would send them.
using System;
using System.Collections.Generic;

namespace dwd.core.session
{
    public class Session
    {
        public string Version;
    }

    public class SessionProvider
    {
        public bool Initialized { get; set; }
        public Session Session { get; } = new Session();

        /// <summary>
        /// Each message that the server sends in.
        /// </summary>
        public event Action<object> MessageReceived;

        /// <summary>
        /// Each message that the game writes out to the server.
        /// </summary>
        public event Action<object> MessageWritten;

        public static SessionProvider Find()
        {
            Finder.TryFind<SessionProvider>(out var sessionProvider);
            return sessionProvider;
        }

        /// <summary>
        /// The host delivers a message from the server.
        /// </summary>
        public void Receive(object message)
        {
            MessageReceived?.Invoke(message);
        }

        public void Write(object message)
        {
            MessageWritten?.Invoke(message);
        }

        /// <summary>
        /// A message that carries only its name.
        /// </summary>
        public void WriteSimpleMessage(string name)
        {
            Write(new Dictionary<string, object> { { "name", name } });
        }
    }
}
