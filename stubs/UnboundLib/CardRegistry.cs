// Stand-in for UnboundLib's list of the cards that mods built, in build order, for the host to read.
using System.Collections.Generic;

namespace UnboundLib
{
    public static class CardRegistry
    {
        private static readonly List<CardInfo> cards = new List<CardInfo>();

        public static IReadOnlyList<CardInfo> Cards => cards;

        internal static void Register(CardInfo card) => cards.Add(card);
    }
}
