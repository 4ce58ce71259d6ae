/*
 * Lays out immediate-mode GUI controls in a current frame. Each control is handed the next
 * rectangle, and the cursor then moves on by the control's size plus a 4-pixel gap. Rows, columns,
 * boxes and scroll views push the current frame on a stack and pop it in their End call, so every
 * Begin needs its matching End, in nested order. Boxes, sliders, text fields and unnamed scroll
 * views are keyed by owner and a per-pass counter, so they must be emitted in the same order on
 * every pass. Box heights and scroll content heights measured on one pass are read back on the
 * next one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SCTCommon
{
    internal class SctLayout
    {
        /// <summary>
        /// Cursor state. X and Y are where the next vertical control goes and Width is the space
        /// available. Inside a row, RowX is the next control's x and RowHeight is the tallest item
        /// placed so far.
        /// </summary>
        private struct Frame
        {
            public float X, Y, Width;
            public bool Horizontal;
            public float RowX, RowHeight;
        }

        /// <summary>
        /// Outer frames saved by the Begin calls and restored by EndHorizontal, EndColumn, EndBox
        /// and EndScroll.
        /// </summary>
        private readonly Stack<Frame> _frames = new Stack<Frame>();
        /// <summary>
        /// Top y of each open column, used by EndColumn to measure the column's height.
        /// </summary>
        private readonly Stack<float> _columnTops = new Stack<float>();
        /// <summary>
        /// Key and outer top y of each open box, popped by EndBox.
        /// </summary>
        private readonly Stack<(string, float)> _boxKeys = new Stack<(string, float)>();
        /// <summary>
        /// Key and view height of each open scroll view; EndScroll reads back only the key.
        /// </summary>
        private readonly Stack<(string, float)> _scrollKeys = new Stack<(string, float)>();
        private Frame _f;
        private int _owner;
        private int _counter;
        /// <summary>
        /// These dictionaries are static, so offsets and measured heights outlive a single pass and
        /// a single layout. They are keyed by "owner:counter" or by a caller-given id.
        /// </summary>
        private static readonly Dictionary<string, float> ScrollOffsets = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> ContentHeights = new Dictionary<string, float>();
        private static readonly Dictionary<string, float> BoxHeights = new Dictionary<string, float>();
        /// <summary>
        /// Key of the slider being dragged, or null. Because it is static, at most one slider drags
        /// at a time across all layouts.
        /// </summary>
        private static string _activeSlider;
        /// <summary>
        /// Key of the text field that has keyboard focus, or null; IsTyping reads it.
        /// </summary>
        private static string _focusedField;

        /// <summary>
        /// Y of the next vertical control; inside a row, this is the row's top.
        /// </summary>
        public float Bottom => _f.Y;

        /// <summary>
        /// Inside a row this is the width still free. For example, a frame at X 10, 300 wide, with
        /// RowX at 110 leaves 200.
        /// </summary>
        public float Width => _f.Horizontal ? (_f.Width - (_f.RowX - _f.X)) : _f.Width;

        /// <summary>
        /// Call this at the start of each GUI pass, before any control. The owner value keeps this
        /// layout's keys apart from those of other layouts that share the static dictionaries.
        /// </summary>
        public void Begin(Rect area, int owner = 0)
        {
            _frames.Clear();
            _owner = owner;
            _counter = 0; // les identifiants de contrôle repartent à zéro à chaque image
            _f = new Frame { X = area.x, Y = area.y, Width = area.width };
        }

        /// <summary>
        /// Closes at most one row still left open; columns, boxes and scroll views must be closed
        /// by the caller.
        /// </summary>
        public void End()
        {
            if (_f.Horizontal) EndHorizontal();
        }

        /// <summary>
        /// For owner 3, the third keyed control of a pass gets "3:2". The counter only advances for
        /// controls that call this method.
        /// </summary>
        private string NextKey() => _owner + ":" + _counter++;

        /// <summary>
        /// A negative width fills the remaining space. In a row, x advances by width + 4 and y
        /// stays put. Otherwise y advances, so a 24-high control at Y 10 leaves the next one at Y
        /// 38.
        /// </summary>
        private Rect Next(float width, float height)
        {
            if (_f.Horizontal)
            {
                float w = width < 0 ? _f.Width - (_f.RowX - _f.X) : width;
                Rect r = new Rect(_f.RowX, _f.Y, w, height);
                _f.RowX += w + 4;
                _f.RowHeight = Math.Max(_f.RowHeight, height);
                return r;
            }
            else
            {
                Rect r = new Rect(_f.X, _f.Y, width < 0 ? _f.Width : width, height);
                _f.Y += height + 4;
                return r;
            }
        }

        /// <summary>
        /// Inside a row, the height argument is used as horizontal space.
        /// </summary>
        public void Space(float height = 8)
        {
            if (_f.Horizontal) _f.RowX += height;
            else _f.Y += height;
        }

        /// <summary>
        /// The row starts at the frame's X at the current Y; its height is only known once it is
        /// closed.
        /// </summary>
        public void BeginHorizontal()
        {
            _frames.Push(_f);
            _f.Horizontal = true;
            _f.RowX = _f.X;
            _f.RowHeight = 0;
        }

        /// <summary>
        /// Restores the frame saved at the row's start and moves below the tallest item. A row
        /// whose tallest item is 24 high, started at Y 50, leaves Y at 78.
        /// </summary>
        public void EndHorizontal()
        {
            float rowHeight = _f.RowHeight;
            _f = _frames.Pop();
            _f.Y += rowHeight + 4;
        }

        /// <summary>
        /// The column is a vertical sub-frame starting at the row's current x. By default it takes
        /// what is left of the row's width.
        /// </summary>
        public void BeginColumn(float width = -1)
        {
            float w = width < 0 ? _f.Width - (_f.RowX - _f.X) : width;
            _frames.Push(_f);
            _columnTops.Push(_f.Y);
            _f = new Frame { X = _f.RowX, Y = _f.Y, Width = w };
        }

        /// <summary>
        /// A column started at Y 50 and ending at Y 130 is 80 high. The row then moves past the
        /// column's width plus 4, and RowHeight grows to at least 80.
        /// </summary>
        public void EndColumn()
        {
            float height = _f.Y - _columnTops.Pop();
            float w = _f.Width;
            _f = _frames.Pop();
            _f.RowX += w + 4;
            _f.RowHeight = Math.Max(_f.RowHeight, height);
        }

        // Le rectangle du cadre est dessiné avant son contenu, dimensionné sur la mesure de l'image
        // précédente : le contenu se trace par-dessus, et le mesurage n'a pas à deviner la géométrie.
        public void BeginBox()
        {
            string id = NextKey();
            // On a box's first pass nothing is stored, so measured is 0 and no background is
            // drawn. From the next pass on, the background uses the last measured height.
            BoxHeights.TryGetValue(id, out float measured);
            // inner is the left and right inset and pad is the top padding; both are larger with
            // the theme.
            float inner = SctGui.Themed ? 10 : 6;
            float pad = SctGui.Themed ? 8 : 4;
            if (measured > 0)
            {
                if (SctGui.Themed) SctGui.DrawSection(new Rect(_f.X, _f.Y, _f.Width, measured));
                else GUI.Box(new Rect(_f.X, _f.Y, _f.Width, measured), "");
            }
            _frames.Push(_f);
            _f.X += inner;
            _f.Width -= 2 * inner;
            _f.Y += pad;
            // Stores the box's outer top, which is the frame's Y before the padding.
            _boxKeys.Push((id, _f.Y - pad));
        }

        public void EndBox()
        {
            (string id, float top) = _boxKeys.Pop();
            // The themed look adds 4 pixels of bottom padding under the content.
            float innerBottom = _f.Y + (SctGui.Themed ? 4 : 0);
            _f = _frames.Pop();
            // If the top is 100 and the content ends at Y 160 with the theme, innerBottom is 164
            // and 66 is stored.
            BoxHeights[id] = innerBottom - top + 2;
            // In that example the next control starts at 170, which is the box top plus its stored
            // height plus the usual 4-pixel gap.
            _f.Y = innerBottom + 2 + 4;
        }

        public void Label(string text, float width = -1)
        {
            // Text with a line break gets a measured height; anything else gets one standard row.
            GUI.Label(Next(width, text.Contains("\n") ? SctGui.TextHeight(text) : SctGui.Row), text, SctGui.Label);
        }

        // L'indice est dessiné sous le titre, en gris.
        public void Header(string text, string hint = null)
        {
            // Always 28 pixels high and full width, so the title does not share a row slot.
            GUI.Label(Next(-1, 28), "<size=17><b>" + text + "</b></size>", SctGui.Label);
            if (hint != null)
                Label("<color=#" + (SctGui.Themed ? "AEB8C8" : "999999") + ">" + hint + "</color>");
        }

        /// <summary>
        /// Only a mouse-down inside the rect counts, and only while the GUI is enabled. The click
        /// is then recorded with SctGui.NoteClick and handed to SctGui.Use.
        /// </summary>
        private bool Clicked(Rect rect)
        {
            if (!GUI.enabled)
                return false;
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !SctGui.Contains(rect, e.mousePosition))
                return false;
            SctGui.NoteClick(_owner, e.mousePosition);
            SctGui.Use(e);
            return true;
        }

        // Surface cliquable : AreaClick retourne le point du clic en repère local de la surface.
        // Le bouton du clic est remonté pour qu'un appelant distingue le bouton 0 du 1.
        public Rect Area(float width, float height) => Next(width, height);

        /// <summary>
        /// The local point is the mouse position minus the rect's origin, so a click at (130, 45)
        /// in a rect at (100, 40) gives (30, 5).
        /// </summary>
        public bool AreaClick(Rect rect, out Vector2 local, out int button)
        {
            local = Vector2.zero;
            button = -1;
            if (!GUI.enabled)
                return false;
            Event e = Event.current;
            if (e == null || e.type != EventType.MouseDown || !SctGui.Contains(rect, e.mousePosition))
                return false;
            local = new Vector2(e.mousePosition.x - rect.x, e.mousePosition.y - rect.y);
            try
            {
                // If reading the button throws, the click is reported as button 0.
                button = e.button;
            }
            catch (Exception)
            {
                button = 0;
            }
            SctGui.NoteClick(_owner, e.mousePosition);
            SctGui.Use(e);
            return true;
        }

        /// <summary>
        /// The click is tested before drawing. A height of 0 or less means one standard row.
        /// </summary>
        public bool Button(string text, float width = -1, float height = 0)
        {
            if (height <= 0)
                height = SctGui.Row;
            Rect r = Next(width, height);
            bool clicked = Clicked(r);
            SctGui.DrawButton(r, text, false);
            return clicked;
        }

        /// <summary>
        /// The flipped value is only returned, so the caller must store it back.
        /// </summary>
        public bool Toggle(bool value, string text, float width = -1)
        {
            Rect r = Next(width, SctGui.Row);
            if (Clicked(r))
                value = !value;
            SctGui.DrawCheck(r, text, value);
            return value;
        }

        public bool ToggleButton(bool value, string text, float width = -1, float height = 0)
        {
            if (height <= 0)
                height = SctGui.Row;
            Rect r = Next(width, height);
            if (Clicked(r))
                value = !value;
            SctGui.DrawButton(r, text, value);
            return value;
        }

        public int Toolbar(int selected, string[] labels, float width = -1, float height = 0)
        {
            if (height <= 0)
                height = SctGui.Row;
            // Buttons share the width minus 4-pixel gaps. For example, 300 wide with 3 labels
            // gives (300 - 8) / 3, about 97.3 each.
            float w = ((width < 0 ? Width : width) - 4 * (labels.Length - 1)) / labels.Length;
            bool wasHorizontal = _f.Horizontal;
            // A row is opened only if none is open already, so a toolbar can sit inside an
            // existing row.
            if (!wasHorizontal)
                BeginHorizontal();
            int result = selected;
            for (int i = 0; i < labels.Length; i++)
            {
                Rect r = Next(w, height);
                if (Clicked(r))
                    result = i;
                SctGui.DrawButton(r, labels[i], i == result);
            }
            if (!wasHorizontal)
                EndHorizontal();
            return result;
        }

        public float Slider(float value, float min, float max, float width = -1)
        {
            string id = NextKey();
            Rect row = Next(width, SctGui.Row);
            Rect track = new Rect(row.x, row.y + row.height / 2 - 3, row.width, 6);
            // The value's position from 0 to 1: 5 in the range 0–10 gives 0.5. When max is not
            // above min, the thumb rests at the left end.
            float fraction = max > min ? Mathf.Clamp01((value - min) / (max - min)) : 0;
            // Subtracting the thumb's 12-pixel width keeps it inside the track at fraction 1.
            Rect thumb = new Rect(track.x + fraction * (track.width - 12), row.y + 2, 12, row.height - 4);
            if (SctGui.Themed)
            {
                SctGui.DrawField(track, false);
                SctGui.DrawButton(thumb, "", _activeSlider == id);
            }
            else
            {
                GUI.Box(track, "");
                GUI.Box(thumb, "");
            }

            Event e = Event.current;
            if (GUI.enabled && e.type == EventType.MouseDown && SctGui.Contains(row, e.mousePosition))
            {
                // Only one slider is active at a time, by key; while the GUI is enabled, pressing
                // anywhere in its row grabs it.
                _activeSlider = id;
                SctGui.Use(e);
            }
            else if (e.type == EventType.MouseUp && _activeSlider == id)
            {
                // Only a mouse-up releases the active slider, so the drag continues even after the
                // pointer leaves the row.
                _activeSlider = null;
                SctGui.Use(e);
            }
            if (_activeSlider == id && (e.type == EventType.MouseDrag || e.type == EventType.MouseDown || e.type == EventType.Used))
            {
                // The value follows the mouse x across the whole track. With the track at x 100,
                // 200 wide, and the mouse at 150, f is 0.25, which gives 2.5 in 0–10. Math.Max
                // avoids dividing by zero.
                float f = Mathf.Clamp01((e.mousePosition.x - track.x) / Math.Max(1f, track.width));
                value = min + f * (max - min);
            }

            return value;
        }

        public string TextField(string value, int maxLength, float width = -1)
        {
            string id = NextKey();
            Rect rect = Next(width, SctGui.Row);
            // Focus is held by key in a static field, so it persists across passes until another
            // click or key drops it.
            bool focused = _focusedField == id;
            Event e = Event.current;
            if (e.type == EventType.MouseDown)
            {
                if (GUI.enabled && SctGui.Contains(rect, e.mousePosition))
                {
                    _focusedField = id;
                    focused = true;
                    SctGui.Use(e);
                }
                else if (focused)
                {
                    // Clicking outside, or anywhere while the GUI is disabled, drops focus without
                    // consuming the click, so the control underneath still gets it.
                    _focusedField = null;
                    focused = false;
                }
            }

            // A null value is edited as an empty string.
            value = value ?? "";
            if (focused && GUI.enabled && e.type == EventType.KeyDown)
            {
                if (e.keyCode == KeyCode.Backspace)
                {
                    if (value.Length > 0)
                        value = value.Substring(0, value.Length - 1);
                    SctGui.Use(e);
                }
                else if (e.keyCode == KeyCode.Return || e.keyCode == KeyCode.KeypadEnter || e.keyCode == KeyCode.Escape)
                {
                    _focusedField = null;
                    SctGui.Use(e);
                }
                else if (e.character != 0 && !char.IsControl(e.character))
                {
                    if (value.Length < maxLength)
                        value += e.character;
                    SctGui.Use(e);
                }
            }

            // The caret shows during the first half of each real-time second, so it blinks once a
            // second.
            bool cursor = focused && (Time.realtimeSinceStartup % 1f) < 0.5f;
            if (SctGui.Themed) SctGui.DrawField(rect, focused);
            else GUI.Box(rect, "");
            GUI.Label(new Rect(rect.x + 6, rect.y, rect.width - 12, rect.height), value + (cursor ? "|" : ""), SctGui.Label);
            return value;
        }

        // Vrai pendant la saisie.
        public static bool IsTyping => _focusedField != null;

        // La barre apparaît d'elle-même quand tout ne tient plus.
        public void BeginScroll(float height, string id = null)
        {
            // Without an id, the key comes from the counter, so the view must appear at the same
            // place in the control order on every pass.
            string key = id ?? NextKey();
            Rect view = Next(-1, height);
            ScrollOffsets.TryGetValue(key, out float offset);
            ContentHeights.TryGetValue(key, out float content);
            Event e = Event.current;
            if (e.type == EventType.ScrollWheel && SctGui.Contains(view, e.mousePosition))
            {
                // Each wheel step scrolls 20 pixels per unit of delta.
                offset += e.delta.y * 20;
                SctGui.Use(e);
            }
            // Content 500 high in a 200-high view allows offsets from 0 to 300. On the first pass
            // the content height is 0, so the offset is 0.
            offset = Mathf.Clamp(offset, 0, Math.Max(0, content - height));
            ScrollOffsets[key] = offset;

            if (content > height)
            {
                // The thumb length matches the visible share, with at least 20 pixels. For a
                // 200-high view over 500 of content, the thumb is 80; at offset 150 it sits 60
                // below the view top.
                float thumb = Math.Max(20, height * height / content);
                float thumbY = view.y + (height - thumb) * (offset / (content - height));
                GUI.Box(new Rect(view.x + view.width - 6, thumbY, 6, thumb), "", SctGui.ScrollThumb);
            }
            // The group shifts coordinates so content starts at x 0 and y −offset. The right 8
            // pixels are left for the bar.
            GUI.BeginGroup(new Rect(view.x, view.y, view.width - 8, height));
            _frames.Push(_f);
            _scrollKeys.Push((key, height));
            _f = new Frame { X = 0, Y = -offset, Width = view.width - 8 };
        }

        public void EndScroll()
        {
            string key = _scrollKeys.Pop().Item1;
            ScrollOffsets.TryGetValue(key, out float offset);
            // The final Y plus the offset is the content's full height from the group's top. It is
            // stored for the next pass to clamp against.
            ContentHeights[key] = _f.Y + offset;
            GUI.EndGroup();
            _f = _frames.Pop();
        }
    }
}
