namespace DeckTracker
{
    using DeckTracker.Messages;

    using dwd.core.session;
    using UnityEngine;

    /// <summary>
    /// The component's start: the game calls Initialize once after it loads the assembly.
    /// </summary>
    public static class Hook
    {
        public static void Initialize()
        {
            State.GameType = Application.productName == "Eternal" ? GameType.Eternal : GameType.TheElderScrollsLegends;
            State.GameVersion = Application.version;
            SocketStreamServer.Start();

            var sessionProvider = SessionProvider.Find();
            sessionProvider.MessageReceived += message => MessageDispatcher.OnMessage(message, MessageType.In);
            sessionProvider.MessageWritten += message => MessageDispatcher.OnMessage(message, MessageType.Out);
            InitializeComponents();
        }

        /// <summary>
        /// Makes sure each in-game component exists.
        /// </summary>
        public static void InitializeComponents()
        {
            MessageDispatcher.Initialize();
            Overlay.Initialize();
        }
    }
}
