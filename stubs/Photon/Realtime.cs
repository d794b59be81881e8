// Stand-in for Photon's event types (Photon.Realtime, ExitGames.Client.Photon): plain data.
namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public enum ReceiverGroup
    {
        /// <summary>
        /// Only Others exists here; Photon's ReceiverGroup also has All and MasterClient.
        /// </summary>
        Others
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }
}

namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public object CustomData;
        public int Sender;
    }

    public struct SendOptions
    {
        public bool Reliability;

        public static readonly SendOptions SendReliable = new SendOptions { Reliability = true };
        public static readonly SendOptions SendUnreliable = new SendOptions { Reliability = false };
    }
}
