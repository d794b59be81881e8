// Stand-in for Photon PUN's PhotonNetwork and PhotonView, with the game server folded into this
// one process: raised events are kept for the host to read and to hand to another client's
// OnEvent. Not Photon itself; nothing goes over a network.
using System.Collections.Generic;
using System.Reflection;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All
    }

    /// <summary>One event as RaiseEvent sent it.</summary>
    public class RaisedEvent
    {
        public byte Code;
        public object Content;
        public ReceiverGroup Receivers;
        public bool Reliable;
        public int Sender;
    }

    public static class PhotonNetwork
    {
        private static readonly List<IOnEventCallback> callbackTargets = new List<IOnEventCallback>();

        /// <summary>Set by the host: whether this client is in a room.</summary>
        public static bool InRoom;

        public static bool OfflineMode;

        /// <summary>Set by the host: the actor number of this client.</summary>
        public static int LocalActorNumber = 1;

        /// <summary>Every event raised in a room, oldest first; the host may read and clear it.</summary>
        public static readonly List<RaisedEvent> RaisedEvents = new List<RaisedEvent>();

        public static void AddCallbackTarget(object target)
        {
            if (target is IOnEventCallback callback && !callbackTargets.Contains(callback))
                callbackTargets.Add(callback);
        }

        public static void RemoveCallbackTarget(object target)
        {
            if (target is IOnEventCallback callback)
                callbackTargets.Remove(callback);
        }

        public static bool RaiseEvent(byte eventCode, object eventContent, RaiseEventOptions raiseEventOptions, SendOptions sendOptions)
        {
            if (!InRoom)
                return false;
            RaisedEvents.Add(new RaisedEvent
            {
                Code = eventCode,
                Content = eventContent,
                Receivers = raiseEventOptions != null ? raiseEventOptions.Receivers : ReceiverGroup.Others,
                Reliable = sendOptions.Reliability,
                Sender = LocalActorNumber
            });
            return true;
        }

        /// <summary>Host call: hands an event that another client raised to this client's callback targets.</summary>
        public static void DeliverEvent(EventData photonEvent)
        {
            foreach (IOnEventCallback callback in callbackTargets.ToArray())
                callback.OnEvent(photonEvent);
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public int ViewID;
        public int OwnerActorNr;

        public bool IsMine => OwnerActorNr == PhotonNetwork.LocalActorNumber;

        public static PhotonView Find(int viewID)
        {
            foreach (PhotonView view in FindObjectsOfType<PhotonView>())
            {
                if (view.ViewID == viewID)
                    return view;
            }
            return null;
        }

        /// <summary>Invokes the method of that name with those arguments on this object's components.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            foreach (Component component in gameObject.components.ToArray())
            {
                MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null && method.GetParameters().Length == parameters.Length)
                    method.Invoke(component, parameters);
            }
        }
    }
}
