// Stand-in for the host game's gun and projectile classes. Plain fields; Fire spawns bullets as
// the game does and ProjectileHit.Hit delivers a hit to the bullet's hit effects. Not the game
// itself: bullets do not move or collide on their own.
using System;
using Photon.Pun;
using UnityEngine;

public class Gun : MonoBehaviour
{
    /// <summary>A bullet's speed at projectileSpeed 1.</summary>
    public const float BaseBulletSpeed = 10f;

    private static int nextBulletViewId = 1000;

    public Player player;
    public float damage = 1f;
    public float attackSpeed = 1f;
    public float attackSpeedMultiplier = 1f;
    public float projectileSize = 1f;
    public float projectileSpeed = 1f;
    public float bulletDamageMultiplier = 1f;
    public float knockback;
    public float slow;
    public int reflects;
    public int numberOfProjectiles;
    public Color projectileColor = new Color(0f, 0f, 0f, 0f);
    public ObjectsToSpawn[] objectsToSpawn = new ObjectsToSpawn[0];
    public Transform shootPosition;
    public Action<GameObject> ShootPojectileAction;

    /// <summary>Host call: fires numberOfProjectiles bullets along the aim, as the game does.</summary>
    public GameObject[] Fire()
    {
        Transform muzzle = shootPosition != null ? shootPosition : transform;
        GameObject[] bullets = new GameObject[numberOfProjectiles];
        for (int i = 0; i < bullets.Length; i++)
        {
            GameObject bullet = new GameObject("Bullet");
            bullet.transform.position = muzzle.position;
            bullet.transform.rotation = muzzle.rotation;
            ProjectileHit hit = bullet.AddComponent<ProjectileHit>();
            hit.ownPlayer = player;
            hit.ownWeapon = gameObject;
            hit.damage = damage * bulletDamageMultiplier;
            bullet.AddComponent<MoveTransform>().velocity = muzzle.forward * (projectileSpeed * BaseBulletSpeed);
            bullet.AddComponent<RayCastTrail>();
            bullet.AddComponent<SpriteRenderer>().color = projectileColor;
            PhotonView view = bullet.AddComponent<PhotonView>();
            view.ViewID = ++nextBulletViewId;
            view.OwnerActorNr = player != null && player.data != null && player.data.view != null ? player.data.view.OwnerActorNr : PhotonNetwork.LocalActorNumber;
            foreach (ObjectsToSpawn spawn in objectsToSpawn ?? new ObjectsToSpawn[0])
            {
                if (spawn != null && spawn.AddToProjectile != null)
                    Instantiate(spawn.AddToProjectile, bullet.transform);
            }
            ShootPojectileAction?.Invoke(bullet);
            bullets[i] = bullet;
        }
        return bullets;
    }
}

public class GunAmmo : MonoBehaviour
{
    public int maxAmmo;
}

public class WeaponHandler : MonoBehaviour
{
    public Gun gun;
}

public class ObjectsToSpawn
{
    public GameObject AddToProjectile;
    public GameObject effect;
}

public enum HasToReturn
{
    canContinue
}

public class HitInfo
{
    public Vector2 point;
    public Vector2 normal;
    public Transform transform;
}

public abstract class RayHitEffect : MonoBehaviour
{
    public abstract HasToReturn DoHitEffect(HitInfo hit);
}

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    public GameObject ownWeapon;
    public float damage;

    /// <summary>Host call: runs every hit effect on the bullet and its children, as a hit does.</summary>
    public void Hit(HitInfo hit)
    {
        foreach (RayHitEffect effect in GetComponentsInChildren<RayHitEffect>())
            effect.DoHitEffect(hit);
    }
}

public class MoveTransform : MonoBehaviour
{
    public Vector3 velocity;
    public Vector3 localForce;
    public Vector3 worldForce;
    public bool DontRunStart;
}

public class RayCastTrail : MonoBehaviour
{
}

public class RayHitPoison : MonoBehaviour
{
    public float time = 0.5f;
    public float interval = 0.1f;
    public Color color = Color.white;
}

public class StunPlayer : MonoBehaviour
{
    public float time = 0.5f;
}
