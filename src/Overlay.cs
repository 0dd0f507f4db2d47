namespace DeckTracker
{
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    /// <summary>
    /// Keeps the tracked decks up to date with the board and shows the player's remaining cards and
    /// the deck stats that the client sent.
    /// </summary>
    public class Overlay : MonoBehaviour
    {
        private static GameObject overlay;

        /// <summary>
        /// Recreates the overlay object only when it is missing or inactive, as MessageDispatcher does.
        /// </summary>
        public static void Initialize()
        {
            if (overlay != null && overlay.activeInHierarchy && overlay.activeSelf)
            {
                return;
            }

            if (overlay != null)
            {
                DestroyImmediate(overlay);
            }

            Logger.Log("Creating Overlay");
            overlay = new GameObject("DeckTracker.Overlay", typeof(Overlay));
            DontDestroyOnLoad(overlay);
        }

        private void Update()
        {
            if (State.Player?.Deck == null || !State.IsBoardStateDirty)
            {
                return;
            }

            State.Player.UpdateDeckFromBoardState();
            State.Opponent?.UpdateDeckFromBoardState();
            State.IsBoardStateDirty = false;
        }

        private void OnGUI()
        {
            var lines = new List<string>();
            if (State.Player?.Deck != null)
            {
                lines.AddRange(State.Player.Deck.Cards.Where(card => card.Value > 0).Select(card => $"{card.Value} {State.Cards[card.Key]?.Name}"));
            }

            if (State.TotalWinRate != null)
            {
                lines.Add($"Win rate: {State.TotalWinRate}");
            }

            if (State.AgainstClass != null)
            {
                lines.Add($"Against {State.AgainstClass}: {State.AgainstWinRate}");
            }

            for (var i = 0; i < lines.Count; i++)
            {
                GUI.Label(new Rect(10, 10 + 20 * i, 400, 20), lines[i]);
            }
        }
    }
}
