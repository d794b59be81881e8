/*
 * Mirrors cursed-flame burns across a Photon room with one custom event carrying the target's and
 * the shooter's view IDs. SendBurn raises the event from the shooter's client to every other
 * client. OnEvent runs only while an instance of this component is enabled and registered. It
 * checks the payload and the sender, then applies a burn that times out and shows visuals but
 * deals no damage.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace TerrariaCards.Projectiles
{
    public class CursedBurnNetwork :
        MonoBehaviour,
        IOnEventCallback
    {
        private const byte BurnEventCode = 174;

        private void OnEnable()
        {
            PhotonNetwork.AddCallbackTarget(this);
        }

        private void OnDisable()
        {
            PhotonNetwork.RemoveCallbackTarget(this);
        }

        public static void SendBurn(
            Player target,
            Player owner)
        {
            // Nothing is sent outside a room, or from a client that does not own the shooter's
            // view.
            if (!PhotonNetwork.InRoom ||
                target == null ||
                owner == null ||
                target.data == null ||
                owner.data == null ||
                target.data.view == null ||
                owner.data.view == null)
            {
                return;
            }

            if (!owner.data.view.IsMine)
            {
                return;
            }

            object[] data =
            {
                target.data.view.ViewID,
                owner.data.view.ViewID
            };

            // Goes to the other clients only, since the sender already runs its own damaging burn.
            // The reliable send keeps the event from being dropped.
            RaiseEventOptions options =
                new RaiseEventOptions
                {
                    Receivers =
                        ReceiverGroup.Others
                };

            PhotonNetwork.RaiseEvent(
                BurnEventCode,
                data,
                options,
                SendOptions.SendReliable);
        }

        public void OnEvent(
            EventData photonEvent)
        {
            if (photonEvent.Code !=
                BurnEventCode)
            {
                return;
            }

            object[] data =
                photonEvent.CustomData as
                object[];

            // Ignores any event whose payload is not exactly two ints.
            if (data == null ||
                data.Length != 2 ||
                !(data[0] is int) ||
                !(data[1] is int))
            {
                return;
            }

            int targetViewId =
                (int)data[0];

            int ownerViewId =
                (int)data[1];

            PhotonView targetView =
                PhotonView.Find(
                    targetViewId);

            PhotonView ownerView =
                PhotonView.Find(
                    ownerViewId);

            if (targetView == null ||
                ownerView == null)
            {
                return;
            }

            // Accepts the event only when the claimed shooter's view belongs to the actor who
            // raised it. A client can therefore only report burns caused by its own player.
            if (ownerView.OwnerActorNr !=
                photonEvent.Sender)
            {
                return;
            }

            Player target =
                targetView.GetComponentInParent<
                    Player>();

            Player owner =
                ownerView.GetComponentInParent<
                    Player>();

            if (target == null ||
                owner == null ||
                target.data == null ||
                target.data.dead ||
                target == owner)
            {
                return;
            }

            // The client owning the shooter already runs the damaging burn and must not overwrite
            // it with a non-damaging one.
            if (ownerView.IsMine)
            {
                return;
            }

            CursedFlameBurn burn =
                target.GetComponent<
                    CursedFlameBurn>();

            if (burn == null)
            {
                burn =
                    target.gameObject.AddComponent<
                        CursedFlameBurn>();
            }

            // A null weapon and false keep this copy to timing and visuals; damage ticks come only
            // from the shooter's client.
            burn.ApplyBurn(
                owner,
                null,
                false);
        }
    }
}
