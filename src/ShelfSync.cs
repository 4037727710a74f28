/*
 * Carries the host's shelf layout to the other players through one Photon room custom property. On
 * the master client, Publish packs the layout with Placer.Pack and stores it under the key, and
 * Tick removes it again through Clear once the run leaves the shop. Other clients check in Tick
 * every twentieth call. Once a shop level is generated they parse any new value with Placer.Parse
 * and hand it to Shelves.FromHost, and they call Shelves.ForgetClient when the shop ends. In
 * single player all state is reset.
 */
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;

namespace ExtraShelves
{
    // The host builds the shelves. Everyone else takes them from the room properties.
    internal static class ShelfSync
    {
        private const string Key = "ESS.shelves";
        /// <summary>
        /// At 60 frames per second this is about three checks a second.
        /// </summary>
        private const int CheckEveryFrames = 20;

        /// <summary>
        /// True once this host has stored the property, so Clear only runs after something was
        /// actually sent.
        /// </summary>
        private static bool _published;
        /// <summary>
        /// The last packed string taken from the room, so the same layout is not applied again on
        /// every check.
        /// </summary>
        private static string _seen;
        private static int _frames;

        internal static void Publish(string token, ShelfTheme theme, List<string> spots)
        {
            try
            {
                // Only the master client in a multiplayer game writes the property; in single
                // player nothing is sent.
                if (!SemiFunc.IsMultiplayer() || !SemiFunc.IsMasterClient())
                {
                    return;
                }

                Room room = PhotonNetwork.CurrentRoom;
                if (room == null)
                {
                    return;
                }

                // SetCustomProperties takes Photon's own Hashtable type, which comes from
                // ExitGames.Client.Photon.
                Hashtable props = new Hashtable();
                props.Add(Key, Placer.Pack(token, theme, spots));
                room.SetCustomProperties(props);
                _published = true;
            }
            catch (System.Exception e)
            {
                ExtraShelvesPlugin.Log.LogWarning("Could not send the shelves to the other players: " + e.Message);
            }
        }

        private static void Clear()
        {
            // Reset before sending, so a failed removal is not retried on every check.
            _published = false;
            try
            {
                Room room = PhotonNetwork.CurrentRoom;
                if (room != null && PhotonNetwork.IsMasterClient)
                {
                    Hashtable props = new Hashtable();
                    // Setting a Photon custom property to null removes it from the room.
                    props.Add(Key, null);
                    room.SetCustomProperties(props);
                }
            }
            catch
            {
            }
        }

        internal static void Tick()
        {
            if (++_frames < CheckEveryFrames)
            {
                return;
            }
            _frames = 0;

            if (GameManager.instance == null || RunManager.instance == null)
            {
                return;
            }

            // Reset here so the next multiplayer session starts with no published or seen layout.
            if (!SemiFunc.IsMultiplayer())
            {
                _published = false;
                _seen = null;
                return;
            }

            bool shop = SemiFunc.RunIsShop();

            // The host never reads the property back; it only clears it once it has left the shop.
            if (SemiFunc.IsMasterClient())
            {
                if (_published && !shop)
                {
                    Clear();
                }
                return;
            }

            if (!shop)
            {
                // ForgetClient is called only if a layout was applied, and only once per shop
                // visit.
                if (_seen != null)
                {
                    _seen = null;
                    Shelves.ForgetClient();
                }
                return;
            }

            // The check returns before _seen changes, so the property is read again on a later
            // check once generation finishes.
            if (LevelGenerator.Instance == null || !LevelGenerator.Instance.Generated)
            {
                return;
            }

            Room room = PhotonNetwork.CurrentRoom;
            object value;
            if (room == null || room.CustomProperties == null || !room.CustomProperties.TryGetValue(Key, out value))
            {
                return;
            }

            string packed = value as string;
            if (packed == null || packed == _seen)
            {
                return;
            }
            // Recorded before parsing, so a string that fails to parse is not tried again until
            // the host sends a different one.
            _seen = packed;

            string token;
            ShelfTheme theme;
            string[] spots;
            if (Placer.Parse(packed, out token, out theme, out spots))
            {
                Shelves.FromHost(token, theme, spots);
            }
        }
    }
}
