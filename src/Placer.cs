using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace ExtraShelves
{
    /// <summary>
    /// Finds free places for extra shelves along the shop's walls and names each by a spot string,
    /// "x:y:z:yaw" in the world, which every player's machine turns back into the same place.
    /// </summary>
    internal static class Placer
    {
        private const string Format = "ESS1";
        /// <summary>A shelf needs this much floor: from its back to the front of its step's slope.</summary>
        private const float Back = 0.45f, Front = 1.85f, Tall = 3.95f;
        /// <summary>Candidates are tried every 25 cm along a wall, nearest to the wall's middle first.</summary>
        private const float Step = 0.25f;

        private static readonly List<string> Taken = new List<string>();

        /// <summary>
        /// The first free spot, walls in the order north, east, south, west. A spot is free when no
        /// collider but the floor overlaps the shelf and its step, and no other extra shelf stands
        /// there. Null when the shop has no room.
        /// </summary>
        internal static string Find()
        {
            GameObject level = LevelGenerator.Instance != null ? LevelGenerator.Instance.LevelParent : null;
            if (level == null)
            {
                return null;
            }

            Bounds floor = default(Bounds);
            bool any = false;
            foreach (Collider c in level.GetComponentsInChildren<Collider>())
            {
                if (c.name != "Floor")
                {
                    continue;
                }
                if (any)
                {
                    floor.Encapsulate(c.bounds);
                }
                else
                {
                    floor = c.bounds;
                    any = true;
                }
            }
            if (!any)
            {
                return null;
            }

            Vector3 mid = floor.center;
            mid.y = floor.max.y;
            Vector3[] normals = { Vector3.forward, Vector3.right, -Vector3.forward, -Vector3.right };
            foreach (Vector3 n in normals)
            {
                // The wall runs along "along"; its length is the floor's size that way.
                Vector3 along = new Vector3(n.z, 0f, n.x);
                float length = Mathf.Abs(along.x) * floor.size.x + Mathf.Abs(along.z) * floor.size.z;
                float reach = Mathf.Abs(n.x) * floor.extents.x + Mathf.Abs(n.z) * floor.extents.z;
                float room = length / 2f - ShelfModel.Width / 2f - 0.05f;
                var offsets = new List<float>();
                for (float t = 0f; t <= room; t += Step)
                {
                    offsets.Add(t);
                    if (t > 0f)
                    {
                        offsets.Add(-t);
                    }
                }
                foreach (float t in offsets)
                {
                    Vector3 at = mid + n * (reach - Back - 0.02f) + along * t;
                    string spot = Name(at, Mathf.RoundToInt(Mathf.Repeat(Mathf.Atan2(-n.z, n.x) * Mathf.Rad2Deg, 360f)));
                    if (Free(spot))
                    {
                        return spot;
                    }
                }
            }
            return null;
        }

        private static bool Free(string spot)
        {
            Bounds box = Box(spot);
            foreach (string other in Taken)
            {
                if (Box(other).Intersects(box))
                {
                    return false;
                }
            }
            foreach (Collider c in Physics.OverlapBox(box.center, box.extents, Quaternion.identity))
            {
                Transform shelf = c.transform;
                while (shelf != null && shelf.name != ShelfModel.RootName)
                {
                    shelf = shelf.parent;
                }
                // The floor is where it stands, and extra shelves are counted through Taken (a
                // removed one may still stand until the end of the frame).
                if (c.name != "Floor" && shelf == null)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>The floor space of a shelf at the spot, in the world (walls run along the axes).</summary>
        private static Bounds Box(string spot)
        {
            Vector3 at;
            Quaternion turn;
            Read(spot, out at, out turn);
            Vector3 center = at + turn * new Vector3((Back - Front) / 2f, Tall / 2f + 0.05f, 0f);
            Vector3 corner = turn * new Vector3((Back + Front) / 2f, Tall / 2f, ShelfModel.Width / 2f);
            return new Bounds(center, new Vector3(Mathf.Abs(corner.x), Mathf.Abs(corner.y), Mathf.Abs(corner.z)) * 2f);
        }

        private static string Name(Vector3 at, int yaw)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.00}:{1:0.00}:{2:0.00}:{3}", at.x, at.y, at.z, yaw);
        }

        private static bool Read(string spot, out Vector3 at, out Quaternion turn)
        {
            at = Vector3.zero;
            turn = Quaternion.identity;
            string[] p = (spot ?? "").Split(':');
            float x, y, z;
            int yaw;
            if (p.Length != 4
                || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                || !float.TryParse(p[2], NumberStyles.Float, CultureInfo.InvariantCulture, out z)
                || !int.TryParse(p[3], NumberStyles.Integer, CultureInfo.InvariantCulture, out yaw))
            {
                return false;
            }
            at = new Vector3(x, y, z);
            turn = Quaternion.Euler(0f, yaw, 0f);
            return true;
        }

        /// <summary>Turns a spot into its place and marks it taken until Forget. False on a string it can't read.</summary>
        internal static bool Claim(string spot, out Vector3 at, out Quaternion turn)
        {
            if (!Read(spot, out at, out turn))
            {
                return false;
            }
            Taken.Add(spot);
            return true;
        }

        /// <summary>The ShelfEnv.Removed handler: the spot of a shelf that went is free again.</summary>
        internal static void Forget(string spot)
        {
            Taken.Remove(spot);
        }

        internal static string Pack(string token, ShelfTheme theme, List<string> spots)
        {
            return Format + "|" + token + "|" + theme + "|" + string.Join(";", spots.ToArray());
        }

        /// <summary>False on an empty string, another format, an unknown theme or a spot it can't read.</summary>
        internal static bool Parse(string packed, out string token, out ShelfTheme theme, out string[] spots)
        {
            token = null;
            theme = ShelfTheme.Auto;
            spots = null;
            string[] parts = (packed ?? "").Split('|');
            if (parts.Length != 4 || parts[0] != Format || parts[1].Length == 0 || parts[2].Length == 0
                || !char.IsLetter(parts[2][0]) || !Enum.TryParse(parts[2], out theme) || !Enum.IsDefined(typeof(ShelfTheme), theme))
            {
                return false;
            }
            string[] list = parts[3].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string spot in list)
            {
                Vector3 at;
                Quaternion turn;
                if (!Read(spot, out at, out turn))
                {
                    return false;
                }
            }
            token = parts[1];
            spots = list;
            return true;
        }
    }
}
