// Stand-in for the host game's player classes. Plain fields; the damage, force, stun, slow and
// damage-over-time calls keep what they were given. Player.Spawn builds a player as the game's
// player prefab would. Not the game itself: no movement, rounds or card dealing.
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class Player : MonoBehaviour
{
    public int teamID;
    public CharacterData data;

    /// <summary>Host call: a live player with the prefab's components, its gun on a child with 10 rounds, aiming right.</summary>
    public static Player Spawn(int teamID, int viewID, int ownerActorNr)
    {
        GameObject root = new GameObject("Player");
        Player player = root.AddComponent<Player>();
        player.teamID = teamID;
        CharacterData data = root.AddComponent<CharacterData>();
        player.data = data;
        data.healthHandler = root.AddComponent<HealthHandler>();
        data.block = root.AddComponent<Block>();
        data.stunHandler = root.AddComponent<StunHandler>();
        root.AddComponent<DamageOverTime>();
        root.AddComponent<GeneralInput>();
        root.AddComponent<Gravity>();
        root.AddComponent<CharacterStatModifiers>();
        data.view = root.AddComponent<PhotonView>();
        data.view.ViewID = viewID;
        data.view.OwnerActorNr = ownerActorNr;
        root.AddComponent<BoxCollider2D>();

        GameObject gunObject = new GameObject("Gun");
        gunObject.transform.SetParent(root.transform, false);
        Gun gun = gunObject.AddComponent<Gun>();
        gun.player = player;
        gun.numberOfProjectiles = 1;
        gun.attackSpeed = 0.3f;
        gun.projectileColor = Color.white;
        gunObject.AddComponent<GunAmmo>().maxAmmo = 10;
        GameObject shootPosition = new GameObject("ShootPosition");
        shootPosition.transform.SetParent(gunObject.transform, false);
        shootPosition.transform.localRotation = Quaternion.LookRotation(Vector3.right, Vector3.up);
        gun.shootPosition = shootPosition.transform;
        root.AddComponent<WeaponHandler>().gun = gun;
        return player;
    }
}

public class CharacterData : MonoBehaviour
{
    public float health = 100f;
    public float maxHealth = 100f;
    public bool dead;
    public bool isPlaying = true;
    public bool isSilenced;
    public PhotonView view;
    public HealthHandler healthHandler;
    public Block block;
    public StunHandler stunHandler;
}

public class HealthHandler : MonoBehaviour
{
    public readonly List<Vector2> forces = new List<Vector2>();

    /// <summary>Lowers health by the damage vector's length; a lethal hit that reaches 0 kills.</summary>
    public void CallTakeDamage(Vector2 damage, Vector2 position, GameObject damagingWeapon, Player damagingPlayer, bool lethal)
    {
        CharacterData data = GetComponent<CharacterData>();
        data.health -= damage.magnitude;
        if (lethal && data.health <= 0f)
            data.dead = true;
    }

    /// <summary>
    /// This stub only stores the force and ignores the mode, mass, block and flying arguments,
    /// whereas the game pushes the player with it.
    /// </summary>
    public void CallTakeForce(Vector2 force, ForceMode2D forceMode, bool forceIgnoreMass, bool ignoreBlock, float setFlying)
    {
        forces.Add(force);
    }
}

public class Block : MonoBehaviour
{
    public bool blocking;

    public bool IsBlocking() => blocking;
}

public class StunHandler : MonoBehaviour
{
    public readonly List<float> stuns = new List<float>();

    public void AddStun(float duration) => stuns.Add(duration);
}

public class DamageOverTime : MonoBehaviour
{
    public readonly List<Vector2> damages = new List<Vector2>();

    public void TakeDamageOverTime(Vector2 damage, Vector2 position, float time, float interval, Color color, object soundDamageOverTime, GameObject damagingWeapon, Player damagingPlayer, bool lethal)
    {
        damages.Add(damage);
    }
}

public class Gravity : MonoBehaviour
{
}

public class CharacterStatModifiers : MonoBehaviour
{
    public readonly List<float> slows = new List<float>();

    public void RPCA_AddSlow(float slowToAdd, bool isFastSlow) => slows.Add(slowToAdd);
}

public class GeneralInput : MonoBehaviour
{
    public enum InputType
    {
        Keyboard,
        Controller
    }

    public InputType inputType;
    public bool shootIsPressed;
}
