/*
 * Draws the mod's settings as one scaled IMGUI window, with a page list on the left and the chosen
 * page's cards on the right, and writes every change back into BepInEx config entries. While
 * DrawWindow runs a page, Card and Below only queue their work in _collect and _tail. FlushCards
 * then sorts the queued cards by the saved per-page order, moves at most one card during a drag
 * and draws them, and the queued tail actions run after the cards. Row widgets such as Switch,
 * SliderRow, Chip and ValueBox all write through Set, which changes an entry without writing the
 * file and schedules a save 0.8 s later; Update, Closing or quitting performs it. Opened and
 * Closing bracket each session: they load and store the window rect, the open tab and the pointer
 * lock state, and Opened installs the Harmony hover prefix once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;
using UnityEngine.InputSystem;

namespace ExtraShelves
{
    /// <summary>The mod's settings panel: pages of cards with switches, sliders, the theme choice and
    /// reset buttons, with a preview of the shelf. The same settings are also in the game's Mods menu.</summary>
    internal sealed class SettingsPanel : MonoBehaviour
    {
        /// <summary>
        /// Cards queued by Card while a page is being drawn; non-null only inside DrawWindow's page
        /// call. While null, Card draws its card at once.
        /// </summary>
        private List<CardRec> _collect;
        /// <summary>
        /// Actions queued by Below during a page draw. They run after FlushCards, so a page's reset
        /// button stays under the cards even after the cards are reordered.
        /// </summary>
        private List<Action> _tail;

        /// <summary>
        /// Title is the card's identity: it forms the fold key and the card-order entry, so two
        /// cards on one page must not share it. Shown, when given, replaces the title only in the
        /// visible caption. Outside collection the card is drawn at once under _cardTab, the tab of
        /// the last flush, or under "" before any flush.
        /// </summary>
        private void Card(string title, Action body, string note = null, string shown = null)
        {
            var rec = new CardRec { Title = title, Shown = shown, Note = note, Body = body };
            // Queued cards are drawn later by FlushCards in the saved order.
            if (_collect != null) { _collect.Add(rec); return; }
            DrawCard(rec, _cardTab ?? "");
        }

        /// <summary>
        /// Same collect-or-run rule as Card: queued during a page draw, run immediately otherwise.
        /// </summary>
        private void Below(Action a)
        {
            if (_tail != null) { _tail.Add(a); return; }
            a();
        }

        /// <summary>
        /// Tab passed to the most recent FlushCards. It is set even when that tab had no cards.
        /// </summary>
        private string _cardTab;
        /// <summary>
        /// Config strings last parsed or written. LoadCardState compares against them and reparses
        /// only when the setting text has changed, for example after an edit in another settings
        /// UI.
        /// </summary>
        private string _ordersSrc, _foldedSrc;
        /// <summary>
        /// Key ("tab/title") of the card whose title received the mouse press, or null. Only that
        /// card's TitleInput reacts to the following drag and release events.
        /// </summary>
        private string _pressKey;
        /// <summary>
        /// Point of the press. A drag starts only after the pointer has moved more than 8 units
        /// away from it.
        /// </summary>
        private Vector2 _pressPos;
        /// <summary>
        /// True only once a press on an unlocked card has moved past the 8-unit threshold. It turns
        /// a later release into the end of a drag instead of a fold toggle.
        /// </summary>
        private bool _dragging;
        /// <summary>
        /// Latest pointer y seen by the dragged card's title, in the card layout's coordinates.
        /// </summary>
        private float _dragY;
        /// <summary>
        /// Pointer distance below the card's top edge at the press, so the card follows the pointer
        /// without jumping. It is 12 when the card has no recorded rect yet.
        /// </summary>
        private float _grabDY;

        /// <summary>
        /// Parses both card settings into _orders and _folded. The order string has the form
        /// "tab:title|title;tab:title". For example, "Shop:Now|Shelves;Items:Shuffle the shop"
        /// gives two tabs. Fold keys are "|"-separated "tab/title" strings.
        /// </summary>
        private void LoadCardState()
        {
            // A null setting counts as empty, which clears all orders.
            var s = P.CardOrder.Value ?? "";
            if (s != _ordersSrc)
            {
                _ordersSrc = s; _orders.Clear();
                foreach (var part in s.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var k = part.IndexOf(':');
                    // A part is kept only if its colon is not the first character, so a tab name
                    // is never empty. If a tab appears twice, the later part wins.
                    if (k > 0) _orders[part.Substring(0, k)] = new List<string>(
                        part.Substring(k + 1).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }
            var f = P.CardsFolded.Value ?? "";
            if (f != _foldedSrc)
            {
                _foldedSrc = f; _folded.Clear();
                foreach (var part in f.Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries)) _folded.Add(part);
            }
        }

        /// <summary>
        /// Rebuilds the order string from _orders and skips tabs with empty lists. _ordersSrc is
        /// updated first so the next LoadCardState does not reparse this program's own write.
        /// </summary>
        private void SaveOrders()
        {
            var parts = new List<string>();
            // Each tab becomes "tab:title|title|...", and tabs are joined with ';' in dictionary
            // enumeration order.
            foreach (var kv in _orders) if (kv.Value.Count > 0) parts.Add(kv.Key + ":" + string.Join("|", kv.Value.ToArray()));
            _ordersSrc = string.Join(";", parts.ToArray()); Set(P.CardOrder, _ordersSrc);
        }

        /// <summary>
        /// Joins the folded keys with '|' in HashSet enumeration order and stores the result the
        /// same way as SaveOrders, with the source string updated first.
        /// </summary>
        private void SaveFolded()
        {
            _foldedSrc = string.Join("|", new List<string>(_folded).ToArray()); Set(P.CardsFolded, _foldedSrc);
        }

        /// <summary>
        /// Clears both structures and writes empty strings, so every page falls back to the order
        /// in which its page method adds cards, and every card opens.
        /// </summary>
        internal void ResetCards() { _orders.Clear(); _folded.Clear(); SaveOrders(); SaveFolded(); }

        /// <summary>
        /// Runs after a page has queued its cards. It sorts them by the saved order for this tab,
        /// applies one swap when a dragged card has passed a neighbour's midpoint, and then draws
        /// every card.
        /// </summary>
        private void FlushCards(List<CardRec> list, string tab)
        {
            // Set before the empty check so that later direct Card calls use this tab in their
            // keys.
            _cardTab = tab;
            // No cards means no order or drag work at all.
            if (list == null || list.Count == 0) return;
            LoadCardState();
            List<string> ord;
            _orders.TryGetValue(tab, out ord);
            if (ord != null && ord.Count > 0)
            {
                var pairs = new List<KeyValuePair<int, CardRec>>();
                for (int i = 0; i < list.Count; i++)
                {
                    // Titles found in the saved order take their index there. Unknown titles take
                    // 100000 plus their queue index, so they follow the known ones in queue order.
                    // Example: saved [B, A] with queue [A, B, C] gives keys A=1, B=0, C=100002,
                    // which draws B, A, C.
                    int p = ord.IndexOf(list[i].Title);
                    pairs.Add(new KeyValuePair<int, CardRec>(p < 0 ? 100000 + i : p, list[i]));
                }
                pairs.Sort((a, b) => a.Key.CompareTo(b.Key));
                list = new List<CardRec>();
                foreach (var kv in pairs) list.Add(kv.Value);
            }
            // Swaps happen only on Layout events, so that frame's Layout and Repaint see the same
            // list. At most one swap happens per 0.1 s of unscaled time, and only after at least
            // two more frames. That gap gives DrawCard time to record the moved cards' new rects
            // before the next comparison.
            if (_dragging && _pressKey != null && Event.current.type == EventType.Layout
                && Time.unscaledTime - _swapAt > 0.10f && Time.frameCount > _swapFrame + 2)
            {
                int dragIdx = list.FindIndex(c => Key(tab, c.Title) == _pressKey);
                Rect dragRect;
                if (dragIdx >= 0 && _cardRects.TryGetValue(_pressKey, out dragRect))
                {
                    // Vertical centre the dragged card would have if its top followed the pointer:
                    // pointer minus grab offset, plus half its height.
                    float center = _dragY - _grabDY + dragRect.height * 0.5f;
                    int target = -1;
                    Rect nr;
                    // Only direct neighbours are checked: first the next card, by moving down past
                    // its midpoint, then the previous one, by moving up above its midpoint. A fast
                    // drag therefore moves one slot per swap.
                    if (dragIdx + 1 < list.Count && _cardRects.TryGetValue(Key(tab, list[dragIdx + 1].Title), out nr)
                        && center > nr.y + nr.height * 0.5f) { target = dragIdx + 1; }
                    else
                    {
                        Rect pr;
                        if (dragIdx > 0 && _cardRects.TryGetValue(Key(tab, list[dragIdx - 1].Title), out pr)
                            && center < pr.y + pr.height * 0.5f) target = dragIdx - 1;
                    }
                    if (target >= 0)
                    {
                        string otherKey = Key(tab, list[target].Title);
                        Rect other = _cardRects[otherKey];
                        // Gap is the spacing between the two cards. q is the top the other card
                        // will have after the swap: moving down, it takes the dragged card's old
                        // top; moving up, it sits below the dragged card at other.y + dragged
                        // height + gap.
                        float gap = target > dragIdx
                            ? other.y - dragRect.yMax : dragRect.y - other.yMax;
                        float q = target > dragIdx ? dragRect.y : other.y + dragRect.height + gap;
                        float old;
                        _cardOff.TryGetValue(otherKey, out old);
                        // The offset keeps the other card drawn where it was, and CardOffset then
                        // eases it to its new place. Example: dragged card at y 0, height 100;
                        // next card at y 110, so gap 10 and q 0. The next card's offset becomes
                        // 110 + 0 - 0 = 110, and it slides up from there.
                        _cardOff[otherKey] = other.y + old - q;
                        var mv = list[dragIdx]; list.RemoveAt(dragIdx); list.Insert(target, mv);
                        var names = new List<string>();
                        foreach (var c in list) names.Add(c.Title);
                        // The whole current title list is saved for this tab, including titles
                        // that were not in the saved order before.
                        _orders[tab] = names; SaveOrders();
                        // Start of the throttle window checked above.
                        _swapAt = Time.unscaledTime; _swapFrame = Time.frameCount;
                    }
                }
            }
            foreach (var c in list) DrawCard(c, tab);
        }

        /// <summary>
        /// Fold and order key of a card, for example "Shop/Now". Because the tab is part of the
        /// key, the same card title on two pages keeps separate fold state.
        /// </summary>
        private static string Key(string tab, string title) { return tab + "/" + title; }

        /// <summary>
        /// Draws one card: caption, title input, then the body unless folded. It also records the
        /// card's laid-out rect for drag hit tests.
        /// </summary>
        private void DrawCard(CardRec c, string tab)
        {
            string key = Key(tab, c.Title);
            // Called per card so a change to the settings text made elsewhere shows up here too;
            // parsing is skipped when the text is unchanged.
            LoadCardState();
            // CardOffset returns 0 outside Repaint, so Layout and input events use the unshifted
            // layout. The translation changes only where the card is painted.
            float off = CardOffset(key);
            var oldM = GUI.matrix;
            // Offsets under half a unit are not applied, which leaves the matrix untouched for
            // settled cards.
            bool moved = Mathf.Abs(off) > 0.5f;
            if (moved) GUI.matrix = oldM * Matrix4x4.Translate(new Vector3(0f, off, 0f));
            GUILayout.BeginVertical(_cardSt);
            bool isFolded = _folded.Contains(key);
            // Caption marker "+" means folded and "-" means open, followed by the shown text or
            // the title, all upper case.
            var cap = new GUIContent(((isFolded ? "+   " : "-   ") + (c.Shown ?? c.Title)).ToUpperInvariant());
            var tr = GUILayoutUtility.GetRect(cap, _cardTitle, GUILayout.Height(24f));
            if (Event.current.type == EventType.Repaint)
            {
                // The caption is painted twice, 0.7 units apart, which thickens the text.
                _cardTitle.Draw(tr, cap, false, false, false, false);
                var tr2 = tr; tr2.x += 0.7f;
                _cardTitle.Draw(tr2, cap, false, false, false, false);
            }
            // TitleInput may flip isFolded for this event, so the body below follows the click at
            // once.
            TitleInput(key, tr, ref isFolded);
            // Tooltip over the title; the text depends on whether the card order is locked.
            Tip(tr, P.CardsLocked.Value
                ? "Click: fold or open this card. The card order is locked (This panel > Lock card order)."
                : "Click: fold or open this card. Hold and drag: move the card. Lock the order: This panel > Lock card order.");
            if (!isFolded)
            {
                if (!string.IsNullOrEmpty(c.Note)) GUILayout.Label(c.Note, _hint);
                GUILayout.Space(4f);
                // The body is the card's Action, for example a set of Switch and SliderRow calls.
                c.Body();
            }
            // The vertical group ends before the matrix is restored, so both the card frame and
            // its contents use the offset.
            GUILayout.EndVertical();
            if (moved) GUI.matrix = oldM;
            // GetLastRect gives the card's real layout rect only on Repaint, so that is the only
            // time it is stored. The stored rect is the layout position without the drawing
            // offset, which is what the swap maths in FlushCards expects.
            if (Event.current.type == EventType.Repaint)
            {
                var r = GUILayoutUtility.GetLastRect();
                _cardRects[key] = r;
                // The dragged card gets a faint white wash on top so it stands out.
                if (_dragging && _pressKey == key)
                    RFill(r, new Color(1f, 1f, 1f, 0.08f), 14);
            }
        }

        /// <summary>
        /// Handles mouse input on a card's title. A press only records the card; a release without
        /// a drag folds or opens it; a drag past 8 units starts moving it.
        /// </summary>
        private void TitleInput(string key, Rect tr, ref bool folded)
        {
            var e = Event.current;
            // The press is used so that no other control reacts to it. The fold toggles on release
            // instead, so that a drag never also folds the card.
            if (e.type == EventType.MouseDown && e.button == 0 && tr.Contains(e.mousePosition))
            {
                _pressKey = key; _pressPos = e.mousePosition; _dragging = false;
                // Grab offset is measured from the card's last recorded top; 12 stands in when
                // there is no rect yet.
                Rect hr; _grabDY = _cardRects.TryGetValue(key, out hr) ? e.mousePosition.y - hr.y : 12f; e.Use(); return;
            }
            // Every event after the press goes only to the card that was pressed.
            if (_pressKey != key) return;
            if (e.type == EventType.MouseUp && e.button == 0)
            {
                // A release that never became a drag counts as a click, and the new fold state is
                // saved.
                if (!_dragging)
                {
                    if (folded) _folded.Remove(key); else _folded.Add(key);
                    folded = !folded; SaveFolded();
                }
                _pressKey = null; _dragging = false; e.Use(); return;
            }
            // With the order locked, drag events are ignored, so a click-and-move still folds the
            // card on release.
            if (e.type == EventType.MouseDrag && !P.CardsLocked.Value)
            {
                if (!_dragging && (e.mousePosition - _pressPos).magnitude > 8f) _dragging = true;
                if (_dragging) { _dragY = e.mousePosition.y; e.Use(); }
            }
            else if (e.rawType == EventType.MouseUp)
            {
                // Catches a release this card did not get as a plain left-button MouseUp, such as
                // one already used by another control. Press state is cleared so it does not stay
                // stuck.
                _pressKey = null; _dragging = false;
            }
        }

        /// <summary>
        /// Returns the drawing offset for a card on Repaint and stores it back. The dragged card
        /// tracks the pointer; every other card eases toward zero.
        /// </summary>
        private float CardOffset(string key)
        {
            if (Event.current.type != EventType.Repaint) return 0f;
            float off; _cardOff.TryGetValue(key, out off);
            if (_dragging && _pressKey == key)
            {
                // The offset puts the card's top at pointer minus grab offset, measured from its
                // layout top.
                Rect r; if (_cardRects.TryGetValue(key, out r)) off = _dragY - _grabDY - r.y;
            }
            else if (off != 0f)
            {
                // Frame-rate independent easing: each frame keeps exp(-16·dt) of the offset, with
                // dt capped at 0.05 s. Example at 60 fps: factor 0.766, so 110 becomes about 84.3
                // in the next frame.
                off = Mathf.Lerp(off, 0f, 1f - Mathf.Exp(-16f * Mathf.Min(0.05f, Time.unscaledDeltaTime)));
                // Small remainders snap to zero so the card settles exactly.
                if (Mathf.Abs(off) < 0.4f) off = 0f;
            }
            _cardOff[key] = off; return off;
        }

        /// <summary>
        /// While a card is dragged, scrolls the content when the pointer nears the top or bottom 50
        /// units of the view. The speed is 12 × the depth into that band, per second.
        /// </summary>
        private void DragAutoScroll(ref Vector2 scroll, float viewH)
        {
            if (!_dragging || _pressKey == null || viewH < 60f || Event.current.type != EventType.Repaint) return;
            // Pointer y relative to the visible top of the scroll view.
            float y = _dragY - scroll.y;
            float dt = Mathf.Min(Time.unscaledDeltaTime, 0.05f);
            // Example: y = 20 scrolls up at (50 − 20) × 12 = 360 units/s, about 6 per frame at 60
            // fps. y is floored at −50, so the upward speed tops out at 1200 units/s, and scroll.y
            // never goes below 0.
            if (y < 50f) scroll.y = Mathf.Max(0f, scroll.y - (50f - Mathf.Max(y, -50f)) * 12f * dt);
            else if (y > viewH - 50f) scroll.y += (y - (viewH - 50f)) * 12f * dt;
        }

        /// <summary>
        /// All settings entries come from ExtraShelvesPlugin.Options.
        /// </summary>
        private Settings P => ExtraShelvesPlugin.Options;

        /// <summary>
        /// Read by the static hover prefix. It is cleared on Closing and whenever the component is
        /// disabled.
        /// </summary>
        internal static bool IsOpen;
        /// <summary>
        /// While true, the next KeyDown that OnGUI sees becomes the panel key; Escape cancels
        /// without changing it.
        /// </summary>
        internal static bool Rebinding;

        /// <summary>
        /// Starts a session. It stores the pointer state for Closing to restore, loads the window
        /// rect (never below the minimum size) and the tab from config, and forces EnsureStyles to
        /// rebuild.
        /// </summary>
        internal void Opened()
        {
            IsOpen = true;
            Rebinding = false;
            _resizing = false;
            _prevLock = Cursor.lockState;
            _prevVisible = Cursor.visible;
            _rect.x = P.PanelX.Value; _rect.y = P.PanelY.Value;
            _rect.width = Mathf.Max(MinWidth, P.PanelW.Value); _rect.height = Mathf.Max(MinHeight, P.PanelH.Value);
            _tab = P.PanelTab.Value;
            // −1 never matches a real style key, so styles are rebuilt on the next OnGUI.
            _styleKey = -1f;
            // The patch is installed only on the first call of the process.
            InstallHoverGuard();
        }

        /// <summary>
        /// Ends a session. It cancels any edit, drag or resize and stores the window state, then
        /// saves at once instead of waiting for the delay, and restores the pointer state from
        /// Opened.
        /// </summary>
        internal void Closing()
        {
            IsOpen = false;
            Rebinding = false;
            _editKey = null;
            _pressKey = null;
            _dragging = false;
            _resizing = false;
            // Window values are written straight to the entries, not through Set. Setting _dirty
            // afterwards makes SaveNow write them together with any pending change.
            P.PanelX.Value = _rect.x; P.PanelY.Value = _rect.y;
            // A null tab is stored as "Shop".
            P.PanelW.Value = _rect.width; P.PanelH.Value = _rect.height; P.PanelTab.Value = _tab ?? "Shop";
            _dirty = true; SaveNow();
            Cursor.lockState = _prevLock;
            Cursor.visible = _prevVisible;
        }

        /// <summary>Keeps the pointer free while the panel is open, holds back the player's input
        /// and saves pending changes once their delay has passed.</summary>
        private void Update()
        {
            // Runs every frame while the component is active, whether or not the panel is drawn.
            try
            {
                // The panel frees the pointer each frame so its sliders always work.
                if (Cursor.lockState != CursorLockMode.None) Cursor.lockState = CursorLockMode.None;
                if (!Cursor.visible) Cursor.visible = true;
                // Player input is held back except while the game is in its Load state.
                if (!(GameDirector.instance != null && GameDirector.instance.currentState == GameDirector.gameState.Load))
                {
                    // The timer is raised to at least 0.1 every frame, so player input stays off
                    // for as long as the panel is active.
                    if (PlayerController.instance != null && PlayerController.instance.InputDisableTimer < 0.1f)
                        PlayerController.instance.InputDisableTimer = 0.1f;
                    if (InputManager.instance != null) InputManager.instance.DisableAiming(0.2f);
                }
                // Deferred save from Set. _saveAt is −1 when nothing is pending.
                if (_dirty && _saveAt > 0f && Time.unscaledTime >= _saveAt) SaveNow();
            }
            catch (Exception e)
            {
                // Failures are logged only at debug level so a frame with missing game objects
                // does not break later frames.
                ExtraShelvesPlugin.Log?.LogDebug("Panel update: " + e.Message);
            }
        }

        /// <summary>
        /// The hover prefix stops blocking even if Closing was never called.
        /// </summary>
        private void OnDisable() { IsOpen = false; }

        /// <summary>
        /// Writes only if a change is still pending.
        /// </summary>
        private void OnApplicationQuit() { SaveNow(); }

        /// <summary>
        /// Single write path for every widget. Unchanged values are skipped. The entry's file
        /// auto-save is switched off around the assignment, so a slider drag does not write the
        /// file on every step.
        /// </summary>
        private void Set(ConfigEntryBase entry, object value)
        {
            if (entry == null || Equals(entry.BoxedValue, value)) return;
            var file = entry.ConfigFile;
            bool wasOn = file.SaveOnConfigSet;
            file.SaveOnConfigSet = false;
            // The finally block restores the auto-save flag even if the assignment throws.
            try { entry.BoxedValue = value; }
            finally { file.SaveOnConfigSet = wasOn; }
            _dirty = true;
            // Each change pushes the save back, so a 2 s slider drag produces one file write 0.8 s
            // after the last step.
            _saveAt = Time.unscaledTime + 0.8f;
        }

        /// <summary>
        /// Writes the plugin's config file if anything is pending.
        /// </summary>
        private void SaveNow()
        {
            if (!_dirty) return;
            // The pending state is cleared before the write, so a failing save is logged once
            // rather than retried every frame.
            _dirty = false;
            _saveAt = -1f;
            try { ExtraShelvesPlugin.Self?.Config.Save(); }
            catch (Exception e) { ExtraShelvesPlugin.Log?.LogWarning("Could not save settings: " + e.Message); }
        }

        /// <summary>
        /// Only one message exists at a time; a newer toast replaces the old one. It shows for 2.5
        /// s of unscaled time.
        /// </summary>
        private void Toast(string text)
        {
            _toast = text;
            _toastUntil = Time.unscaledTime + 2.5f;
        }

        // ---- drawing -------------------------------------------------------------------
        private void OnGUI()
        {
            // Nothing is drawn before the plugin's options exist.
            if (P == null) return;
            // Taken before the scale matrix is set, so the stored pointer position is in unscaled
            // screen units.
            TrackMouse();

            var ev = Event.current;
            // Key capture for rebinding. Escape only ends the capture; any other key becomes the
            // panel key. The event is used so nothing else reacts to that key press.
            if (Rebinding && ev != null && ev.type == EventType.KeyDown && ev.keyCode != KeyCode.None)
            {
                if (ev.keyCode != KeyCode.Escape) { Set(P.PanelKey, ev.keyCode); Toast("Panel key: " + P.PanelKey.Value); }
                Rebinding = false;
                ev.Use();
            }

            EnsureStyles();

            // the scale is read only while no control is held
            if (GUIUtility.hotControl == 0)
                _scale = Mathf.Clamp(P.PanelScale.Value, 0.75f, 2f);
            // GUI.matrix scales the whole window. sw and sh are the screen size in panel units.
            // Example: 1920×1080 at scale 1.5 gives 1280×720. Because the scale is not re-read
            // while a control is held, dragging the Size slider does not rescale the panel in the
            // middle of the drag.
            var oldMatrix = GUI.matrix;
            GUI.matrix = Matrix4x4.Scale(new Vector3(_scale, _scale, 1f));
            float sw = Screen.width / _scale, sh = Screen.height / _scale;
            // Applied before GUI.Window, so a resize shows in the same frame.
            ResizeFollow(sw, sh);
            // The size is capped at the screen size minus 8 units but never goes below the
            // minimum, even on a screen smaller than that.
            _rect.width = Mathf.Clamp(_rect.width, MinWidth, Mathf.Max(MinWidth, sw - 8f));
            _rect.height = Mathf.Clamp(_rect.height, MinHeight, Mathf.Max(MinHeight, sh - 8f));
            // GUI.Window returns the rect moved by the DragWindow call inside DrawWindow.
            _rect = GUI.Window(WindowId, _rect, DrawWindow, GUIContent.none, _win);
            // At least 120 units of width and 60 of height stay on screen, so the title bar can
            // always be grabbed.
            _rect.x = Mathf.Clamp(_rect.x, 0f, Mathf.Max(0f, sw - 120f));
            _rect.y = Mathf.Clamp(_rect.y, 0f, Mathf.Max(0f, sh - 60f));
            GUI.matrix = oldMatrix;
        }

        /// <summary>
        /// Window content. It draws the header, the page list, the chosen page's cards and tail
        /// actions, then the toast, the resize grip and the tooltip, which are painted last so they
        /// sit on top.
        /// </summary>
        private void DrawWindow(int id)
        {
            // Each Repaint starts with no tooltip. Tip calls during the draw set one, and DrawTip
            // paints it at the end.
            if (Event.current.type == EventType.Repaint) _tip = null;

            // --- header
            GUI.Label(new Rect(22f, 10f, 360f, 34f), "EXTRA SHOP SHELVES", _title);
            GUI.Label(new Rect(300f, 22f, 120f, 20f), "v" + ExtraShelvesPlugin.Version, _small);
            // The close hint is empty when no panel key is bound.
            string hint = P.PanelKey.Value == KeyCode.None ? "" : P.PanelKey.Value + " = close";
            GUI.Label(new Rect(_rect.width - 128f, 21f, 80f, 20f), hint, _smallRight);
            if (GUI.Button(new Rect(_rect.width - 40f, 14f, 28f, 28f), "X", _closeBtn))
            {
                // TogglePanel closes the panel; nothing else is drawn for this event.
                ExtraShelvesPlugin.Self?.TogglePanel();
                return;
            }
            Fill(new Rect(18f, 56f, _rect.width - 36f, 1f), _line);

            var pages = Pages();
            // An unknown or missing stored tab falls back to the first page, Shop.
            if (_tab == null || pages.FindIndex(p => p.Id == _tab) < 0) _tab = pages[0].Id;

            // --- navigation
            GUILayout.BeginArea(new Rect(18f, 66f, NavWidth, _rect.height - HeaderHeight - 20f));
            _navScroll = GUILayout.BeginScrollView(_navScroll, GUIStyle.none, GUIStyle.none);
            // A click in the page list is applied only after the content has been drawn (see
            // below), so this event still draws the old page in full.
            string picked = null;
            foreach (var p in pages)
                if (NavItem(p.Title, p.Id == _tab)) picked = p.Id;
            GUILayout.Space(10f);
            GUILayout.Label("Changes apply at once and are saved automatically. Every setting is also in the game's Mods menu.", _hint);
            if (!P.Enabled.Value) { GUILayout.Space(6f); GUILayout.Label("The mod is switched OFF (Shop page).", _warn); }
            else if (ShopHooks.FoundOther != null) { GUILayout.Space(6f); GUILayout.Label("Another shop mod is on. Advice: turn it off (see the Shop page).", _warn); }
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // --- content
            float contentX = NavWidth + 30f;
            float contentW = _rect.width - contentX - 18f;
            float viewH = _rect.height - HeaderHeight - 20f;
            GUILayout.BeginArea(new Rect(contentX, 66f, contentW, viewH));
            // Runs before BeginScrollView so the adjusted scroll position is used this event.
            DragAutoScroll(ref _scroll, viewH);
            _scroll = GUILayout.BeginScrollView(_scroll);
            // Width that RowRect and the row widgets lay out in, 34 units narrower than the
            // content area.
            _rowWidth = contentW - 34f;
            var page = pages.Find(p => p.Id == _tab);
            _collect = new List<CardRec>();
            _tail = new List<Action>();
            // An exception in a page method is shown as a label. The cards queued before it are
            // still flushed.
            try { page.Draw(); }
            catch (Exception e) { GUILayout.Label("Page error: " + e.Message, _warn); }
            // Collection is switched off before flushing, so card bodies and tail actions run with
            // direct drawing.
            var cards = _collect; var below = _tail; _collect = null; _tail = null;
            try
            {
                FlushCards(cards, page.Id);
                foreach (var a in below) a();
            }
            catch (Exception e) { GUILayout.Label("Page error: " + e.Message, _warn); }
            GUILayout.Space(12f);
            GUILayout.EndScrollView();
            GUILayout.EndArea();

            // Changing page resets the scroll and disarms the two-click reset-all button.
            if (picked != null && picked != _tab) { _tab = picked; _scroll = Vector2.zero; _confirmResetUntil = 0f; }

            // --- toast, grip, tooltip (last: drawn on top of the content)
            if (!string.IsNullOrEmpty(_toast) && Time.unscaledTime < _toastUntil)
            {
                var tc = new GUIContent(_toast);
                var ts = _toastSt.CalcSize(tc);
                // The toast is centred horizontally, 50 units above the bottom, with 14 units of
                // padding on each side.
                var tr = new Rect((_rect.width - ts.x) / 2f - 14f, _rect.height - 50f, ts.x + 28f, 32f);
                RFill(tr, new Color(0f, 0f, 0f, 0.82f), 14);
                GUI.Label(tr, tc, _toastSt);
            }
            var gev = Event.current;
            if (!P.WindowLocked.Value)
            {
                var grip = new Rect(_rect.width - 26f, _rect.height - 26f, 24f, 24f);
                // Ten bars, each 2 units wider and 2 lower than the last, make a stepped triangle
                // in the corner.
                for (int k = 0; k < 10; k++)
                    Fill(new Rect(grip.xMax - (k + 1) * 2f, grip.y + 4f + k * 2f, (k + 1) * 2f, 2f), new Color(_accent.r, _accent.g, _accent.b, 0.6f));
                Tip(grip, "Drag to resize the panel. Lock the size: This panel > Lock window size.");
                if (gev.type == EventType.MouseDown && gev.button == 0 && grip.Contains(gev.mousePosition))
                {
                    _resizing = true;
                    // The pointer's distance from the bottom-right corner is stored, so the corner
                    // does not jump to the pointer when the resize starts.
                    _gripOff = new Vector2(_rect.width - gev.mousePosition.x, _rect.height - gev.mousePosition.y);
                    gev.Use();
                }
            }
            else _resizing = false;
            // Drag events are used during a resize so DragWindow below does not also move the
            // window.
            if (_resizing && gev.type == EventType.MouseDrag) gev.Use();
            DrawTip();

            // The top 54 units drag the window. This is called last so header controls such as the
            // close button get their events first.
            GUI.DragWindow(new Rect(0f, 0f, 10000f, 54f));
        }

        /// <summary>The resize run: the size follows the mouse while the button is down and stops
        /// when it comes up.</summary>
        private void ResizeFollow(float sw, float sh)
        {
            // Runs from OnGUI outside the window, before the window is drawn.
            var ev = Event.current;
            if (!_resizing || ev == null) return;
            // rawType is checked so that a release already used by a control still ends the
            // resize.
            if (ev.rawType == EventType.MouseUp && ev.button == 0) { _resizing = false; return; }
            // The size is recomputed once per Layout event.
            if (ev.type != EventType.Layout) return;
            // The pointer is read from the input device because this runs outside the window's
            // event coordinates, then divided by the scale to get panel units.
            var screen = MouseOnScreen() / Mathf.Max(0.01f, _scale);
            // New width is pointer x minus window x plus the grip offset, capped so the right edge
            // stays 4 units inside the screen. Example: window x 70, pointer at 1000, offset 10
            // gives 940.
            _rect.width = Mathf.Clamp(screen.x - _rect.x + _gripOff.x, MinWidth, Mathf.Max(MinWidth, sw - _rect.x - 4f));
            _rect.height = Mathf.Clamp(screen.y - _rect.y + _gripOff.y, MinHeight, Mathf.Max(MinHeight, sh - _rect.y - 4f));
            // Also stops when the button is no longer held, in case the release event never
            // arrived.
            if (!MouseHeld()) _resizing = false;
        }

        /// <summary>Mouse position in IMGUI's way (top-left origin): Mouse.current with the Input
        /// System, the legacy input only where it works.</summary>
        private static Vector2 MouseOnScreen()
        {
            var mouse = Mouse.current;
            if (mouse != null)
            {
                var p = mouse.position.ReadValue();
                // Device coordinates have their origin at the bottom left, so y is flipped.
                return new Vector2(p.x, Screen.height - p.y);
            }
            if (!_legacyMouseOff)
            {
                // Legacy Input throws InvalidOperationException when the project has it disabled.
                // The flag makes later calls skip straight to the fallback.
                try { var p = Input.mousePosition; return new Vector2(p.x, Screen.height - p.y); }
                catch (InvalidOperationException) { _legacyMouseOff = true; }
            }
            // Fallback is the last position OnGUI saw.
            return _mouseScreen;
        }

        /// <summary>
        /// Whether the left button is down, read from the device rather than from events.
        /// </summary>
        private static bool MouseHeld()
        {
            var mouse = Mouse.current;
            if (mouse != null) return mouse.leftButton.isPressed;
            if (!_legacyMouseOff)
            {
                try { return Input.GetMouseButton(0); }
                catch (InvalidOperationException) { _legacyMouseOff = true; }
            }
            // With no readable device this returns true, so a resize then ends only through the
            // MouseUp event.
            return true;
        }

        /// <summary>
        /// Last OnGUI pointer position in unscaled screen units with a top-left origin. It is (−1,
        /// −1) until the first OnGUI.
        /// </summary>
        private static Vector2 _mouseScreen = new Vector2(-1f, -1f);
        private static bool _legacyMouseOff;
        /// <summary>
        /// The window rect in screen pixels, rebuilt each OnGUI by TrackMouse for the hover prefix.
        /// </summary>
        private static Rect _screenRect;

        /// <summary>UIMouseHover is where the game asks whether the mouse is over a HUD element;
        /// while the panel is open and the mouse is over it, the answer is no.</summary>
        private static bool _hoverPatched;

        /// <summary>
        /// Patches the game's hover query once per process with UIMouseHoverPrefix.
        /// </summary>
        private static void InstallHoverGuard()
        {
            if (_hoverPatched) return;
            // The flag is set before trying, so a failed patch is not retried each time the panel
            // opens.
            _hoverPatched = true;
            try
            {
                // If the method is not found, nothing is patched and no warning is logged.
                var method = AccessTools.Method(typeof(SemiFunc), "UIMouseHover");
                if (method != null)
                    new Harmony(ExtraShelvesPlugin.Guid + ".panel").Patch(method,
                        prefix: new HarmonyMethod(typeof(SettingsPanel), nameof(UIMouseHoverPrefix)));
            }
            catch (Exception e)
            {
                ExtraShelvesPlugin.Log?.LogWarning("Panel: hover guard not installed: " + e.Message);
            }
        }

        /// <summary>
        /// Harmony prefix. Returning false skips the original method, and __result becomes its
        /// return value. Over the open panel that result is false; everywhere else the original
        /// runs.
        /// </summary>
        private static bool UIMouseHoverPrefix(ref bool __result)
        {
            // Both the rect and the point are in unscaled screen units with a top-left origin.
            if (IsOpen && _screenRect.Contains(_mouseScreen)) { __result = false; return false; }
            return true;
        }

        /// <summary>
        /// Records the pointer and the window's screen rect for the static hover prefix.
        /// </summary>
        private void TrackMouse()
        {
            var ev = Event.current;
            if (ev != null) _mouseScreen = ev.mousePosition;
            // The panel-unit rect is multiplied by the scale. Example: x 70 at scale 1.5 becomes
            // 105.
            _screenRect = new Rect(_rect.x * _scale, _rect.y * _scale, _rect.width * _scale, _rect.height * _scale);
        }

        /// <summary>
        /// Built once and cached. The list order is the order of the page list, the first page is
        /// the fallback tab, and Ids are stored in PanelTab and used as card keys.
        /// </summary>
        private List<Page> Pages()
        {
            if (_pages != null) return _pages;
            _pages = new List<Page>
            {
                new Page { Id = "Shop", Title = "Shop & shelves", Draw = PageShop },
                new Page { Id = "Decor", Title = "Decorations", Draw = PageDecor },
                new Page { Id = "Items", Title = "Items in shop", Draw = PageItems },
                new Page { Id = "Limits", Title = "Purchase limits", Draw = PageLimits },
                new Page { Id = "Rules", Title = "Shop rules", Draw = PageRules },
                new Page { Id = "Panel", Title = "This panel", Draw = PagePanel },
            };
            return _pages;
        }

        private static bool InShop()
        {
            // Any exception counts as not being in a shop, so the panel still works outside a run.
            try { return RunManager.instance != null && SemiFunc.RunIsShop(); } catch { return false; }
        }

        private static bool IsHost()
        {
            // Counts as host with no GameManager, in single player, or as master client; an
            // exception also counts as host.
            try { return GameManager.instance == null || !SemiFunc.IsMultiplayer() || SemiFunc.IsMasterClient(); }
            catch { return true; }
        }

        // ---- pages ---------------------------------------------------------------------
        private void PageShop()
        {
            // In a shop with extra shelves placed, the preview shows the theme actually on them;
            // otherwise it shows the theme resolved from the setting.
            var theme = InShop() && Shelves.Count > 0 ? Shelves.ShownTheme : Themes.Resolve(P.Theme.Value);
            // The warning card is queued only when another shop mod has been found.
            if (ShopHooks.FoundOther != null) Card("Warning", () => GUILayout.Label(ShopHooks.Advice, _warn));

            Card("Now", () =>
            {
                DrawPreview(theme);
                // For Auto the note explains the date rule. If a chosen theme differs from the
                // shown one, the note says the chosen one is still locked.
                string note = P.Theme.Value == ShelfTheme.Auto
                    ? " (Auto: by today's date)" : P.Theme.Value != theme ? " (" + Themes.Title(P.Theme.Value) + " is still locked)" : "";
                Hint("Theme: " + Themes.Title(theme) + note);
                if (InShop())
                {
                    Hint(Shelves.Count > 0
                        ? "In this shop: " + Shelves.Count + " extra shelf/shelves (" + string.Join(", ", Shelves.LastSpots.ToArray()) + ")."
                        : "In this shop: no extra shelves (none asked for, no free spot, or the host does not have this mod).");
                    if (Shelves.AutoNote != null) Hint("Auto: " + Shelves.AutoNote + ".");
                }
                else Hint("Not in a shop right now. Shelves are placed when the next shop loads; a new look shows at once while you stand in the shop.");
                // Non-hosts are told which settings the host controls.
                if (!IsHost()) Hint("You are not the host: the host decides the theme and the number of shelves. Decoration, glow and lamps follow your own settings.");
            });

            Card("Shelves", () =>
            {
                Switch(P.Enabled, "Mod enabled", "Master switch. Off = the shop is exactly as the game makes it.");
                ThemeChoice();
                SliderInt(P.ExtraShelves, "Extra shelves", "At least this many extra shelves (host, at most 2). Some shops have room for fewer. Each shelf holds 72 items.");
                Switch(P.AutoShelves, "Auto extra shelves", "When the shop has more items than spots (also when other mods add items), more shelves come by themselves, up to 2.");
                Switch(P.ShelfLights, "Shelf lamps", "Two soft lamps per shelf. Off = no extra lights at all (fastest).");
            });

            ReshuffleCard();

            // Queued with Below so it sits under all the page's cards.
            Below(() => ResetPageButton(P.Enabled, P.Theme, P.ExtraShelves, P.AutoShelves, P.ShelfLights));
        }

        // ---- shuffle the shop --------------------------------------------------------------------
        private void ReshuffleCard()
        {
            // Used on both the Shop and Items pages. Its fold state is separate per page because
            // the key includes the tab.
            Card("Shuffle the shop", () =>
            {
                Hint("Puts a fresh set of items on the shelves: other upgrades, weapons, drones and variants. Items someone holds, items in the cart and items on the extraction stay where they are.");
                // Blocked returns null when shuffling is allowed, and otherwise a reason. That
                // reason disables the button and becomes its tooltip and hint.
                var why = Reshuffle.Blocked();
                GUILayout.Space(2f);
                GUILayout.BeginHorizontal();
                var btn = GUILayoutUtility.GetRect(230f, 34f, GUILayout.Width(230f), GUILayout.Height(34f));
                bool was = GUI.enabled;
                GUI.enabled = why == null;
                bool go = ButtonAt(btn, Reshuffle.Busy ? "Shuffling..." : "Shuffle the shop", _accent);
                GUI.enabled = was;
                Tip(btn, why);
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                // The null check is repeated, so a click cannot start a blocked shuffle.
                if (go && why == null) { Reshuffle.Run(); Toast("Shuffling the shop..."); }
                GUILayout.Space(2f);
                // While a shuffle is busy the blocking reason is hidden; otherwise the last result
                // text is shown.
                if (why != null && !Reshuffle.Busy) Hint(why);
                else if (Reshuffle.Last != null) Hint(Reshuffle.Last);
            });
        }

        /// <summary>Order of the theme chips.</summary>
        private static readonly ShelfTheme[] ThemeOrder =
        {
            ShelfTheme.Auto, ShelfTheme.Classic, ShelfTheme.Christmas, ShelfTheme.Halloween, ShelfTheme.Spring,
            ShelfTheme.Easter, ShelfTheme.NewYear,
        };

        /// <summary>Theme row as one labelled row like the others, chips right: one per theme,
        /// locked ones with a padlock that tells when they open.</summary>
        private void ThemeChoice()
        {
            // Chip width is at least 58, or the title width plus 20, plus 16 more for a padlock;
            // chips are spaced 6 apart.
            var widths = new float[ThemeOrder.Length];
            float total = 0f;
            for (int i = 0; i < ThemeOrder.Length; i++)
            {
                bool locked = !Themes.IsOpen(ThemeOrder[i]);
                widths[i] = Mathf.Max(58f, _btnText.CalcSize(new GUIContent(Themes.Title(ThemeOrder[i]))).x + 20f + (locked ? 16f : 0f));
                total += widths[i] + 6f;
            }
            // The chips wrap onto their own strip when they need more than 62% of the row. Seven
            // chips need at least 7 × 64 = 448, so any row narrower than about 723 always wraps.
            bool wrap = total > _rowWidth * 0.62f;
            var r = RowRect("Auto picks the season by date. A locked theme opens on its date (hover it to see when).",
                wrap ? 0f : total, out var textWidth);
            // When wrapped, the row grows by 40, and an extra 40-unit layout rect is reserved so
            // the next row starts below the chip strip.
            if (wrap) { r.height += 40f; GUILayoutUtility.GetRect(10f, 40f); }
            bool hover = r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint)
                RowText(r, "Theme", "Auto picks the season by date. A locked theme opens on its date (hover it to see when).",
                    wrap ? _rowWidth - 30f : textWidth, hover, false);
            // Wrapped chips start 12 from the left of that bottom strip; unwrapped chips are
            // right-aligned and centred vertically.
            float cx = wrap ? r.x + 12f : r.xMax - total - 8f;
            float cy = wrap ? r.yMax - 40f : r.center.y - 14f;
            for (int i = 0; i < ThemeOrder.Length; i++)
            {
                var theme = ThemeOrder[i];
                var lockText = Themes.LockText(theme);
                var cr = new Rect(cx, cy, widths[i], 28f);
                bool on = P.Theme.Value == theme;
                bool made = Chip(cr, Themes.Title(theme), on, lockText != null);
                // A locked chip gets a padlock and shows its lock text as tooltip and toast on
                // click, without changing the setting. An open chip selects its theme through Set,
                // and the Auto chip's tooltip names today's theme.
                if (lockText != null) { Padlock(new Rect(cr.xMax - 19f, cr.center.y - 7f, 11f, 13f)); Tip(cr, lockText); if (made) Toast(lockText); }
                else { Tip(cr, theme == ShelfTheme.Auto ? "Today: " + Themes.Title(Themes.ByDate(DateTime.Now)) + "." : null); if (made) Set(P.Theme, theme); }
                cx += widths[i] + 6f;
            }
            GUILayout.Space(3f);
        }

        /// <summary>A small padlock over a locked theme's chip.</summary>
        private void Padlock(Rect r)
        {
            if (Event.current.type != EventType.Repaint) return;
            var col = Color.Lerp(_dim, _warnCol, 0.5f);
            // The shackle is an outline over the top 60% of the rect, and the body is a filled
            // block from 42% down.
            ROutline(new Rect(r.x + 2f, r.y, r.width - 4f, r.height * 0.6f), Color.Lerp(_row, Color.black, 0.2f), col, 4);
            RFill(new Rect(r.x, r.y + r.height * 0.42f, r.width, r.height * 0.58f), col, 2);
        }

        private void PageDecor()
        {
            // Settings shared by every theme; one card per theme follows.
            Card("All themes", () =>
            {
                AmountRow();
                SliderInt(P.GlowStrength, "Glow", "Brightness of bulbs, signs, candles, snow and fireworks.", " %");
                Switch(P.Animate, "Animate", "Bulbs twinkle, candles flicker, fireworks pulse (ten small updates a second).");
            });
            // The resolved theme marks which card is "shown now". Auto itself gets no card.
            var current = Themes.Resolve(P.Theme.Value);
            foreach (var t in ThemeOrder)
                if (t != ShelfTheme.Auto) DecorCard(t, t == current);
            // The page reset covers the shared settings plus every catalog piece's entry.
            var all = new List<ConfigEntryBase> { P.DecorAmount, P.GlowStrength, P.Animate };
            foreach (var pc in Themes.Catalog) all.Add(P.PieceEntry(pc));
            Below(() => ResetPageButton(all.ToArray()));
        }

        /// <summary>Decoration amount as a four-step slider (0 = none).</summary>
        private void AmountRow()
        {
            string[] names = { "none", "a few", "normal", "lots" };
            int cur = P.DecorAmount.Value;
            // The slider's float is rounded and clamped to 0–3. The label comes from names by the
            // clamped current value, so 2 shows "normal".
            int pick = Mathf.Clamp(Mathf.RoundToInt(SliderRow(P.DecorAmount, "Amount",
                "How much decoration stands on and around the shelves (0 - 3).",
                cur, 0f, 3f, names[Mathf.Clamp(cur, 0, 3)], false)), 0, 3);
            if (pick != cur) Set(P.DecorAmount, pick);
        }

        /// <summary>
        /// Card title "Theme X" is the key, and shown adds the status. With amount 0 the piece
        /// switches are drawn dimmed but still respond to clicks.
        /// </summary>
        private void DecorCard(ShelfTheme t, bool current)
        {
            var lockText = Themes.LockText(t);
            string shown = Themes.Title(t) + (current ? "  (shown now)" : lockText != null ? "  (locked)" : "");
            bool off = P.DecorAmount.Value == 0;
            Card("Theme " + t, () =>
            {
                if (lockText != null) { GUILayout.Label(lockText, _warn); GUILayout.Space(2f); }
                foreach (var pc in Themes.Catalog)
                    if (pc.Theme == t)
                        Switch(P.PieceEntry(pc), pc.Label, pc.Description.Replace(" (" + Themes.Title(t) + " theme.)", ""), off);
                // The "Use this theme" button appears only to the host, only on cards other than
                // the current theme, and is disabled while the theme is locked.
                if (!current && IsHost())
                {
                    GUILayout.Space(2f);
                    GUILayout.BeginHorizontal();
                    GUILayout.FlexibleSpace();
                    bool was = GUI.enabled;
                    var br = GUILayoutUtility.GetRect(170f, 32f, GUILayout.Width(170f), GUILayout.Height(32f));
                    GUI.enabled = lockText == null;
                    bool go = ButtonAt(br, "Use this theme", _accent);
                    GUI.enabled = was;
                    Tip(br, lockText);
                    if (go && lockText == null) { Set(P.Theme, t); Toast("Theme: " + Themes.Title(t)); }
                    GUILayout.EndHorizontal();
                }
            }, shown: shown);
        }

        private void PageItems()
        {
            ReshuffleCard();
            // One slider per item kind. For these entries −1 shows as "game".
            Card("How many of each item", () =>
            {
                foreach (var k in P.Kinds) KindSlider(k.InShop, k.Label, "-1 = the game's own number.", true);
            }, note: "Host. Per item: with 3 guns, every kind of gun can be in the shop up to 3 times. Applies when the next shop loads.");

            // The reset list is built outside the closure so Below gets the whole set.
            var all = new List<ConfigEntryBase>();
            foreach (var o in P.Kinds) all.Add(o.InShop);
            Below(() => ResetPageButton(all.ToArray()));
        }

        /// <summary>A count slider with the game's number (-1) / none (0) wording.</summary>
        private void KindSlider(ConfigEntry<int> e, string title, string desc, bool minusIsGame)
        {
            // Range defaults to 0–20 unless the entry carries an AcceptableValueRange.
            int min = 0, max = 20;
            var range = e.Description.AcceptableValues as AcceptableValueRange<int>;
            if (range != null) { min = range.MinValue; max = range.MaxValue; }
            int cur = e.Value;
            // Example: an InShop value of −1 shows "game", and a Limit value of 0 shows "none";
            // any other value shows the number.
            string shown = minusIsGame && cur < 0 ? "game" : !minusIsGame && cur == 0 ? "none" : cur.ToString();
            float pick = SliderRow(e, title, desc, cur, min, max, shown, false);
            // The float from the slider or the typed box is rounded and clamped before it is
            // written.
            int v = Mathf.Clamp(Mathf.RoundToInt(pick), min, max);
            if (v != e.Value) Set(e, v);
        }

        private void PageLimits()
        {
            Card("Most you can buy", () =>
            {
                // Same slider as on the Items page, with 0 shown as "none".
                foreach (var k in P.Kinds) KindSlider(k.Limit, k.Label, "Per item, for the whole run. 0 = no limit.", false);
            }, note: "Host. When the limit is reached the item is no longer put on the shelves, and one visit never shows more than can still be bought.");
            var all = new List<ConfigEntryBase>();
            foreach (var o in P.Kinds) all.Add(o.Limit);
            Below(() => ResetPageButton(all.ToArray()));
        }

        private void PageRules()
        {
            Card("Filling the shop (host)", () =>
            {
                Switch(P.ShowUnaffordable, "Show items you cannot afford", "The game leaves out most items that cost more than the team has. On = they are all in the running.");
                Switch(P.FillEverySpot, "Fill every spot", "Every free spot gets an item, instead of the game's fixed number per visit.");
                Switch(P.OtherModsItems, "Change items of other mods", "The item numbers also apply to items and upgrades that other mods add.");
                Switch(P.SingleUseUpgrades, "Change single-use upgrades", "Upgrades the game sells only once also get the number from 'Items in shop'.");
            });
            Card("Working with other mods", () =>
            {
                Switch(P.MakeRoom, "Make room for other shop mods", "When another mod also fills the shop, this mod stays out of it: no double shelves, no fighting over numbers.");
                Switch(P.Log, "Item log", "Writes the item numbers and the placed shelves to the BepInEx log (for bug reports).");
            });
            // The reset covers exactly the six switches on this page.
            Below(() => ResetPageButton(P.ShowUnaffordable, P.FillEverySpot, P.OtherModsItems, P.SingleUseUpgrades, P.MakeRoom, P.Log));
        }

        private void PagePanel()
        {
            Card("Panel", () =>
            {
                // Key row with 190 units kept for the key chip. Clicking the chip toggles
                // Rebinding, and OnGUI catches the next key.
                var nr = RowRect("Click, then press the new key. Esc cancels.", 190f, out var nt);
                bool nh = nr.Contains(Event.current.mousePosition);
                if (Event.current.type == EventType.Repaint) RowText(nr, "Open / close key", "Click, then press the new key. Esc cancels.", nt, nh, false);
                string label = Rebinding ? "press a key..." : P.PanelKey.Value.ToString();
                if (Chip(new Rect(nr.xMax - 188f, nr.center.y - 15f, 180f, 30f), label, Rebinding)) Rebinding = !Rebinding;

                GUILayout.Space(3f);
                // The Size value is applied by OnGUI, clamped to 0.75–2; the Background value is
                // applied by EnsureStyles, clamped to 0.4–1.
                SliderFloat(P.PanelScale, "Size", "Size of this panel.", "0.00", "x");
                SliderFloat(P.PanelOpacity, "Background", "Opacity of this panel's background.", "0.00");
            });
            Card("Window", () =>
            {
                Switch(P.WindowLocked, "Lock window size", "On: the panel keeps its size (it can still be moved by its top bar). Off: a corner at the bottom right lets you drag the panel to the size you want.");
                GUILayout.Space(2f);
                if (Button("Default window", _accent, 200f))
                {
                    // Restores the same rect the field starts with. Only the size is written now;
                    // Closing stores the position.
                    _rect = new Rect(70f, 70f, 980f, 680f);
                    P.PanelW.Value = _rect.width; P.PanelH.Value = _rect.height;
                    Toast("The panel is back at its standard size and place.");
                }
            });
            Card("Cards", () =>
            {
                Switch(P.CardsLocked, "Lock card order", "On: the cards stay where they are (a click on a title still folds the card). Off: hold a card's title and drag it up or down to put it where you want it (per page).");
                Hint("Click a card's title to fold or open it. 'Reset card order' puts every page back as it was.");
                if (Button("Reset card order", _accent, 200f)) { ResetCards(); Toast("Cards are back in the standard order."); }
            });
            Card("Everything back to default", () =>
            {
                Hint("All settings of this mod go back to their defaults (the panel key and window position stay).");
                // Two-click confirm. The first click arms the button for 4 s; a second click
                // within that time resets. Changing page disarms it.
                bool armed = Time.unscaledTime < _confirmResetUntil;
                if (Button(armed ? "Click again to confirm" : "Reset all settings", armed ? _warnCol : _accent, 260f))
                {
                    // The toast reports how many entries ResetAll changed.
                    if (!armed) { _confirmResetUntil = Time.unscaledTime + 4f; }
                    else { int n = ResetAll(); _confirmResetUntil = 0f; Toast(n + " setting(s) reset."); }
                }
            });
            Card("About", () =>
            {
                Hint("EXTRA SHOP SHELVES  v" + ExtraShelvesPlugin.Version);
                // The config file name comes from the plugin Guid.
                Hint("Saved in BepInEx/config/" + ExtraShelvesPlugin.Guid + ".cfg");
                Hint("The same settings are in the game's Mods menu (REPOConfig).");
            });
        }

        /// <summary>Button that puts the given settings back to their defaults.</summary>
        private void ResetPageButton(params ConfigEntryBase[] entries)
        {
            GUILayout.Space(4f);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            bool changed = false;
            // The button is enabled only if at least one listed entry differs from its default;
            // null entries are ignored.
            foreach (var e in entries) if (e != null && !Equals(e.BoxedValue, e.DefaultValue)) { changed = true; break; }
            bool was = GUI.enabled;
            GUI.enabled = changed;
            if (Button("Reset this page", _alt, 170f) && changed)
            {
                int n = 0;
                // Each differing entry is reset through Set, so the file is written once after the
                // delay.
                foreach (var e in entries) if (e != null && !Equals(e.BoxedValue, e.DefaultValue)) { Set(e, e.DefaultValue); n++; }
                Toast(n + " setting(s) reset.");
            }
            GUI.enabled = was;
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Resets every entry in the plugin's config file to its default, except the panel key, the
        /// window rect, the tab and the two card settings. Returns how many entries changed.
        /// </summary>
        private int ResetAll()
        {
            int n = 0;
            foreach (var kv in ExtraShelvesPlugin.Self.Config)
            {
                var entry = kv.Value;
                if (entry == null || entry == P.PanelKey || entry == P.PanelX || entry == P.PanelY || entry == P.PanelW || entry == P.PanelH || entry == P.PanelTab
                    || entry == P.CardOrder || entry == P.CardsFolded || Equals(entry.BoxedValue, entry.DefaultValue)) continue;
                Set(entry, entry.DefaultValue); n++;
            }
            return n;
        }

        // ---- live preview ---------------------------------------------------------------
        /// <summary>A simple drawing of the shelf in the theme's colours: back, frame, dividers,
        /// boards with stand-in items, and the theme's decorations on top.</summary>
        private void DrawPreview(ShelfTheme theme)
        {
            // Pixels per world unit, fitting a shelf height of 3.92 into 170: about 43.4.
            float scale = PreviewH / 3.92f;
            float w = ShelfModel.Width * scale;
            // Space is reserved in every event so layout matches, but drawing happens only on
            // Repaint.
            var r = GUILayoutUtility.GetRect(10f, PreviewH + 16f, GUILayout.ExpandWidth(true));
            if (Event.current.type != EventType.Repaint) return;
            var pal = Themes.PaletteOf(theme);
            float x0 = r.x + (r.width - w) * 0.5f;
            float floor = r.y + PreviewH + 8f;
            RFill(new Rect(r.x, r.y, r.width, PreviewH + 16f), Color.Lerp(_row, Color.black, 0.35f), 12);
            float br = ShelfModel.Width / 2f;
            // Maps a world box (z range across, y range up) to a panel rect. z runs from right to
            // left: z = br lands at x0, and z = −br at x0 + Width × scale. y is measured up from
            // the floor line.
            Mapper R = (z0, z1, y0, y1) =>
            {
                float left = x0 + (br - Mathf.Max(z0, z1)) * scale;
                float right = x0 + (br - Mathf.Min(z0, z1)) * scale;
                return new Rect(left, floor - y1 * scale, right - left, (y1 - y0) * scale);
            };
            // Back panel, base up to 0.4286, header from 3.05, top cap from 3.84, and 0.06-wide
            // side posts.
            Fill(R(-br, br, 0f, ShelfModel.Height), pal.Back);
            Fill(R(-br, br, 0f, 0.4286f), pal.Frame);
            Fill(R(-br, br, 3.05f, ShelfModel.Height), pal.Header);
            Fill(R(-br, br, 3.84f, ShelfModel.Height), pal.Frame);
            Fill(R(br - 0.06f, br, 0f, ShelfModel.Height), pal.Frame);
            Fill(R(-br, -br + 0.06f, 0f, ShelfModel.Height), pal.Frame);
            var divs = ShelfModel.Dividers;
            // Dividers are 0.05 wide and run from the base to the header.
            foreach (var dz in divs) Fill(R(dz - 0.025f, dz + 0.025f, 0.4286f, 3.05f), pal.Frame);
            // Five sections 1.322 apart. Each row lists that section's board heights; the second
            // section has no lowest board and the last has only the top board.
            var centres = new[] { 2.644f, 1.322f, 0f, -1.322f, -2.644f };
            var rows = new[]
            {
                new[] { 0.9375f, 1.4646f, 1.9736f, 2.4836f },
                new[] { 1.4646f, 1.9736f, 2.4836f },
                new[] { 0.9375f, 1.4646f, 1.9736f, 2.4836f },
                new[] { 0.9375f, 1.4646f, 1.9736f, 2.4836f },
                new[] { 2.4836f },
            };
            var cream = new Color(0.55f, 0.60f, 0.62f, 0.55f);
            for (int s = 0; s < 5; s++)
            {
                float zc = centres[s];
                float half = 0.62f;
                float prev = 0.4286f;
                foreach (var h in rows[s])
                {
                    Fill(R(zc - half, zc + half, h - 0.04f, h), pal.Board);
                    Fill(R(zc - half, zc + half, h - 0.07f, h - 0.04f), pal.Trim);
                    Items(R, zc, prev, h - 0.07f, cream);
                    prev = h;
                }
                // The space above the last board, up to 2.95, gets items too.
                Items(R, zc, prev, 2.95f, cream);
            }
            // Trim at the top of the base and under the header, plus a narrower strip just below
            // the header trim.
            Fill(R(-br, br, 0.3786f, 0.4286f), pal.Trim);
            Fill(R(-br, br, 3.05f, 3.09f), pal.Trim);
            Fill(R(-br * 0.95f, br * 0.95f, 3.02f, 3.05f), pal.Strip);
            Figures(theme, R, scale);
        }

        /// <summary>Tiny stand-in plushies: three little boxes of an item colour across a row.</summary>
        private void Items(Mapper R, float zc, float y0, float y1, Color c)
        {
            // Boxes are 55% of the gap's height; gaps that would give boxes under 0.08 get none.
            float h = (y1 - y0) * 0.55f;
            if (h < 0.08f) return;
            for (int k = -1; k <= 1; k++)
            {
                // Three boxes, 0.26 wide, at −0.36, 0 and +0.36 from the section centre.
                float z = zc + k * 0.36f;
                Fill(R(z - 0.13f, z + 0.13f, y0, y0 + h), c);
            }
        }

        /// <summary>One small shape, centred at (z, y) with world diameter d.</summary>
        private void Dot(Mapper R, float z, float y, float d, Color c)
        {
            // A corner radius of half the pixel width turns the square into a circle, with a
            // minimum radius of 2.
            var rr = R(z - d * 0.5f, z + d * 0.5f, y - d * 0.5f, y + d * 0.5f);
            RFill(rr, c, Mathf.Max(2, Mathf.RoundToInt(rr.width * 0.5f)));   // round, unlike the Fill squares of the stand-in plushies
        }

        /// <summary>Roughly a theme's on-shelf decorations.</summary>
        private void Figures(ShelfTheme t, Mapper R, float scale)
        {
            // 3.09 is the top of the header trim drawn in DrawPreview, so figures stand on it.
            float zero = 3.09f;
            // With the amount at 0, the preview shows no decorations.
            if (P.DecorAmount.Value <= 0) return;
            switch (t)
            {
                case ShelfTheme.Christmas:
                    {
                        // Tree: three tiers narrowing by 0.11 and rising by 0.17, with a star on
                        // top.
                        for (int i = 0; i < 3; i++)
                        {
                            float tw = 0.46f - i * 0.11f;
                            Fill(R(-tw * 0.5f, tw * 0.5f, zero + 0.10f + i * 0.17f, zero + 0.32f + i * 0.17f), new Color(0.08f, 0.40f, 0.16f));
                        }
                        Dot(R, 0f, zero + 0.74f, 0.13f, new Color(1f, 0.8f, 0.25f));
                        // Snowmen at ±1.7: three shrinking balls and a black hat.
                        foreach (float s in new[] { 1.7f, -1.7f })
                        {
                            Dot(R, s, zero + 0.13f, 0.28f, Color.white);
                            Dot(R, s, zero + 0.34f, 0.20f, Color.white);
                            Dot(R, s, zero + 0.50f, 0.15f, Color.white);
                            Fill(R(s - 0.05f, s + 0.05f, zero + 0.58f, zero + 0.68f), Color.black);
                        }
                        Fill(R(0.60f, 0.84f, zero, zero + 0.20f), new Color(0.8f, 0.1f, 0.1f));
                        Fill(R(-0.84f, -0.60f, zero, zero + 0.20f), new Color(0.2f, 0.35f, 0.8f));
                        foreach (float s in new[] { 1.22f, -1.22f })
                        {
                            Fill(R(s - 0.08f, s + 0.08f, zero, zero + 0.06f), new Color(0.4f, 0.25f, 0.13f));
                            Dot(R, s, zero + 0.16f, 0.20f, new Color(0.75f, 0.88f, 1f, 0.75f));
                        }
                        // A row of bulbs every 0.21 just under the header edge; the colour is
                        // picked from the remainder of x·7 divided by 2.
                        for (float x = -3.2f; x <= 3.2f; x += 0.21f)
                            Dot(R, x, zero - 0.08f, 0.06f, (x * 7f % 2f) > 1f ? new Color(1f, 0.25f, 0.2f) : new Color(1f, 0.8f, 0.3f));
                        break;
                    }

                case ShelfTheme.Halloween:
                    // Pumpkins: the inner pair at ±1.7 is larger than the outer pair at ±2.85.
                    foreach (float s in new[] { 1.7f, -1.7f, 2.85f, -2.85f })
                        Dot(R, s, zero + 0.14f, Mathf.Abs(s) < 2f ? 0.34f : 0.26f, new Color(0.95f, 0.45f, 0.05f));
                    // Ghost: a round head over a body block.
                    Dot(R, 0f, zero + 0.50f, 0.26f, new Color(0.93f, 0.95f, 1f));
                    Fill(R(-0.17f, 0.17f, zero + 0.06f, zero + 0.45f), new Color(0.93f, 0.95f, 1f));
                    // Small black dots every 1.2 below the header edge, starting at −3.
                    for (float s = -3f; s <= 3f; s += 1.2f)
                        Dot(R, s, zero - 0.20f, 0.09f, Color.black);
                    break;

                case ShelfTheme.Spring:
                    {
                        // Two planters, leaving a gap in the middle for the watering can.
                        Fill(R(0.40f, 3.25f, zero, zero + 0.12f), new Color(0.55f, 0.36f, 0.22f));
                        Fill(R(-3.25f, -0.40f, zero, zero + 0.12f), new Color(0.55f, 0.36f, 0.22f));
                        var blooms = new[] { new Color(0.98f, 0.55f, 0.70f), new Color(1f, 0.85f, 0.25f), Color.white, new Color(0.72f, 0.58f, 0.95f) };
                        int k = 0;
                        // Blooms every 0.27, skipped within 0.45 of the centre. k counts skipped
                        // spots too, so heights step through three levels and colours cycle
                        // through four.
                        for (float s = -3.1f; s <= 3.1f; s += 0.27f, k++)
                            if (Mathf.Abs(s) > 0.45f) Dot(R, s, zero + 0.32f + (k % 3) * 0.05f, 0.09f, blooms[k % blooms.Length]);
                        Fill(R(-0.10f, 0.10f, zero + 0.24f, zero + 0.48f), new Color(0.55f, 0.75f, 0.95f));
                        Fill(R(-0.13f, 0.13f, zero + 0.48f, zero + 0.56f), new Color(0.92f, 0.42f, 0.38f));
                        break;
                    }

                case ShelfTheme.Easter:
                    {
                        // Rabbit: body, head and two ears.
                        Dot(R, 0f, zero + 0.16f, 0.28f, new Color(0.93f, 0.92f, 0.90f));
                        Dot(R, 0f, zero + 0.38f, 0.18f, new Color(0.93f, 0.92f, 0.90f));
                        Fill(R(0.02f, 0.07f, zero + 0.45f, zero + 0.66f), new Color(0.93f, 0.92f, 0.90f));
                        Fill(R(-0.07f, -0.02f, zero + 0.45f, zero + 0.66f), new Color(0.93f, 0.92f, 0.90f));
                        var eggs = new[] { new Color(0.98f, 0.70f, 0.78f), new Color(0.70f, 0.85f, 1f), new Color(1f, 0.92f, 0.5f), new Color(0.72f, 0.92f, 0.72f) };
                        // Baskets at ±1.7, each holding four eggs in a row.
                        foreach (float s in new[] { 1.7f, -1.7f })
                        {
                            Fill(R(s - 0.17f, s + 0.17f, zero, zero + 0.07f), new Color(0.62f, 0.45f, 0.22f));
                            for (int i = 0; i < 4; i++)
                                Dot(R, s - 0.12f + i * 0.08f, zero + 0.11f, 0.10f, eggs[i]);
                        }
                        foreach (float s in new[] { 0.62f, -0.62f })
                        {
                            Fill(R(s - 0.10f, s + 0.10f, zero + 0.02f, zero + 0.26f), eggs[s > 0f ? 1 : 2]);
                            Fill(R(s - 0.10f, s + 0.10f, zero + 0.12f, zero + 0.15f), Color.white);
                        }
                        foreach (float s in new[] { 1.15f, -1.15f })
                            Dot(R, s, zero + 0.08f, 0.10f, new Color(1f, 0.88f, 0.25f));
                        break;
                    }

                case ShelfTheme.NewYear:
                    // Glowing sign placed at fixed heights, not relative to zero.
                    Fill(R(-0.55f, 0.55f, 3.27f, 3.63f), new Color(1f, 0.78f, 0.25f, 0.85f));
                    foreach (var s in new[] { 1.75f, -1.75f })
                        Dot(R, s, zero + 0.27f, 0.30f, new Color(0.85f, 0.87f, 0.92f));
                    foreach (var s in new[] { 1.05f, -1.05f, 2.45f, -2.45f })
                        Dot(R, s, 3.45f, 0.3f, new Color(1f, 0.3f, 0.75f, 0.7f));
                    foreach (var s in new[] { 3f, -3f })
                        Fill(R(s - 0.04f, s + 0.04f, zero, zero + 0.36f), new Color(0.12f, 0.30f, 0.16f));
                    break;

                // Every theme without its own case, Classic among them, gets the sign board with
                // bulb borders, round lamps and figures.
                default:
                    {
                        Fill(R(-1.55f, 1.55f, 3.17f, 3.8f), new Color(0.03f, 0.03f, 0.05f));
                        for (float dx = -1.5f; dx <= 1.5f; dx += 0.21f)
                        {
                            Dot(R, dx, 3.76f, 0.05f, new Color(1f, 0.86f, 0.48f));
                            Dot(R, dx, 3.21f, 0.05f, new Color(1f, 0.86f, 0.48f));
                        }
                        Fill(R(0.05f, 1.2f, 3.36f, 3.62f), new Color(0.25f, 0.95f, 1f, 0.9f));
                        Fill(R(-1f, -0.15f, 3.36f, 3.62f), new Color(1f, 0.25f, 0.65f, 0.9f));
                        foreach (var s in new[] { 2.5f, -2.5f })
                        {
                            Dot(R, s, 3.6f, 0.34f, new Color(1f, 0.86f, 0.48f));
                            Dot(R, s, 3.6f, 0.26f, new Color(0.03f, 0.03f, 0.05f));
                            Dot(R, s, 3.6f, 0.12f, s > 0f ? new Color(0.25f, 0.95f, 1f) : new Color(1f, 0.25f, 0.65f));
                        }
                        var cars = new[] { new Color(0.2f, 0.5f, 0.95f), new Color(0.9f, 0.2f, 0.2f), new Color(0.7f, 0.35f, 0.9f), new Color(1f, 0.55f, 0.15f) };
                        var oz = new[] { 3.02f, 2.62f, -1.86f, -2.2f };
                        for (int i = 0; i < oz.Length; i++)
                        {
                            Fill(R(oz[i] - 0.06f, oz[i] + 0.06f, zero, zero + 0.24f), cars[i]);
                            Dot(R, oz[i], zero + 0.33f, 0.18f, cars[i]);
                        }
                        Fill(R(2.07f, 2.17f, zero, zero + 0.16f), new Color(0.85f, 0.12f, 0.12f));
                        Dot(R, 2.12f, zero + 0.26f, 0.20f, new Color(0.8f, 0.9f, 1f, 0.8f));
                        Fill(R(-3.10f, -3.00f, zero, zero + 0.13f), new Color(0.72f, 0.38f, 0.22f));
                        Fill(R(-3.08f, -3.02f, zero + 0.13f, zero + 0.42f), new Color(0.2f, 0.55f, 0.2f));
                        break;
                    }
            }
        }

        // ---- styles and IMGUI helpers --------------------------------------------------
        /// <summary>The palette of a theme.</summary>
        private static Palette pal(ShelfTheme t) { return Themes.PaletteOf(t); }

        /// <summary>A round-rect alpha texture for nine-slice drawing: sides and middle scale,
        /// corners keep their size. Hidden and not saved, so it survives scene changes.</summary>
        private static Texture2D RoundTexture(int r, Color c)
        {
            // The texture is 2r+2 pixels square, so the nine-slice border r leaves a 2-pixel
            // middle to stretch.
            int n = 2 * r + 2;
            var t = new Texture2D(n, n, TextureFormat.RGBA32, false) { hideFlags = HideFlags.HideAndDontSave, wrapMode = TextureWrapMode.Clamp, filterMode = FilterMode.Bilinear };
            var pixels = new Color[n * n];
            for (int y = 0; y < n; y++)
                for (int x = 0; x < n; x++)
                {
                    float px = x + 0.5f, py = y + 0.5f;
                    // Distance from each pixel centre to the nearest point of the inner square [r,
                    // n−r] decides the alpha.
                    float cx = Mathf.Clamp(px, r, n - r), cy = Mathf.Clamp(py, r, n - r);
                    float d = Mathf.Sqrt((px - cx) * (px - cx) + (py - cy) * (py - cy));
                    // Full alpha inside, with a one-pixel soft edge. Example for r = 2: the corner
                    // pixel (0.5, 0.5) lies 2.12 from (2, 2), so its alpha is 2 − 2.12 + 0.5 ≈
                    // 0.38.
                    pixels[y * n + x] = new Color(c.r, c.g, c.b, c.a * Mathf.Clamp01(r - d + 0.5f));
                }
            t.SetPixels(pixels);
            t.Apply();
            return t;
        }

        /// <summary>
        /// Cached per radius. The style is rebuilt if its texture was destroyed, which the Unity
        /// null check on the background detects.
        /// </summary>
        private static GUIStyle RoundStyle(int r)
        {
            GUIStyle s;
            if (RoundStyles.TryGetValue(r, out s) && s != null && s.normal.background != null) return s;
            s = new GUIStyle { border = new RectOffset(r, r, r, r) };
            s.normal.background = RoundTexture(r, Color.white);
            RoundStyles[r] = s;
            return s;
        }

        private static readonly Dictionary<int, GUIStyle> RoundStyles =
            new Dictionary<int, GUIStyle>();

        /// <summary>
        /// Draws a rounded rect in a colour by tinting the white nine-slice texture. The colour's
        /// alpha is multiplied by the current GUI.color alpha, so dimmed rows fade too.
        /// </summary>
        private static void RFill(Rect rect, Color c, int radius)
        {
            if (Event.current.type != EventType.Repaint) return;
            // The radius is clamped to between 2 and half the shorter side. Example: a 20×10 rect
            // asked for 14 gets 5.
            int r = Mathf.Clamp(radius, 2, Mathf.Max(2, Mathf.FloorToInt(Mathf.Min(rect.width, rect.height) / 2f)));
            var old = GUI.color;
            GUI.color = new Color(c.r, c.g, c.b, c.a * old.a);
            RoundStyle(r).Draw(rect, GUIContent.none, false, false, false, false);
            GUI.color = old;
        }

        private static void ROutline(Rect rect, Color fill, Color line, int radius)
        {
            RFill(rect, line, radius);
            // Fill drawn 1.5 units inside the line colour gives a 1.5-unit border.
            RFill(new Rect(rect.x + 1.5f, rect.y + 1.5f, rect.width - 3f, rect.height - 3f), fill, radius - 1);
        }

        /// <summary>
        /// A square fill, a tinted white texture, drawn on Repaint only.
        /// </summary>
        private static void Fill(Rect r, Color c)
        {
            if (Event.current.type != EventType.Repaint) return;
            var old = GUI.color;
            GUI.color = c;
            GUI.DrawTexture(r, Texture2D.whiteTexture);
            GUI.color = old;
        }

        private void EnsureStyles()
        {
            // Rebuilds the window and card textures and all text styles when the opacity or the
            // resolved theme changes.
            float op = Mathf.Clamp(P.PanelOpacity.Value, 0.4f, 1f);
            // the styles are rebuilt when the opacity or the theme changes
            var theme = Themes.Resolve(P.Theme.Value);
            // Opacity is clamped to 0.4–1, so op×100 stays between 40 and 100, under the theme
            // step of 1000. Example: opacity 0.9 and theme value 2 give 2090.
            float key = op * 100f + (int)theme * 1000f;
            // Styles are also rebuilt if the window texture has been destroyed.
            if (_win != null && Mathf.Approximately(_styleKey, key) && _tWin != null) return;
            _styleKey = key;
            var accent = Themes.PaletteOf(theme).Accent;
            _accent = accent;
            _card = Color.Lerp(BgBase, Color.white, 0.055f);
            _row = Color.Lerp(BgBase, Color.white, 0.11f);
            _line = Color.Lerp(BgBase, accent, 0.35f);
            // Old textures are destroyed before new ones are made.
            if (_tWin != null) Destroy(_tWin);
            if (_tCard != null) Destroy(_tCard);
            _tWin = RoundTexture(22, new Color(BgBase.r, BgBase.g, BgBase.b, op));
            _tCard = RoundTexture(14, _card);
            // A null font keeps the skin's own font.
            Font font = null;
            _win = new GUIStyle(GUI.skin.window) { padding = new RectOffset(0, 0, 0, 0), border = new RectOffset(22, 22, 22, 22) };
            _win.normal.background = _tWin; _win.onNormal.background = _tWin;
            _win.focused.background = _tWin; _win.onFocused.background = _tWin;
            _win.normal.textColor = Color.clear;
            _cardSt = new GUIStyle { padding = new RectOffset(14, 14, 10, 12), margin = new RectOffset(0, 0, 5, 7), border = new RectOffset(14, 14, 14, 14) };
            _cardSt.normal.background = _tCard;
            _lbl = Make(font, 14, FontStyle.Bold, _text, TextAnchor.MiddleLeft, false);
            _desc = Make(font, 12, FontStyle.Normal, _dim, TextAnchor.UpperLeft, true);
            _hint = Make(font, 12, FontStyle.Normal, _dim, TextAnchor.UpperLeft, true);
            _warn = Make(font, 12, FontStyle.Bold, _warnCol, TextAnchor.UpperLeft, true);
            _title = Make(font, 22, FontStyle.Bold, _accent, TextAnchor.MiddleLeft, false);
            _small = Make(font, 12, FontStyle.Normal, _dim, TextAnchor.MiddleLeft, false);
            _smallRight = Make(font, 12, FontStyle.Bold, _dim, TextAnchor.MiddleRight, false);
            _cardTitle = Make(font, 14, FontStyle.Bold, Color.Lerp(_text, _accent, 0.45f), TextAnchor.MiddleLeft, false);
            _btnText = Make(font, 13, FontStyle.Bold, _text, TextAnchor.MiddleCenter, false);
            _navText = Make(font, 15, FontStyle.Bold, _text, TextAnchor.MiddleLeft, false);
            _value = Make(font, 14, FontStyle.Bold, _alt, TextAnchor.MiddleRight, false);
            _toastSt = Make(font, 13, FontStyle.Bold, Color.white, TextAnchor.MiddleCenter, false);
            _closeBtn = Make(null, 15, FontStyle.Bold, _dim, TextAnchor.MiddleCenter, false);
            _closeBtn.hover.textColor = _warnCol;
        }

        /// <summary>
        /// Label-based style with one text colour for normal and hover, no rich text, and clipped
        /// overflow.
        /// </summary>
        private static GUIStyle Make(Font font, int size, FontStyle fs, Color c, TextAnchor a, bool wrap)
        {
            var s = new GUIStyle(GUI.skin.label) { fontSize = size, fontStyle = fs, alignment = a, wordWrap = wrap, richText = false, clipping = TextClipping.Clip };
            if (font != null) s.font = font;
            s.normal.textColor = c;
            s.hover.textColor = c;
            return s;
        }

        /// <summary>Left nav item: accent bar + lift when the page is open.</summary>
        private bool NavItem(string label, bool on)
        {
            // The whole item is an invisible button; its look is painted only on Repaint. The open
            // page gets a tinted background and an accent bar, and a hovered one gets a faint
            // wash.
            var r = GUILayoutUtility.GetRect(10f, 38f, GUILayout.ExpandWidth(true));
            bool hover = r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint)
            {
                var fr = new Rect(r.x, r.y + 2f, r.width, r.height - 4f);
                if (on)
                {
                    RFill(fr, Color.Lerp(BgBase, _accent, 0.26f), 12);
                    RFill(new Rect(fr.x + 6f, fr.y + 9f, 4f, fr.height - 18f), _accent, 2);
                }
                else if (hover) RFill(fr, new Color(1f, 1f, 1f, 0.07f), 12);
                _navText.normal.textColor = on ? _accent : _text;
                GUI.Label(new Rect(r.x + 18f, r.y, r.width - 22f, r.height), label, _navText);
            }
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        /// <summary>Tooltip collected this frame, drawn last by DrawTip (beats the card clipping).</summary>
        private string _tip;
        private GUIStyle _tipSt;

        /// <summary>
        /// Records the tooltip for this Repaint when the pointer is over r. A later call wins over
        /// an earlier one, and no tooltip is taken during a card drag.
        /// </summary>
        private void Tip(Rect r, string text)
        {
            var e = Event.current;
            if (e.type == EventType.Repaint && !string.IsNullOrEmpty(text) && r.Contains(e.mousePosition) && !_dragging)
                _tip = text;
        }

        /// <summary>
        /// Paints the collected tooltip near the pointer, at most 340 units wide.
        /// </summary>
        private void DrawTip()
        {
            if (Event.current.type != EventType.Repaint || string.IsNullOrEmpty(_tip)) return;
            if (_tipSt == null) { _tipSt = Make(null, 13, FontStyle.Normal, _text, TextAnchor.UpperLeft, true); _tipSt.padding = new RectOffset(10, 10, 7, 8); }
            var content = new GUIContent(_tip);
            float w = Mathf.Min(340f, _tipSt.CalcSize(content).x + 4f);
            float h = _tipSt.CalcHeight(content, w);
            var mouse = Event.current.mousePosition;
            var r = new Rect(mouse.x + 16f, mouse.y + 18f, w, h);
            // Flips to the left of or above the pointer when the box would pass within 8 units of
            // the window's edge.
            if (r.xMax > _rect.width - 8f) r.x = mouse.x - w - 10f;
            if (r.yMax > _rect.height - 8f) r.y = mouse.y - h - 10f;
            ROutline(r, new Color(0.02f, 0.03f, 0.04f, 0.96f), Color.Lerp(BgBase, _accent, 0.6f), 9);
            GUI.Label(r, content, _tipSt);
        }

        private GUIStyle _field;
        /// <summary>
        /// Focus name of the number field, used to move focus to it and to tell when focus has
        /// left.
        /// </summary>
        private const string NumControl = "ess-number";

        /// <summary>
        /// Style of the number field, built on first use and rebuilt if its texture is gone.
        /// </summary>
        private GUIStyle Field()
        {
            if (_field == null || _field.normal.background == null)
            {
                _field = new GUIStyle(GUI.skin.textField)
                {
                    fontSize = 14, fontStyle = FontStyle.Bold, alignment = TextAnchor.MiddleCenter,
                    padding = new RectOffset(6, 6, 3, 3), border = new RectOffset(8, 8, 8, 8),
                };
                var tex = RoundTexture(8, Color.Lerp(_row, Color.black, 0.35f));
                var focusTex = RoundTexture(8, Color.Lerp(_row, _accent, 0.18f));
                _field.normal.background = tex; _field.hover.background = tex;
                _field.focused.background = focusTex; _field.active.background = focusTex;
                _field.normal.textColor = _text; _field.hover.textColor = _text;
                _field.focused.textColor = Color.white; _field.active.textColor = Color.white;
            }
            return _field;
        }

        /// <summary>
        /// Last laid-out rect of each card by key, from Repaint, used by the drag swap in
        /// FlushCards. Entries for cards no longer drawn stay in the dictionary.
        /// </summary>
        private readonly Dictionary<string, Rect> _cardRects =
            new Dictionary<string, Rect>();
        /// <summary>
        /// Drawing offset per card key, as stored by CardOffset and set by a swap.
        /// </summary>
        private readonly Dictionary<string, float> _cardOff =
            new Dictionary<string, float>();
        /// <summary>
        /// Saved title order per tab Id, parsed from and written to the CardOrder setting.
        /// </summary>
        private readonly Dictionary<string, List<string>> _orders =
            new Dictionary<string, List<string>>();
        /// <summary>
        /// Keys ("tab/title") of folded cards.
        /// </summary>
        private readonly HashSet<string> _folded =
            new HashSet<string>();
        /// <summary>
        /// Start values far in the past, so the first swap is not held back by the throttle.
        /// </summary>
        private float _swapAt = -9f;
        private int _swapFrame = -9;
        private const float NavWidth = 200f;
        private const float HeaderHeight = 58f;
        private const int WindowId = 1163088689;
        private const float MinWidth = 860f;
        private const float MinHeight = 500f;
        private const float PreviewH = 170f;
        /// <summary>
        /// Default window rect, the same one "Default window" restores.
        /// </summary>
        private Rect _rect = new Rect(70f, 70f, 980f, 680f);
        private Vector2 _scroll;
        private Vector2 _navScroll;
        private string _tab;
        private bool _resizing;
        /// <summary>
        /// Until this time the reset-all button stays armed.
        /// </summary>
        private float _confirmResetUntil;
        private CursorLockMode _prevLock;
        private bool _prevVisible;
        /// <summary>
        /// Set by Set and Closing, and cleared by SaveNow.
        /// </summary>
        private bool _dirty;
        /// <summary>
        /// Time for the deferred save, or −1 when none is pending.
        /// </summary>
        private float _saveAt = -1f;
        private string _toast;
        private float _toastUntil;
        private Vector2 _gripOff;
        private float _scale = 1f;
        private List<Page> _pages;

        // ---- colours and styles ----
        private static readonly Color BgBase = new Color(0.035f, 0.05f, 0.065f);
        private Color _accent = new Color(0.45f, 0.92f, 0.86f);
        private readonly Color _alt = new Color(0.79f, 0.91f, 0.9f);
        private readonly Color _text = new Color(0.95f, 0.97f, 0.96f);
        private readonly Color _dim = new Color(0.66f, 0.72f, 0.73f);
        private readonly Color _warnCol = new Color(1f, 0.68f, 0.32f);
        private Color _card;
        private Color _row;
        private Color _line;
        private GUIStyle _win, _cardSt, _title, _small, _smallRight, _lbl, _desc, _hint, _warn;
        private GUIStyle _cardTitle, _btnText, _navText, _value, _closeBtn, _toastSt;
        private Texture2D _tWin, _tCard;
        /// <summary>
        /// Combined opacity and theme key of the current styles; −1 forces a rebuild.
        /// </summary>
        private float _styleKey = -1f;
        /// <summary>
        /// Row width from the last DrawWindow, used by every row widget.
        /// </summary>
        private float _rowWidth = 500f;
        /// <summary>
        /// Measured description heights keyed by rounded text width and text.
        /// </summary>
        private readonly Dictionary<string, float> _heightCache =
            new Dictionary<string, float>();

        // ---- editable number fields ----
        private string _editKey;
        /// <summary>
        /// Text being typed into the open number field, already filtered.
        /// </summary>
        private string _editBuf;
        /// <summary>
        /// Set when an edit starts; the field is focused on the next Repaint and the flag cleared.
        /// </summary>
        private bool _editFocus;
        /// <summary>
        /// True once the field has had focus, so a later loss of focus can end the edit.
        /// </summary>
        private bool _editHadFocus;

        /// <summary>The slider's value box: shows the current value; a click turns it into a small
        /// text field with that value. Enter, a click outside, or losing focus takes the number
        /// (the old value stays if nothing usable is typed); Escape cancels.</summary>
        private float ValueBox(ConfigEntryBase e, Rect r, float value, float min, float max, string shown, bool integer)
        {
            // An entry is identified by section/key, and only one field can be in edit mode at a
            // time.
            string key = e.Definition.Section + "/" + e.Definition.Key;
            var ev = Event.current;
            if (_editKey != key)
            {
                bool hover = r.Contains(ev.mousePosition);
                if (ev.type == EventType.Repaint)
                {
                    if (hover) RFill(new Rect(r.x - 2f, r.y - 1f, r.width + 4f, r.height + 2f), Color.Lerp(_row, Color.white, 0.10f), 8);
                    GUI.Label(new Rect(r.x, r.y, r.width - 4f, r.height), shown, _value);
                }
                Tip(r, "Click to type a number (" + Num(min, integer) + " to " + Num(max, integer) + ").");
                // A click opens the editor with the current value, formatted by Num.
                if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                {
                    _editKey = key;
                    _editBuf = Num(value, integer);
                    _editFocus = true;
                    _editHadFocus = false;
                }
                // Outside edit mode the value passes through unchanged.
                return value;
            }
            bool enter = ev.type == EventType.KeyDown && (ev.keyCode == KeyCode.Return || ev.keyCode == KeyCode.KeypadEnter);
            bool escape = ev.type == EventType.KeyDown && ev.keyCode == KeyCode.Escape;
            // A press anywhere outside the field ends the edit, also one that a control drawn
            // before it has used. The event is not used here, so the click still reaches what was
            // clicked.
            bool outside = ev.rawType == EventType.MouseDown && !r.Contains(ev.mousePosition);

            GUI.SetNextControlName(NumControl);
            // Input is limited to 8 characters.
            var typed = GUI.TextField(r, _editBuf ?? "", 8, Field());
            if (typed != _editBuf)
            {
                // Only digits and '-' are kept, plus '.' and ',' for floats. Example: "1a2.5"
                // becomes "125" for an integer and "12.5" for a float.
                var sb = new StringBuilder();
                foreach (char c in typed)
                    if ((c >= '0' && c <= '9') || c == '-' || (!integer && (c == '.' || c == ','))) sb.Append(c);
                _editBuf = sb.ToString();
            }
            bool focused = GUI.GetNameOfFocusedControl() == NumControl;
            // Focus is requested on a Repaint, after the named field exists in this event.
            if (_editFocus && ev.type == EventType.Repaint)
            { GUI.FocusControl(NumControl); _editFocus = false; }
            else if (focused) _editHadFocus = true;
            // Focus counts as lost only after it was once held and while no focus request is
            // pending.
            bool lost = _editHadFocus && !focused && !_editFocus;
            if (enter || outside || lost)
            {
                // A comma counts as a decimal point, and the number is parsed with the invariant
                // culture. Empty input, or "-" alone, keeps the old value. Example: "2,5" for a
                // 0–2 float gives 2.
                if (float.TryParse((_editBuf ?? "").Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out float num))
                    value = Mathf.Clamp(integer ? Mathf.Round(num) : num, min, max);
                // Only Enter uses the event; an outside click still reaches what was clicked.
                EndEdit(enter);
            }
            else if (escape) EndEdit(true);
            return value;
        }

        private void EndEdit(bool useEvent)
        {
            _editKey = null;
            _editBuf = null;
            _editHadFocus = false;
            // Clearing keyboard control takes focus away from the text field.
            GUIUtility.keyboardControl = 0;
            if (useEvent) Event.current.Use();
        }

        private static string Num(float v, bool integer)
        {
            // Floats show up to two decimals with a dot: 0.75 shows "0.75", 1 shows "1".
            return integer ? Mathf.RoundToInt(v).ToString() : v.ToString("0.##", CultureInfo.InvariantCulture);
        }

        /// <summary>Reserves one setting row: the text wraps inside textWidth, the row grows with
        /// the text. textWidth comes back so the caller draws the text the same way.</summary>
        private Rect RowRect(string desc, float controlWidth, out float textWidth)
        {
            // Text gets the row width minus the control width and 34 of padding, but never less
            // than 120.
            textWidth = Mathf.Max(120f, _rowWidth - controlWidth - 34f);
            float h = 34f;
            if (!string.IsNullOrEmpty(desc))
            {
                string hkey = Mathf.RoundToInt(textWidth) + "|" + desc;
                float dh;
                if (!_heightCache.TryGetValue(hkey, out dh))
                {
                    // The cache is emptied once it passes 600 entries, which bounds its size when
                    // the panel is resized.
                    if (_heightCache.Count > 600) _heightCache.Clear();
                    dh = _desc.CalcHeight(new GUIContent(desc), textWidth);
                    _heightCache[hkey] = dh;
                }
                // A title line of 26 plus the text plus 6, with a minimum of 48. Example: text 30
                // high gives a row of 62.
                h = Mathf.Max(48f, 26f + dh + 6f);
            }
            return GUILayoutUtility.GetRect(10f, h, GUILayout.ExpandWidth(true));
        }

        /// <summary>A row: washed with white while the mouse is over it (the hover cue of the row).</summary>
        private void RowText(Rect r, string title, string desc, float textWidth, bool hover, bool dim)
        {
            // The background lightens by 5% while hovered.
            RFill(r, Color.Lerp(_row, Color.white, hover ? 0.05f : 0f), 11);
            var col = GUI.color;
            // Dim rows draw their text at half alpha.
            if (dim) GUI.color = new Color(col.r, col.g, col.b, col.a * 0.5f);
            GUI.Label(new Rect(r.x + 12f, r.y + (string.IsNullOrEmpty(desc) ? 6f : 5f), textWidth, 22f), title, _lbl);
            if (!string.IsNullOrEmpty(desc))
                GUI.Label(new Rect(r.x + 12f, r.y + 26f, textWidth, r.height - 28f), desc, _desc);
            GUI.color = col;
        }

        /// <summary>
        /// The whole row is one invisible button that flips the switch through Set. The knob sits
        /// at the right when on.
        /// </summary>
        private void Switch(ConfigEntry<bool> e, string title, string desc, bool dim = false)
        {
            if (e == null) return;
            var r = RowRect(desc, 70f, out var tw);
            bool hover = r.Contains(Event.current.mousePosition);
            bool v = e.Value;
            if (Event.current.type == EventType.Repaint)
            {
                RowText(r, title, desc, tw, hover, dim);
                var sw = new Rect(r.xMax - 62f, r.center.y - 13f, 46f, 26f);
                RFill(sw, v ? Color.Lerp(_row, _accent, 0.85f) : new Color(0.36f, 0.39f, 0.42f), 13);
                RFill(new Rect(v ? sw.xMax - 24f : sw.x + 2f, sw.y + 2f, 22f, 22f), new Color(0.98f, 0.98f, 0.98f), 11);
            }
            if (GUI.Button(r, GUIContent.none, GUIStyle.none))
                Set(e, !v);
            GUILayout.Space(3f);
        }

        /// <summary>Choice buttons at the right of a row; labels are measured.</summary>
        private void Choice(ConfigEntryBase e, string title, string desc, object[] values, string[] labels, bool dim = false)
        {
            if (e == null) return;
            float total = 0f;
            var widths = new float[labels.Length];
            for (int i = 0; i < labels.Length; i++)
            {
                widths[i] = Mathf.Max(64f, _btnText.CalcSize(new GUIContent(labels[i])).x + 22f);
                total += widths[i] + 6f;
            }
            var r = RowRect(desc, total, out var tw);
            bool hover = r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint) RowText(r, title, desc, tw, hover, dim);
            float cx = r.xMax - total - 8f;
            for (int i = 0; i < labels.Length; i++)
            {
                var cr = new Rect(cx, r.center.y - 14f, widths[i], 28f);
                if (Chip(cr, labels[i], Equals(e.BoxedValue, values[i])))
                    Set(e, values[i]);
                cx += widths[i] + 6f;
            }
            GUILayout.Space(3f);
        }

        /// <summary>
        /// Draws a chip and returns true on click. Locked chips get a darker fill and a label
        /// shifted left to leave room for the padlock.
        /// </summary>
        private bool Chip(Rect r, string label, bool on, bool locked = false)
        {
            bool hover = r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint)
            {
                var bg = on ? Color.Lerp(_row, _accent, 0.45f) : Color.Lerp(_row, Color.white, hover ? 0.10f : 0.02f);
                if (locked) bg = Color.Lerp(_row, Color.black, hover ? 0.10f : 0.25f);
                ROutline(r, bg, on ? _accent : _line, 14);
                _btnText.normal.textColor = locked ? _dim : (on ? Color.white : _text);
                GUI.Label(locked ? new Rect(r.x, r.y, r.width - 14f, r.height) : r, label, _btnText);
            }
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        private bool ButtonAt(Rect r, string label, Color tone)
        {
            // Hover and tint follow GUI.enabled, so a disabled button looks dimmed and shows no
            // hover.
            bool hover = GUI.enabled && r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint)
            {
                var tint = GUI.enabled ? tone : _dim;
                ROutline(r, Color.Lerp(_row, tint, hover ? 0.38f : 0.22f), Color.Lerp(_row, tint, 0.75f), 15);
                _btnText.normal.textColor = Color.Lerp(tint, Color.white, 0.35f);
                GUI.Label(r, label, _btnText);
            }
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// Like ButtonAt, but reserves its own 32-high layout rect of the given width.
        /// </summary>
        private bool Button(string label, Color tone, float width)
        {
            var r = GUILayoutUtility.GetRect(width, 32f, GUILayout.Width(width), GUILayout.Height(32f));
            bool hover = r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint)
            {
                ROutline(r, Color.Lerp(_row, tone, hover ? 0.38f : 0.22f), Color.Lerp(_row, tone, 0.75f), 15);
                _btnText.normal.textColor = Color.Lerp(tone, Color.white, 0.35f);
                GUI.Label(r, label, _btnText);
            }
            return GUI.Button(r, GUIContent.none, GUIStyle.none);
        }

        /// <summary>
        /// Range defaults to 0–100 unless the entry carries an AcceptableValueRange. The label is
        /// the value followed by the unit.
        /// </summary>
        private void SliderInt(ConfigEntry<int> e, string title, string desc, string unit = "", bool dim = false)
        {
            if (e == null) return;
            int min = 0, max = 100;
            var range = e.Description.AcceptableValues as AcceptableValueRange<int>;
            if (range != null) { min = range.MinValue; max = range.MaxValue; }
            float pick = SliderRow(e, title, desc, e.Value, min, max, e.Value + unit, dim, true);
            int v = Mathf.Clamp(Mathf.RoundToInt(pick), min, max);
            if (v != e.Value) Set(e, v);
        }

        private void SliderFloat(ConfigEntry<float> e, string title, string desc, string fmt, string unit = "", bool dim = false)
        {
            if (e == null) return;
            float min = 0f, max = 1f;
            var range = e.Description.AcceptableValues as AcceptableValueRange<float>;
            if (range != null) { min = range.MinValue; max = range.MaxValue; }
            // Snap step follows the format: "0" snaps to 1, "0.0" to 0.1, anything else to 0.05.
            float step = fmt == "0" ? 1f : (fmt == "0.0" ? 0.1f : 0.05f);
            float pick = SliderRow(e, title, desc, e.Value, min, max, e.Value.ToString(fmt) + unit, dim, integer: false);
            // An untouched slider keeps its value, also one off the snap steps (0.96 from 0.4 by 0.05).
            if (Mathf.Approximately(pick, e.Value)) return;
            // Snaps to the step measured from min. Example: min 0.4 and pick 0.63 give (0.23 /
            // 0.05) = 4.6, which rounds to 5, so 0.65.
            pick = Mathf.Clamp(min + Mathf.Round((pick - min) / step) * step, min, max);
            if (!Mathf.Approximately(pick, e.Value)) Set(e, pick);
        }

        /// <summary>
        /// Lays out from the right edge: a 66-wide Reset chip, a 70-wide value box, then the
        /// slider, each 6 apart. Knob, ValueBox and Reset run in that order, so a later control's
        /// value wins, and the caller writes the result.
        /// </summary>
        private float SliderRow(ConfigEntryBase e, string title, string desc, float value, float min, float max, string shown, bool dim,
            bool integer = true)
        {
            // Example: _rowWidth 698 gives 251, which is clamped to 230.
            float sliderW = Mathf.Clamp(_rowWidth * 0.36f, 150f, 230f);   // a narrow panel keeps room for the text
            var r = RowRect(desc, sliderW + 70f + 66f + 16f, out var tw);
            bool hover = r.Contains(Event.current.mousePosition);
            if (Event.current.type == EventType.Repaint) RowText(r, title, desc, tw, hover, dim);
            float rx = r.xMax - 8f;
            var rst = new Rect(rx - 66f, r.center.y - 14f, 66f, 28f); rx -= 66f;
            var val = new Rect(rx - 70f - 6f, r.center.y - 12f, 70f, 24f); rx -= 76f;
            var rs = new Rect(rx - sliderW - 6f, r.center.y - 15f, sliderW, 30f);
            value = Knob(rs, value, min, max);                              // leftmost
            value = ValueBox(e, val, value, min, max, shown, integer);      // value field between slider and reset
            bool isDefault = Equals(e.BoxedValue, e.DefaultValue);
            // Reset is disabled while the entry already has its default value.
            bool was = GUI.enabled; GUI.enabled = !isDefault;
            // The default is written through Set and also returned, so the caller sees no
            // difference and does not write again.
            if (Chip(rst, "Reset", false) && !isDefault) { Set(e, e.DefaultValue); value = Convert.ToSingle(e.DefaultValue); }
            GUI.enabled = was;
            GUILayout.Space(3f);
            return value;
        }

        /// <summary>
        /// Horizontal slider returning an unrounded value. A press captures hotControl, so dragging
        /// keeps working outside the row until release.
        /// </summary>
        private float Knob(Rect r, float v, float min, float max)
        {
            int id = GUIUtility.GetControlID(FocusType.Passive);
            // The track is inset 12 units on each side; span is at least 1, which avoids dividing
            // by zero.
            float x0 = r.x + 12f, span = Mathf.Max(1f, r.width - 24f);
            float Frac(float x) => Mathf.Clamp01((x - x0) / span);
            var ev = Event.current;
            var type = ev.GetTypeForControl(id);
            switch (type)
            {
                case EventType.MouseDown:
                    if (ev.button == 0 && r.Contains(ev.mousePosition))
                    {
                        GUIUtility.hotControl = id;
                        // The pointer x maps linearly from min at the left end of the track to max
                        // at the right end.
                        v = Mathf.Lerp(min, max, Frac(ev.mousePosition.x));
                        ev.Use();
                    }
                    break;
                case EventType.MouseDrag:
                    if (GUIUtility.hotControl == id)
                    {
                        v = Mathf.Lerp(min, max, Frac(ev.mousePosition.x));
                        ev.Use();
                    }
                    break;
                case EventType.MouseUp:
                    if (GUIUtility.hotControl == id)
                    {
                        GUIUtility.hotControl = 0;
                        ev.Use();
                    }
                    break;
                case EventType.Repaint:
                    // With equal min and max, the knob sits at the left end.
                    float frac = Mathf.Approximately(max, min) ? 0f : Mathf.Clamp01((v - min) / (max - min));
                    float cy = r.center.y;
                    RFill(new Rect(x0, cy - 3f, span, 6f), Color.Lerp(_row, Color.white, 0.18f), 3);
                    // The filled part is at least 6 wide, so the accent stays visible at min.
                    RFill(new Rect(x0, cy - 3f, Mathf.Max(6f, span * frac), 6f), _accent, 3);
                    bool act = GUIUtility.hotControl == id;
                    // Knob size is 22, 23 when hovered and 24 while held, over a slightly offset
                    // shadow.
                    float k = act ? 24f : (r.Contains(ev.mousePosition) ? 23f : 22f);
                    float kx = x0 + span * frac;
                    RFill(new Rect(kx - k / 2f - 1f, cy - k / 2f + 1f, k + 2f, k + 2f), new Color(0f, 0f, 0f, 0.3f), 13);
                    RFill(new Rect(kx - k / 2f, cy - k / 2f, k, k), Color.white, 12);
                    break;
            }
            return v;
        }

        private void Hint(string text)
        {
            GUILayout.Label(text, _hint);
            GUILayout.Space(2f);
        }

        /// <summary>
        /// Queued card: Title is its key, Shown is optional caption text, Note is a hint above the
        /// body, and Body draws its contents.
        /// </summary>
        private sealed class CardRec
        {
            public string Title;
            public string Shown;
            public string Note;
            public Action Body;
        }

        /// <summary>
        /// Id is stored in config and used in card keys; Title is the text in the page list.
        /// </summary>
        private sealed class Page
        {
            public string Id;
            public string Title;
            public Action Draw;
        }

        /// <summary>
        /// Used by the preview to turn world z and y ranges into a panel rect.
        /// </summary>
        private delegate Rect Mapper(float z0, float z1, float y0, float y1);
    }
}
