/*
 * Shared card and game vocabulary: enumerations for rarity, card type and color, plus a GameType
 * that picks between the two supported games. CardRarity and CardType each end with Invalid.
 */
namespace DeckTracker {
  public enum CardRarity {
    Special,
    Weekly,
    Common,
    Uncommon,
    Epic,
    Rare,
    Legendary,
    Invalid
  }

  public enum CardType {
    Creature,
    Spell,
    Enchantment,
    EnchantUnit,
    Avatar,
    Buff,
    Debuff,
    DeckArt,
    Power,
    Unit,
    Item,
    DeckImage,
    Invalid
  }

  public enum CardColor {
    Neutral,
    Endurance,
    Intelligence,
    Agility,
    Strength,
    Willpower,
    Fire,
    Time,
    Justice,
    Primal,
    Shadow,
    Colorless
  }

  public enum GameType {
    Eternal,
    TheElderScrollsLegends
  }
}
