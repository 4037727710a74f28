using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExtraShelves.Tests
{
    /// <summary>Each test starts the Host afresh in its own BepInEx folder and types its commands.</summary>
    public abstract class World : IDisposable
    {
        protected readonly StringWriter Log = new StringWriter();
        private readonly TextWriter _console = Console.Out;
        protected readonly string Root = Path.Combine(Path.GetTempPath(), "ess-" + Guid.NewGuid().ToString("N"));

        protected World()
        {
            // Tests run on a fixed day: 15 Dec 2026, Christmas by date, Spring and Easter locked.
            Themes.Clock = () => new DateTime(2026, 12, 15, 12, 0, 0);
            Console.SetOut(Log);
            Paths.BepInExRootPath = Root;
            Host.Start();
        }

        public void Dispose()
        {
            Engine.Reset();
            Themes.Clock = () => DateTime.Now;
            Console.SetOut(_console);
            Directory.Delete(Root, true);
        }

        internal static Settings O => ExtraShelvesPlugin.Options;

        protected string Cfg => File.ReadAllText(Path.Combine(Root, "config", ExtraShelvesPlugin.Guid + ".cfg"));

        protected static void Do(params string[] lines)
        {
            foreach (string line in lines) Host.Do(line);
        }

        protected static string Screen => string.Join("\n", GUIUtility.drawnTexts.Select(d => d.text));

        /// <summary>Clicks the middle of the first place where the text was drawn.</summary>
        protected static void Click(string text)
        {
            Rect r = GUIUtility.drawnTexts.First(d => d.text == text).rect;
            Do(FormattableString.Invariant($"click {r.center.x} {r.center.y}"), "frames 1");
        }

        protected static int Items(string name) => UnityEngine.Object.FindObjectsOfType<ItemAttributes>().Count(i => i.item.itemName == name);

        /// <summary>The active objects of that name on the extra shelves' current looks.</summary>
        protected static int OnShelves(string name) => UnityEngine.Object.FindObjectsOfType<Transform>()
            .Count(t => t.name == name && t.parent != null && t.parent.name == "Look");
    }
}
