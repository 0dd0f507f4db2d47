/*
 * Handlers declare the message name they serve and their replay effect, and Handle returns an
 * optional result object.
 */
namespace DeckTracker.Messages {
  public enum ReplayBehavior {
    None, Start, Validate, Invalidate, Stop
  }

  public interface IMessageHandler {
    string MessageName { get; }
    ReplayBehavior ReplayBehavior { get; }

    object Handle(object baseMessage);
  }
}
