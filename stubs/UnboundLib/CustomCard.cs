// Stand-in for UnboundLib's card base and card building: BuildCard<T> builds and registers a card
// as UnboundLib does. Not UnboundLib itself; the host reads the registered cards from CardRegistry.
using UnityEngine;

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public abstract void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers, Block block);

        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);

        public virtual void OnRemoveCard()
        {
        }

        public virtual void OnRemoveCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            OnRemoveCard();
        }

        protected abstract string GetTitle();

        protected abstract string GetDescription();

        protected abstract GameObject GetCardArt();

        protected abstract CardInfo.Rarity GetRarity();

        protected abstract CardInfoStat[] GetStats();

        protected abstract CardThemeColor.CardThemeColorType GetTheme();

        public abstract string GetModName();

        /// <summary>Builds the card object, sets it up, fills its CardInfo, keeps it across scene loads and registers it.</summary>
        public static void BuildCard<T>() where T : CustomCard
        {
            // Here the card starts as an empty object with only these components, whereas
            // UnboundLib builds it from a copy of the game's card template.
            GameObject cardObject = new GameObject(typeof(T).Name);
            CardInfo cardInfo = cardObject.AddComponent<CardInfo>();
            Gun gun = cardObject.AddComponent<Gun>();
            ApplyCardStats cardStats = cardObject.AddComponent<ApplyCardStats>();
            CharacterStatModifiers statModifiers = cardObject.AddComponent<CharacterStatModifiers>();
            Block block = cardObject.AddComponent<Block>();
            T card = cardObject.AddComponent<T>();

            card.SetupCard(cardInfo, gun, cardStats, statModifiers, block);
            cardInfo.cardName = card.GetTitle();
            cardInfo.cardDescription = card.GetDescription();
            cardInfo.rarity = card.GetRarity();
            cardInfo.cardStats = card.GetStats();
            cardInfo.colorTheme = card.GetTheme();
            cardInfo.cardArt = card.GetCardArt();
            if (cardInfo.cardArt != null)
                cardInfo.cardArt.transform.SetParent(cardObject.transform, false);

            DontDestroyOnLoad(cardObject);
            CardRegistry.Register(cardInfo);
        }
    }
}
