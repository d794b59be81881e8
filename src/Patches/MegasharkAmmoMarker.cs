using UnityEngine;

namespace TerrariaCards.Patches
{
    /// <summary>
    /// Component that marks a gun's ammo object as boosted by Megashark, counting the copies held.
    /// </summary>
    public class MegasharkAmmoMarker : MonoBehaviour
    {
        public int copies;
    }
}
