/*
 * Builds an extra shelf out of primitive boxes with item volumes on its boards, and dresses it in
 * a themed look whose lights vary over time. Build creates the root (under the level's parent when
 * there is one), then a Body child holding every fixed part and an Item Volumes child, and paints
 * the body. Dress later replaces the Look child with a step, lamps and copies of the theme's
 * pieces from the Decors table, looked up by Piece.Key, and repaints the body in the theme's
 * palette. Dress returns the lights it made, and Animate rescales their intensities from the Base
 * each one holds. The small builders near the end exist only to write the Decors table compactly.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ExtraShelves
{
    /// <summary>
    /// One extra shelf, built from the engine's primitives with the preview's measurements
    /// (SettingsPanel.DrawPreview). Local axes: z across the shelf (z = 3.4395 is its left end seen
    /// from the front), y up from the floor, x from the open front (-0.45) to the back (+0.45).
    /// </summary>
    internal static class ShelfModel
    {
        internal const string RootName = "Extra Shelf";
        internal const float Width = 6.879f;
        internal const float Height = 3.903f;
        /// <summary>
        /// Build counts volumes from Boards and Across and never reads this constant, so the two
        /// must be kept in step by hand: 4 x 5 + 3 x 4 + 4 x 5 + 4 x 5 + 0 x 2 = 72.
        /// </summary>
        internal const int VolumeCount = 72;

        /// <summary>z of the four dividers between the five sections.</summary>
        internal static readonly float[] Dividers = { 1.983f, 0.661f, -0.661f, -1.983f };

        /// <summary>
        /// 3.4395, the z of each end; the end frames at ±(Half - 0.03), 0.06 thick, have their
        /// outer faces exactly on these planes.
        /// </summary>
        private const float Half = Width / 2f;
        /// <summary>
        /// Top of the plinth Frame (a box centred at Base / 2 and Base high), and so the floor of
        /// every section's lowest space.
        /// </summary>
        private const float Base = 0.4286f;
        /// <summary>
        /// Top face of the Trim slab at y 3.07, 0.04 high (3.07 + 0.02), so pieces placed by Top
        /// stand on it.
        /// </summary>
        private const float Ledge = 3.09f;
        /// <summary>
        /// z of each section's middle, from +z to -z like Dividers; Boards and Across are indexed
        /// in the same order.
        /// </summary>
        private static readonly float[] Centres = { 2.644f, 1.322f, 0f, -1.322f, -2.644f };
        /// <summary>
        /// Board heights per section; Build appends 3.05 as each section's closing top. Section 1
        /// has no board at 0.9375, so its lowest space runs from Base to 1.4646, and section 4 has
        /// one board, leaving the tall space under 2.4836.
        /// </summary>
        private static readonly float[][] Boards =
        {
            new[] { 0.9375f, 1.4646f, 1.9736f, 2.4836f },
            new[] { 1.4646f, 1.9736f, 2.4836f },
            new[] { 0.9375f, 1.4646f, 1.9736f, 2.4836f },
            new[] { 0.9375f, 1.4646f, 1.9736f, 2.4836f },
            new[] { 2.4836f },
        };
        /// <summary>Item volumes across each space of a section: 5 x 4 + 4 x 3 + 5 x 4 + 5 x 4 = 72;
        /// the last section's tall space stays free.</summary>
        private static readonly int[] Across = { 4, 3, 4, 4, 0 };

        /// <summary>
        /// How a glowing bit's light behaves in Animate: None gets no emission and no light, Steady
        /// keeps its Base intensity, and the other three vary it.
        /// </summary>
        internal enum Glow
        {
            None,
            Steady,
            Twinkle,
            Flicker,
            Pulse
        }

        /// <summary>A light that a theme piece gives, for the animation.</summary>
        internal sealed class Lit
        {
            public Light Light;
            /// <summary>
            /// The intensity Dress gave the light (0.35 x look.Glow); Animate always scales from
            /// this value, so its factors never build on one another.
            /// </summary>
            public float Base;
            public Glow Kind;
            /// <summary>
            /// Only Pulse reads this; Dress sets it to the copy index times 1.7, so copies of one
            /// piece pulse out of step.
            /// </summary>
            public float Phase;
        }

        /// <summary>The shelf itself: frame, back, header, dividers, boards and the 72 item volumes.</summary>
        internal static GameObject Build(Vector3 at, Quaternion turn, Palette pal)
        {
            // Part of the level, so it goes with it.
            var root = new GameObject(RootName);
            // With no LevelGenerator or no level parent the shelf stays at the scene root;
            // position and rotation are set afterwards in world space, so at and turn are world
            // values either way.
            if (LevelGenerator.Instance != null && LevelGenerator.Instance.LevelParent != null)
            {
                root.transform.SetParent(LevelGenerator.Instance.LevelParent.transform, false);
            }
            root.transform.position = at;
            root.transform.rotation = turn;
            // Body has to be the root's first child: Paint finds it with GetChild(0), and Item
            // Volumes and Look are only added after it.
            Transform body = Child(root.transform, "Body");
            // 0.04 deep at x 0.43, so the back panel spans x 0.41 to 0.45 and is flush with the
            // back face.
            Part(body, "Back", new Vector3(0.43f, Height / 2f, 0f), new Vector3(0.04f, Height, Width));
            Part(body, "Frame", new Vector3(0f, Base / 2f, 0f), new Vector3(0.9f, Base, Width));
            Part(body, "Frame", new Vector3(0f, Height / 2f, Half - 0.03f), new Vector3(0.9f, Height, 0.06f));
            Part(body, "Frame", new Vector3(0f, Height / 2f, -Half + 0.03f), new Vector3(0.9f, Height, 0.06f));
            // Top cap: 3.8715 + 0.063 / 2 = 3.903, the full Height; at x 0.25 with a depth of 0.4
            // it covers only x 0.05 to 0.45, the back half.
            Part(body, "Frame", new Vector3(0.25f, 3.8715f, 0f), new Vector3(0.4f, 0.063f, Width));
            // Spans y 3.05 to 3.85, from the top of the sections up to just under the cap, in the
            // same back half.
            Part(body, "Header", new Vector3(0.25f, 3.45f, 0f), new Vector3(0.4f, 0.8f, Width));
            // Spans y 3.05 to 3.09 across the whole depth, closing the sections from above; it is
            // the ledge that Top places stand on.
            Part(body, "Trim", new Vector3(0f, 3.07f, 0f), new Vector3(0.9f, 0.04f, Width));
            Part(body, "Trim", new Vector3(-0.44f, 0.4036f, 0f), new Vector3(0.03f, 0.05f, Width));
            Part(body, "Strip", new Vector3(-0.455f, 3.035f, 0f), new Vector3(0.02f, 0.03f, Width * 0.95f));
            foreach (float z in Dividers)
            {
                // Each divider runs from Base up to 3.05: centred at (0.4286 + 3.05) / 2 = 1.7393
                // and 2.6214 high.
                Part(body, "Frame", new Vector3(0f, (Base + 3.05f) / 2f, z), new Vector3(0.9f, 3.05f - Base, 0.05f));
            }

            Transform volumes = Child(root.transform, "Item Volumes");
            // In each section, every entry of tops closes one space whose floor is the previous
            // entry, starting at Base.
            for (int s = 0; s < Centres.Length; s++)
            {
                float floor = Base;
                // The appended 3.05 gets item volumes but no board, because the Trim slab already
                // closes the section there.
                var tops = new List<float>(Boards[s]) { 3.05f };
                foreach (float h in tops)
                {
                    if (h < 3.05f)
                    {
                        // The board's top face lies exactly at h (centre h - 0.02, 0.04 thick),
                        // and its 1.24 width fits between the dividers around the centre.
                        Part(body, "Board", new Vector3(0f, h - 0.02f, Centres[s]), new Vector3(0.86f, 0.04f, 1.24f));
                        Part(body, "Trim", new Vector3(-0.44f, h - 0.055f, Centres[s]), new Vector3(0.03f, 0.03f, 1.24f));
                    }
                    // A section with Across 0 runs this loop zero times, so it gets boards but no
                    // volumes and never divides by zero.
                    for (int i = 0; i < Across[s]; i++)
                    {
                        var v = new GameObject("Item Volume");
                        v.transform.SetParent(volumes, false);
                        // Volumes are spread evenly over 1.2 across the section, 0.01 above the
                        // floor. With Across 4 the offsets are (i - 1.5) x 0.3: -0.45, -0.15, 0.15
                        // and 0.45; with Across 3 they are (i - 1) x 0.4: -0.4, 0 and 0.4.
                        v.transform.localPosition = new Vector3(0f, floor + 0.01f, Centres[s] + (i - (Across[s] - 1) / 2f) * (1.2f / Across[s]));
                        v.AddComponent<ItemVolume>();
                    }
                    // The top of this space becomes the floor of the next one up.
                    floor = h;
                }
            }
            // Build's palette holds until Dress repaints the body with the theme's palette.
            Paint(root, pal);
            return root;
        }

        /// <summary>Colours the body's parts by their role in the palette.</summary>
        internal static void Paint(GameObject shelf, Palette pal)
        {
            // GetChild(0) is Body, so the Look's pieces keep their own colours; Renderer.material
            // gives each renderer its own material instance, so shelves never share colours.
            foreach (Renderer r in shelf.transform.GetChild(0).gameObject.GetComponentsInChildren<Renderer>())
            {
                string role = r.gameObject.name;
                // Any name other than the five tested gets the Strip colour, and Strip is the only
                // other name Build gives a body part.
                r.material.color = role == "Back" ? pal.Back : role == "Frame" ? pal.Frame : role == "Header" ? pal.Header
                    : role == "Board" ? pal.Board : role == "Trim" ? pal.Trim : pal.Strip;
            }
        }

        /// <summary>
        /// Builds the look anew: the theme's pieces that are switched on, as many copies as the
        /// amount gives, their glow, the two lamps and the step. Returns the lights to animate.
        /// </summary>
        internal static List<Lit> Dress(GameObject shelf, ShelfLook look)
        {
            var lit = new List<Lit>();
            // Destroy takes effect only at the end of the frame, so the old look is renamed first;
            // otherwise a Find("Look") later in the same frame could still return it.
            Transform old = shelf.transform.Find("Look");
            if (old != null)
            {
                old.name = "Look (old)";
                Object.Destroy(old.gameObject);
            }
            Transform dress = Child(shelf.transform, "Look");
            // Paint covers only the body; the step, lamps and pieces below take their colours from
            // this palette directly.
            Palette pal = Themes.PaletteOf(look.Theme);
            Paint(shelf, pal);

            if (look.Step)
            {
                // 30 cm high, 10 cm in front of the shelf, with a slope down to the floor in front.
                Part(dress, "Step", new Vector3(-0.9f, 0.15f, 0f), new Vector3(0.7f, 0.3f, 6f), pal.Frame, false);
                Transform slope = Part(dress, "Step Slope", new Vector3(-1.55f, 0.15f, 0f), new Vector3(0.67f, 0.04f, 6f), pal.Trim, false);
                // An angle of 26.57° has a tangent of 0.5: the 0.67 long slope, centred at x -1.55
                // and y 0.15, drops about 0.3 over 0.6, from the step's front edge at x -1.25 and
                // y 0.3 down to the floor near x -1.85.
                slope.localRotation = Quaternion.Euler(0f, 0f, 26.57f);
            }
            if (look.Lamps)
            {
                // Two lamps under the front of the top cap, 1.7 each side of the middle.
                foreach (float z in new[] { 1.7f, -1.7f })
                {
                    Transform lamp = Part(dress, "Shelf Lamp", new Vector3(-0.55f, 3.84f, z), new Vector3(0.3f, 0.06f, 0.3f), pal.Accent, true);
                    // These lamp lights are not added to lit, so Animate never changes them.
                    Light l = lamp.gameObject.AddComponent<Light>();
                    l.color = new Color(1f, 0.92f, 0.8f);
                    l.intensity = 1.2f;
                    l.range = 4.5f;
                }
            }
            // With no amount, the step and lamps are still built and the body is still painted,
            // but no pieces are placed and the log line below is skipped.
            if (look.Amount <= 0f)
            {
                return lit;
            }
            foreach (Piece piece in Themes.Catalog)
            {
                Decor d;
                // Pieces of another theme, pieces switched off and keys without an entry in Decors
                // are all skipped.
                if (piece.Theme != look.Theme || !look.PieceOn(piece) || !Decors.TryGetValue(piece.Key, out d))
                {
                    continue;
                }
                // A few takes every other place, lots adds the places around the shelf.
                int n = Mathf.Clamp(Mathf.RoundToInt(d.Places.Length * look.Amount), 1, d.Places.Length + d.More.Length);
                for (int i = 0; i < n; i++)
                {
                    // Under an Amount of 1 the copies take places 0, 2, 4 and so on, wrapping by
                    // the number of places; 4 places and n = 2 give places 0 and 2. Copies past
                    // the places, which are only possible when Amount is over 1, take More in
                    // order.
                    Vector3 anchor = i < d.Places.Length ? d.Places[look.Amount < 1f ? i * 2 % d.Places.Length : i] : d.More[i - d.Places.Length];
                    Transform copy = Child(dress, piece.Label);
                    copy.localPosition = anchor;
                    // At most one light per glow kind per copy: the classic sign's dozens of
                    // twinkling bulbs share one Twinkle light, and its panel gets one Steady
                    // light.
                    var kinds = new HashSet<Glow>();
                    foreach (Bit b in d.Bits)
                    {
                        // Colours cycle by copy index, so two-coloured presents alternate red and
                        // blue from one copy to the next.
                        Color c = b.Colors[i % b.Colors.Length];
                        // Loose parts keep no collider; cube bits are named Piece and other shapes
                        // by their primitive type.
                        Transform t = Part(copy, b.Shape == PrimitiveType.Cube ? "Piece" : b.Shape.ToString(), b.At, b.Size, c, true, b.Shape);
                        // A bit with no glow, or a look with Glow at or below 0, gets plain colour
                        // only, with no emission or light.
                        if (b.Glow == Glow.None || look.Glow <= 0f)
                        {
                            continue;
                        }
                        Material m = t.GetComponent<Renderer>().material;
                        m.EnableKeyword("_EMISSION");
                        // The emission is the bit's own colour scaled by the look's Glow, so a
                        // Glow of 2 doubles its brightness.
                        m.SetColor("_EmissionColor", c * look.Glow);
                        // Glow lights are made only when the look has lamps; without them bits
                        // still shine through emission but Animate gets nothing to change.
                        if (look.Lamps && kinds.Add(b.Glow))
                        {
                            Light l = t.gameObject.AddComponent<Light>();
                            l.color = c;
                            l.range = 1.5f;
                            l.intensity = 0.35f * look.Glow;
                            lit.Add(new Lit { Light = l, Base = l.intensity, Kind = b.Glow, Phase = i * 1.7f });
                        }
                    }
                }
            }
            if (look.Log)
            {
                // childCount counts every direct child of the new look, so the step, slope and
                // lamps are included in the pieces.
                ShelfEnv.Log("Shelf at " + shelf.transform.position + ": " + look.Theme + " theme, " + dress.childCount + " pieces, " + lit.Count + " glow lights.");
            }
            return lit;
        }

        /// <summary>One of the ten small updates a second: bulbs twinkle, candles flicker, fireworks pulse.</summary>
        internal static void Animate(List<Lit> lit, float time)
        {
            foreach (Lit l in lit)
            {
                // A light destroyed along with an older look compares equal to null through
                // Unity's object check, so a list from an earlier Dress is simply skipped.
                if (l.Light == null)
                {
                    continue;
                }
                // Twinkle drops to 0.35 on about 30% of calls and is full otherwise; Flicker is
                // uniform between 0.7 and 1.1; Pulse swings between 0.1 and 1.0 with a period of
                // 2π / 3, about 2.1 s; Steady stays at 1.
                float f = l.Kind == Glow.Twinkle ? (Random.value < 0.3f ? 0.35f : 1f)
                    : l.Kind == Glow.Flicker ? Random.Range(0.7f, 1.1f)
                    : l.Kind == Glow.Pulse ? 0.55f + 0.45f * Mathf.Sin(time * 3f + l.Phase) : 1f;
                l.Light.intensity = l.Base * f;
            }
        }

        private static Transform Child(Transform parent, string name)
        {
            var g = new GameObject(name);
            g.transform.SetParent(parent, false);
            return g.transform;
        }

        private static Transform Part(Transform parent, string name, Vector3 center, Vector3 size)
        {
            // Body parts are white and keep their colliders; Paint colours them afterwards.
            return Part(parent, name, center, size, Color.white, false);
        }

        /// <summary>A primitive; loose decoration keeps no collider, so it never blocks a player.</summary>
        private static Transform Part(Transform parent, string name, Vector3 center, Vector3 size, Color c, bool loose, PrimitiveType shape = PrimitiveType.Cube)
        {
            GameObject g = GameObject.CreatePrimitive(shape);
            g.name = name;
            g.transform.SetParent(parent, false);
            g.transform.localPosition = center;
            // Unity's cylinder primitive is two units tall, so its y scale is halved to make
            // size.y its true height; spheres and other shapes are scaled by size as given.
            g.transform.localScale = shape == PrimitiveType.Cylinder ? new Vector3(size.x, size.y / 2f, size.z) : size;
            g.GetComponent<Renderer>().material.color = c;
            if (loose)
            {
                // Destroy removes the collider at the end of the frame, not at once.
                Object.Destroy(g.GetComponent<Collider>());
            }
            return g.transform;
        }

        /// <summary>One primitive of a piece, relative to the piece's place; colours go round the copies.</summary>
        private sealed class Bit
        {
            public PrimitiveType Shape;
            /// <summary>
            /// Relative to the copy's place; Row changes only its z.
            /// </summary>
            public Vector3 At;
            public Vector3 Size;
            public Color[] Colors;
            public Glow Glow;
        }

        /// <summary>Where the copies of a piece stand (Places, then More for lots) and what one copy is.</summary>
        private sealed class Decor
        {
            /// <summary>
            /// Places are used first and More only when the amount asks for more copies than there
            /// are places.
            /// </summary>
            public Vector3[] Places;
            public Vector3[] More;
            public Bit[] Bits;
        }

        private static Decor D(Vector3[] places, Vector3[] more, params Bit[] bits)
        {
            // A null More becomes an empty array, so Dress can always read More.Length.
            return new Decor { Places = places, More = more ?? new Vector3[0], Bits = bits };
        }

        private static Bit B(PrimitiveType shape, float y, float sx, float sy, params Color[] colors)
        {
            // The x and z sizes are both sx, giving a round or square cross-section; Wide widens
            // it along z afterwards.
            return new Bit { Shape = shape, At = new Vector3(0f, y, 0f), Size = new Vector3(sx, sy, sx), Colors = colors };
        }

        private static Bit Glowing(Glow glow, Bit b)
        {
            b.Glow = glow;
            return b;
        }

        private static Bit Wide(float sz, Bit b)
        {
            // The bit is changed in place and returned, so calls can be nested inside D.
            b.Size.z = sz;
            return b;
        }

        private static Bit Ball(float y, float d, params Color[] colors)
        {
            return B(PrimitiveType.Sphere, y, d, d, colors);
        }

        /// <summary>Places at height y (x in front of the header), at the given z.</summary>
        private static Vector3[] At(float x, float y, params float[] z)
        {
            var list = new Vector3[z.Length];
            for (int i = 0; i < z.Length; i++)
            {
                // Every place shares x and y; only z differs.
                list[i] = new Vector3(x, y, z[i]);
            }
            return list;
        }

        /// <summary>Places on the top ledge.</summary>
        private static Vector3[] Top(params float[] z)
        {
            // x -0.2 stands in front of the header's face at x 0.05, on the ledge at height Ledge.
            return At(-0.2f, Ledge, z);
        }

        /// <summary>Places on the floor beside the shelf's two ends.</summary>
        private static Vector3[] Ends(int count)
        {
            var list = new Vector3[count];
            for (int i = 0; i < count; i++)
            {
                // Alternate ends, moving outwards in pairs by integer division: i = 0 gives z
                // 3.7895, i = 1 gives -3.7895, i = 2 gives 4.2395 and i = 3 gives -4.2395.
                list[i] = new Vector3(0f, 0f, (i % 2 == 0 ? 1f : -1f) * (Half + 0.35f + i / 2 * 0.45f));
            }
            return list;
        }

        /// <summary>A row of small bulbs or blooms along z.</summary>
        private static Bit[] Row(float half, float y, float step, float d, Glow glow, params Color[] colors)
        {
            var bits = new List<Bit>();
            // The extra 0.001 keeps the last step against rounding drift: Row(1.05, ..., 0.21)
            // gives 11 bulbs from -1.05 to 1.05, and Row(0.12, ..., 0.08) gives eggs at -0.12,
            // -0.04, 0.04 and 0.12.
            for (float z = -half; z <= half + 0.001f; z += step)
            {
                // Each bulb gets one colour, cycling along the row by its index, so a row looks
                // the same in every copy.
                Bit b = Glowing(glow, Ball(y, d, colors[bits.Count % colors.Length]));
                b.At.z = z;
                bits.Add(b);
            }
            return bits.ToArray();
        }

        private static Bit[] With(Bit[] a, params Bit[] b)
        {
            // Concatenates without changing either array, so a row can be combined with further
            // bits.
            var list = new List<Bit>(a);
            list.AddRange(b);
            return list.ToArray();
        }

        /// <summary>
        /// Short aliases used only to keep the Decors entries compact.
        /// </summary>
        private const PrimitiveType Cube = PrimitiveType.Cube;
        private const PrimitiveType Cyl = PrimitiveType.Cylinder;
        private static readonly Color Gold = new Color(1f, 0.86f, 0.48f);
        private static readonly Color Snow = new Color(0.93f, 0.95f, 1f);
        private static readonly Color Wood = new Color(0.55f, 0.36f, 0.22f);
        private static readonly Color Fir = new Color(0.08f, 0.40f, 0.16f);
        private static readonly Color Cyan = new Color(0.25f, 0.95f, 1f);
        private static readonly Color Pink = new Color(1f, 0.25f, 0.65f);
        private static readonly Color[] Toys = { new Color(0.2f, 0.5f, 0.95f), new Color(0.9f, 0.2f, 0.2f), new Color(0.7f, 0.35f, 0.9f), new Color(1f, 0.55f, 0.15f) };
        /// <summary>
        /// Eggs feeds both the baskets, one colour per egg along the row, and the eggs, where
        /// Eggs[1] and Eggs[2] alternate by copy.
        /// </summary>
        private static readonly Color[] Eggs = { new Color(0.98f, 0.70f, 0.78f), new Color(0.70f, 0.85f, 1f), new Color(1f, 0.92f, 0.5f), new Color(0.72f, 0.92f, 0.72f) };

        /// <summary>The pieces roughly as SettingsPanel.Figures draws them, by Piece.Key.</summary>
        private static readonly Dictionary<string, Decor> Decors = new Dictionary<string, Decor>
        {
            ["classic.sign"] = D(At(0f, 3.17f, 0f), null, With(With(Row(1.5f, 0.59f, 0.21f, 0.05f, Glow.Twinkle, Gold), Row(1.5f, 0.04f, 0.21f, 0.05f, Glow.Twinkle, Gold)),
                Wide(3.1f, B(Cube, 0.315f, 0.04f, 0.63f, new Color(0.03f, 0.03f, 0.05f))), Glowing(Glow.Steady, Wide(2f, B(Cube, 0.32f, 0.06f, 0.26f, Cyan))))),
            ["classic.rings"] = D(At(0f, 3.6f, 2.5f, -2.5f), null, Glowing(Glow.Steady, B(Cyl, 0f, 0.34f, 0.02f, Gold)), Glowing(Glow.Steady, Ball(0f, 0.12f, Cyan, Pink))),
            ["classic.figures"] = D(Top(3.02f, -2.2f, 2.62f, -1.86f), Ends(2), B(Cyl, 0.12f, 0.12f, 0.24f, Toys), Ball(0.33f, 0.18f, Toys)),
            ["classic.lavalamp"] = D(Top(2.12f), null, B(Cyl, 0.08f, 0.1f, 0.16f, new Color(0.85f, 0.12f, 0.12f)), Glowing(Glow.Steady, Ball(0.26f, 0.2f, new Color(0.8f, 0.9f, 1f)))),
            ["classic.plant"] = D(Top(-3.05f), Ends(2), B(Cyl, 0.065f, 0.1f, 0.13f, new Color(0.72f, 0.38f, 0.22f)), B(Cube, 0.275f, 0.06f, 0.29f, new Color(0.2f, 0.55f, 0.2f))),
            ["christmas.tree"] = D(Top(0f), Ends(2), B(Cube, 0.21f, 0.46f, 0.22f, Fir), B(Cube, 0.38f, 0.35f, 0.22f, Fir), B(Cube, 0.55f, 0.24f, 0.22f, Fir),
                Glowing(Glow.Steady, Ball(0.74f, 0.13f, new Color(1f, 0.8f, 0.25f)))),
            ["christmas.snowmen"] = D(Top(1.7f, -1.7f), Ends(2), Ball(0.13f, 0.28f, Color.white), Ball(0.34f, 0.2f, Color.white), Ball(0.5f, 0.15f, Color.white), B(Cube, 0.63f, 0.1f, 0.1f, Color.black)),
            ["christmas.presents"] = D(Top(0.72f, -0.72f), Ends(4), B(Cube, 0.1f, 0.24f, 0.2f, new Color(0.8f, 0.1f, 0.1f), new Color(0.2f, 0.35f, 0.8f))),
            ["christmas.globes"] = D(Top(1.22f, -1.22f), null, B(Cube, 0.03f, 0.16f, 0.06f, new Color(0.4f, 0.25f, 0.13f)), Ball(0.16f, 0.2f, new Color(0.75f, 0.88f, 1f, 0.75f))),
            ["christmas.lights"] = D(At(-0.44f, 3.01f, 2.15f, -2.15f, 0f), At(-0.46f, 0.35f, 1.07f, -1.07f), Row(1.05f, 0f, 0.21f, 0.06f, Glow.Twinkle, new Color(1f, 0.25f, 0.2f), new Color(1f, 0.8f, 0.3f))),
            ["halloween.pumpkins"] = D(Top(1.7f, -1.7f, 2.85f, -2.85f), Ends(4), Ball(0.15f, 0.3f, new Color(0.95f, 0.45f, 0.05f)), Glowing(Glow.Flicker, Ball(0.15f, 0.1f, new Color(1f, 0.7f, 0.25f)))),
            ["halloween.ghost"] = D(Top(0f), null, B(Cube, 0.25f, 0.3f, 0.39f, Snow), Ball(0.5f, 0.26f, Snow)),
            ["halloween.spiders"] = D(At(-0.44f, 2.6f, -3f, 3f, -1.8f, 1.8f, -0.6f, 0.6f), null, B(Cube, 0.22f, 0.005f, 0.44f, Snow), Ball(0f, 0.09f, Color.black)),
            ["spring.flowers"] = D(Top(1.825f, -1.825f), Ends(2), With(Row(1.25f, 0.3f, 0.27f, 0.09f, Glow.None, new Color(0.98f, 0.55f, 0.70f), new Color(1f, 0.85f, 0.25f), Color.white, new Color(0.72f, 0.58f, 0.95f)),
                Wide(2.85f, B(Cube, 0.06f, 0.3f, 0.12f, Wood)))),
            ["spring.birdhouse"] = D(Top(0f), null, B(Cube, 0.36f, 0.2f, 0.24f, new Color(0.55f, 0.75f, 0.95f)), B(Cube, 0.52f, 0.26f, 0.08f, new Color(0.92f, 0.42f, 0.38f)), B(Cyl, 0.12f, 0.03f, 0.24f, Wood)),
            ["easter.bunny"] = D(Top(0f), Ends(2), Ball(0.16f, 0.28f, Snow), Ball(0.38f, 0.18f, Snow), B(Cube, 0.555f, 0.05f, 0.21f, Snow)),
            ["easter.baskets"] = D(Top(1.7f, -1.7f), null, With(Row(0.12f, 0.11f, 0.08f, 0.1f, Glow.None, Eggs), B(Cube, 0.035f, 0.34f, 0.07f, new Color(0.62f, 0.45f, 0.22f)))),
            ["easter.eggs"] = D(Top(0.62f, -0.62f), Ends(2), B(PrimitiveType.Capsule, 0.14f, 0.2f, 0.24f, Eggs[1], Eggs[2]), B(Cyl, 0.135f, 0.21f, 0.03f, Color.white)),
            ["easter.chicks"] = D(Top(1.15f, -1.15f), Ends(2), Ball(0.08f, 0.1f, new Color(1f, 0.88f, 0.25f))),
            ["newyear.banner"] = D(At(-0.03f, 3.45f, 0f), null, Glowing(Glow.Steady, Wide(1.1f, B(Cube, 0f, 0.02f, 0.36f, new Color(1f, 0.78f, 0.25f, 0.85f))))),
            ["newyear.discoballs"] = D(Top(1.75f, -1.75f), Ends(2), Ball(0.27f, 0.3f, new Color(0.85f, 0.87f, 0.92f)), B(Cyl, 0.06f, 0.04f, 0.12f, Color.black)),
            ["newyear.fireworks"] = D(At(-0.05f, 3.45f, 1.05f, -1.05f, 2.45f, -2.45f), null, Glowing(Glow.Pulse, Ball(0f, 0.3f, new Color(1f, 0.3f, 0.75f, 0.7f)))),
            ["newyear.champagne"] = D(Top(3f, -3f), Ends(2), B(Cyl, 0.13f, 0.08f, 0.26f, new Color(0.12f, 0.30f, 0.16f)), B(Cyl, 0.31f, 0.03f, 0.1f, Gold)),
        };
    }
}
