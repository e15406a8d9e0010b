// Stand-in for Photon PUN 2 and its Realtime and ExitGames parts: not Photon's code. One client that can join one
// room; nothing goes over a network. A remote player is a Player the host makes.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object> { }
}

namespace Photon.Realtime
{
    public class Player
    {
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>
        /// Merges the changes; in a room every callback target hears of them, this client's own change included.
        /// </summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var pair in propertiesToSet) CustomProperties[pair.Key] = pair.Value;
            if (PhotonNetwork.InRoom)
                foreach (var target in PhotonNetwork.CallbackTargets.ToList())
                    target.OnPlayerPropertiesUpdate(this, propertiesToSet);
            return true;
        }
    }
}

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static readonly List<MonoBehaviourPunCallbacks> CallbackTargets = new List<MonoBehaviourPunCallbacks>();

        public static bool InRoom { get; private set; }
        public static Player LocalPlayer { get; } = new Player();

        public static void AddCallbackTarget(MonoBehaviourPunCallbacks target) => CallbackTargets.Add(target);

        public static bool JoinRoom(string roomName)
        {
            InRoom = true;
            foreach (var target in CallbackTargets.ToList()) target.OnJoinedRoom();
            return true;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        public Player Owner;
    }

    public class MonoBehaviourPunCallbacks : MonoBehaviour
    {
        public virtual void OnEnable() => PhotonNetwork.AddCallbackTarget(this);
        public virtual void OnJoinedRoom() { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
    }
}
