// Stand-in for the host game's card classes. Plain fields; ApplyCardStats.Pick applies a card to
// a player as the game does when a card is picked, and Unpick removes it.
using UnboundLib.Cards;
using UnityEngine;

public class CardInfo : MonoBehaviour
{
    public enum Rarity
    {
        Common,
        Uncommon,
        Rare
    }

    public string cardName;
    public string cardDescription;
    public Rarity rarity;
    public CardInfoStat[] cardStats;
    public CardThemeColor.CardThemeColorType colorTheme;
    public GameObject cardArt;
}

public class CardInfoStat
{
    public enum SimpleAmount
    {
        notAssigned,
        aLittleBitOf,
        aLotLower
    }

    public bool positive;
    public string stat;
    public string amount;
    public SimpleAmount simepleAmount;
}

public class CardThemeColor
{
    public enum CardThemeColorType
    {
        TechWhite,
        DefensiveBlue,
        ColdBlue
    }
}

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>Host call: the card's gun values go onto the player's gun, then the card's OnAddCard runs.</summary>
    public void Pick(Player player)
    {
        Gun cardGun = GetComponent<Gun>();
        Gun gun = player.GetComponent<WeaponHandler>().gun;
        gun.damage *= cardGun.damage;
        gun.attackSpeed *= cardGun.attackSpeed;
        gun.projectileSize *= cardGun.projectileSize;
        gun.projectileSpeed *= cardGun.projectileSpeed;
        gun.bulletDamageMultiplier *= cardGun.bulletDamageMultiplier;
        gun.reflects += cardGun.reflects;
        gun.numberOfProjectiles += cardGun.numberOfProjectiles;
        if (cardGun.projectileColor.a > 0f)
            gun.projectileColor = cardGun.projectileColor;
        if (cardGun.objectsToSpawn != null && cardGun.objectsToSpawn.Length > 0)
        {
            ObjectsToSpawn[] spawns = new ObjectsToSpawn[gun.objectsToSpawn.Length + cardGun.objectsToSpawn.Length];
            gun.objectsToSpawn.CopyTo(spawns, 0);
            cardGun.objectsToSpawn.CopyTo(spawns, gun.objectsToSpawn.Length);
            gun.objectsToSpawn = spawns;
        }
        GetComponent<CustomCard>().OnAddCard(player, gun, gun.GetComponent<GunAmmo>(), player.data, player.GetComponent<HealthHandler>(),
            player.GetComponent<Gravity>(), player.GetComponent<Block>(), player.GetComponent<CharacterStatModifiers>());
    }

    /// <summary>Host call: the card's OnRemoveCard runs with the player's components.</summary>
    public void Unpick(Player player)
    {
        Gun gun = player.GetComponent<WeaponHandler>().gun;
        GetComponent<CustomCard>().OnRemoveCard(player, gun, gun.GetComponent<GunAmmo>(), player.data, player.GetComponent<HealthHandler>(),
            player.GetComponent<Gravity>(), player.GetComponent<Block>(), player.GetComponent<CharacterStatModifiers>());
    }
}
