/*
 * Sets up the mod once, keeps it alive across scene loads, and drives its per-frame work. Awake
 * detaches and persists the object, builds Settings, points ShelfEnv's log, warning and removal
 * callbacks at this plugin and at Placer.Forget, installs ShopHooks, and subscribes Shelves to
 * look changes. OnDestroy uninstalls the hooks again. Start shows a Notice when ShopHooks reports
 * another shop mod. Update polls the panel key, then ticks ShelfSync before Shelves, logging only
 * its first exception.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace ExtraShelves
{
    [BepInPlugin(Guid, Name, Version)]
    public sealed class ExtraShelvesPlugin : BaseUnityPlugin
    {
        public const string Guid = "Sytelin.ExtraShopShelves";
        public const string Name = "EXTRA SHOP SHELVES";
        public const string Version = "1.0.0";

        /// <summary>
        /// These are static so code outside this instance can reach them; they stay null until
        /// Awake has run.
        /// </summary>
        internal static ManualLogSource Log;
        internal static Settings Options;
        internal static ExtraShelvesPlugin Self;

        private GameObject _panelObject;
        private SettingsPanel _panel;
        /// <summary>
        /// Set by the first exception in Update, so an error that repeats every frame is logged
        /// once and later ones are dropped.
        /// </summary>
        private bool _errorLogged;

        private void Awake()
        {
            // DontDestroyOnLoad only works on root objects, so the parent is cleared before it is
            // called.
            transform.parent = null;
            gameObject.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(gameObject);

            Self = this;
            Log = Logger;
            Options = new Settings(Config);

            // The lambdas read Log when they run, not when they are created, and Log is assigned
            // just above.
            ShelfEnv.Log = s => Log.LogInfo(s);
            ShelfEnv.Warn = s => Log.LogWarning(s);
            ShelfEnv.Removed = Placer.Forget;

            ShopHooks.Install();

            Options.LookChanged += Shelves.LookChanged;
            Log.LogInfo(Name + " " + Version + " loaded. Panel key: " + Options.PanelKey.Value + ".");
        }

        private void Start()
        {
            try
            {
                ShopHooks.CheckOthers();
                if (ShopHooks.FoundOther != null)
                {
                    Notice.Show(ShopHooks.Advice);
                }
            }
            catch
            {
            }
        }

        private void Update()
        {
            try
            {
                // Skipped while SettingsPanel.Rebinding is true, so the key pressed during
                // rebinding does not also toggle the panel.
                if (!SettingsPanel.Rebinding && InputCompat.Pressed(Options.PanelKey.Value))
                {
                    TogglePanel();
                }

                ShelfSync.Tick();
                Shelves.Tick();
            }
            catch (System.Exception e)
            {
                if (!_errorLogged)
                {
                    _errorLogged = true;
                    Log.LogWarning(Name + ": update skipped after an error: " + e.GetType().Name + ": " + e.Message);
                }
            }
        }

        internal void TogglePanel()
        {
            // The panel is built on first use and parented to the plugin, so it persists with it.
            // It starts inactive, so SettingsPanel's Awake and OnEnable only run when it is first
            // shown, just before Opened.
            if (_panelObject == null)
            {
                _panelObject = new GameObject("ExtraShopShelves Panel");
                _panelObject.hideFlags = HideFlags.HideAndDontSave;
                _panelObject.transform.SetParent(transform, false);
                _panelObject.SetActive(false);
                _panel = _panelObject.AddComponent<SettingsPanel>();
            }

            if (!_panelObject.activeSelf)
            {
                _panelObject.SetActive(true);
                _panel.Opened();
            }
            else
            {
                // Closing runs while the panel is still active, before it is switched off.
                _panel.Closing();
                _panelObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            // Self is cleared only if it still points to this instance, so destroying a second
            // copy does not wipe a live one.
            if (Self == this)
            {
                Self = null;
            }

            ShopHooks.Uninstall();
        }
    }
}
