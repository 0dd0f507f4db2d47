/*
 * Lists the message categories, from incoming and outgoing traffic through to quit.
 */
namespace DeckTracker.Messages {
  public enum MessageType {
    In, Out, Scene, Game, Replay, Debug, Command, Config, Decks, Quit
  }
}
