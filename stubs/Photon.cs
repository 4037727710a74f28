// Stand-in for the Photon networking library (Photon PUN and Realtime): one room with custom
// properties, and whether this machine is the room's master client. The Host switches the mode.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var v) ? v : null;
            set => base[key] = value;
        }
    }
}

namespace Photon.Realtime
{
    using ExitGames.Client.Photon;

    public class Room
    {
        public string Name;
        public Hashtable CustomProperties { get; } = new Hashtable();

        /// <summary>Merges the given properties into the room's; a null value removes its key.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            foreach (var kv in propertiesToSet)
            {
                if (kv.Value == null) CustomProperties.Remove(kv.Key);
                else CustomProperties[kv.Key] = kv.Value;
            }
            return true;
        }
    }
}

namespace Photon.Pun
{
    using Photon.Realtime;

    public static class PhotonNetwork
    {
        /// <summary>Null while not in a room (single player).</summary>
        public static Room CurrentRoom { get; set; }
        public static bool IsMasterClient { get; set; } = true;
    }
}
