namespace DeckTracker
{
    using System;

    using dwd.core.attributes;
    using dwd.core.localization;

    public class Card
    {
        public readonly string Name;
        /// <summary>
        /// The archetype's attribute 10000, shared by the printings of one card; null when absent.
        /// </summary>
        public readonly string BaseArchetypeId;

        public Card(IHasAttributes archetype)
        {
            Name = (archetype.GetAttribute(10140)?.Value as LocalizableText)?.Localize();
            BaseArchetypeId = archetype.GetAttribute(10000)?.Value?.ToString();
        }

        /// <summary>
        /// True for a card that goes into a deck: its type is known and is not an avatar, buff,
        /// debuff or deck art.
        /// </summary>
        public static bool IsSupported(IHasAttributes archetype)
        {
            switch (GetCardType(archetype))
            {
                case CardType.Invalid:
                case CardType.Avatar:
                case CardType.Buff:
                case CardType.Debuff:
                case CardType.DeckArt:
                case CardType.DeckImage:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Read from the type attribute that State reads for avatars; Invalid when unrecognised.
        /// </summary>
        private static CardType GetCardType(IHasAttributes archetype)
        {
            var type = archetype.GetAttribute(State.GameType == GameType.TheElderScrollsLegends ? 400060 : 103050)?.Value?.ToString();
            return type != null && Enum.IsDefined(typeof(CardType), type) ? (CardType)Enum.Parse(typeof(CardType), type) : CardType.Invalid;
        }
    }
}
