/*
 * Lists the command kinds: ping, config, send, archetypes, deck stats, collection and deck import.
 */
namespace DeckTracker.Messages {
  public enum CommandType {
    Ping, Config, Send, Archetypes, DeckStats, Collection, ImportDeck
  }
}
