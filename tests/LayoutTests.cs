/*
 * Checks SctLayout in two ways: one test runs the example plugin under the host and matches the
 * frame it prints, and the rest drive a layout directly by setting Event.current and running the
 * drawing code once per event. The tests share static state such as Event.current, GUI.enabled and
 * SctLayout.IsTyping. For that reason the class is in the "In process" collection, whose tests
 * xUnit does not run in parallel with one another. Each test passes its own number to Begin.
 */
using System;
using SCTCommon;
using UnityEngine;
using Xunit;
using static Tests.HostProcess;

namespace Tests
{
    /// <summary>
    /// SctLayout: the example under the host (L1), then the layout's rules in this process.
    /// </summary>
    [Collection("In process")]
    public class LayoutTests
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so every test starts with a fresh
        /// layout.
        /// </summary>
        private readonly SctLayout _ui = new SctLayout();

        /// <summary>
        /// Builds the event the layout will read and runs one pass of the drawing code for it.
        /// </summary>
        private static void On(EventType type, float x, float y, Action draw, KeyCode key = KeyCode.None, char character = '\0')
        {
            Event.current = new Event { type = type, mousePosition = new Vector2(x, y), keyCode = key, character = character };
            draw();
        }

        private static void Disabled(Action act)
        {
            GUI.enabled = false;
            try
            {
                act();
            }
            finally
            {
                // Restored in finally, so a failed assertion cannot leave later tests with the GUI
                // disabled.
                GUI.enabled = true;
            }
        }

        [Fact] // L1
        public void ExampleControlsShowTheirValues()
        {
            // Ten letters go into a field capped at eight, which leaves abcdefgh. After the wheel
            // event with delta 9, the list shows only Ligne 4 and 5. The last click is button 1 at
            // 60,340, which lies 40,18 inside the zone at 20,322.
            string output = Run(new[] { Example }, "frame;down 60 140;down 290 140;down 40 170;down 200 170;drag 400 300;up 400 300;down 300 195;type abcdefghij;wheel 100 280 9;down 60 340 1");
            Assert.Contains("Box 20,124,400,102 section \"\"", output);
            Assert.EndsWith("clics 1 ; case True ; thème True ; onglet 1 ; curseur 96 ; texte abcdefgh\"\n"
                + "Box 414,296.6,6,21.4 thumb \"\"\n"
                + "Label 20,262,392,24 label \"Ligne 4\"\n"
                + "Label 20,290,392,24 label \"Ligne 5\"\n"
                + "Box 20,322,400,40 \"Zone\"\n"
                + "Label 20,366,400,24 label \"zone (40.00, 18.00) bouton 1\"\n", output);
        }

        [Fact]
        public void RowsAndColumnsShareTheWidth()
        {
            _ui.Begin(new Rect(10, 10, 300, 400), 101);
            _ui.BeginHorizontal();
            _ui.Area(100, 20);
            Rect rest = _ui.Area(-1, 30);
            _ui.EndHorizontal();
            // Width -1 takes what the row leaves: 10 + 100 + a gap of 4 gives x 114, and 300 - 100
            // - 4 gives 196.
            Assert.Equal(new Rect(114, 10, 196, 30), rest);
            _ui.BeginHorizontal();
            _ui.BeginColumn(120);
            _ui.Area(-1, 20);
            Rect second = _ui.Area(-1, 20);
            _ui.EndColumn();
            _ui.BeginColumn();
            Rect right = _ui.Area(-1, 10);
            _ui.EndColumn();
            _ui.EndHorizontal();
            // The next row starts at 10 + 30 + 4 = 44, since the first row is as tall as its
            // tallest item, and the column's second item sits at 44 + 20 + 4 = 68. The right
            // column starts at 10 + 120 + 4 = 134 and is 300 - 124 = 176 wide.
            Assert.Equal(new Rect(10, 68, 120, 20), second);
            Assert.Equal(new Rect(134, 44, 176, 10), right);
            Assert.Equal(96, _ui.Bottom);
        }

        [Fact]
        public void BoxIsMeasuredOnTheFirstFrameAndDrawnFromTheSecond()
        {
            Action draw = () =>
            {
                _ui.Begin(new Rect(10, 10, 300, 400), 102);
                _ui.BeginBox();
                _ui.Area(-1, 20);
                _ui.EndBox();
            };
            // The first Repaint prints no section box; the second draws it 38 high around the
            // 20-high area.
            Assert.DoesNotContain("section", RuleTests.Console(() => On(EventType.Repaint, 0, 0, draw)));
            Assert.Contains("Box 10,10,300,38 section \"\"", RuleTests.Console(() => On(EventType.Repaint, 0, 0, draw)));
        }

        [Fact]
        public void ClickGoesToTheFirstControlUnderItWhileEnabled()
        {
            bool first = false, second = false;
            int tab = 0;
            Action draw = () =>
            {
                _ui.Begin(new Rect(10, 10, 300, 400), 103);
                first = _ui.Button("Premier");
                _ui.Begin(new Rect(10, 10, 300, 400), 103);
                second = _ui.Button("Second");
                tab = _ui.Toolbar(tab, new[] { "Un", "Deux", "Trois" });
            };
            // Both buttons share one rectangle, and only the first one drawn takes the click.
            On(EventType.MouseDown, 20, 20, draw);
            Assert.True(first);
            Assert.False(second);
            // A click at x 109 leaves the tab at 0 and one at 112 selects tab 1, so the second tab
            // begins between those two points.
            On(EventType.MouseDown, 109, 40, draw);
            Assert.Equal(0, tab);
            On(EventType.MouseDown, 112, 40, draw);
            Assert.Equal(1, tab);
            Disabled(() => On(EventType.MouseDown, 20, 20, draw));
            Assert.False(first);
            // A disabled layout leaves the event unused, so its type is still MouseDown.
            Assert.Equal(EventType.MouseDown, Event.current.type);
        }

        [Fact]
        public void SliderFollowsThePointerUntilReleased()
        {
            float value = 0;
            Action draw = () =>
            {
                _ui.Begin(new Rect(0, 0, 200, 400), 104);
                value = _ui.Slider(value, 0, 10);
            };
            // A press while disabled starts no drag, so the drag that follows changes nothing.
            Disabled(() => On(EventType.MouseDown, 50, 10, draw));
            On(EventType.MouseDrag, 100, 10, draw);
            Assert.Equal(0, value);
            On(EventType.MouseDown, 50, 10, draw);
            // x 50 across the 200-wide window is a quarter of the range 0 to 10, which gives 2.5.
            Assert.Equal(2.5f, value);
            On(EventType.MouseDrag, 500, 300, draw);
            // Once pressed, the slider follows drags outside its rectangle and clamps at the
            // maximum of 10.
            Assert.Equal(10, value);
            On(EventType.MouseUp, 500, 300, draw);
            On(EventType.MouseDrag, 100, 10, draw);
            Assert.Equal(10, value);
        }

        [Fact]
        public void TextFieldTakesTypingWhileFocused()
        {
            string text = "";
            Action draw = () =>
            {
                _ui.Begin(new Rect(0, 0, 200, 400), 105);
                text = _ui.TextField(text, 3);
            };
            Disabled(() => On(EventType.MouseDown, 10, 10, draw));
            On(EventType.KeyDown, 0, 0, draw, character: 'a');
            Assert.Equal("", text);
            On(EventType.MouseDown, 10, 10, draw);
            Assert.True(SctLayout.IsTyping);
            // Only three of the four letters fit, and Backspace then removes the c.
            foreach (char c in "abcd")
                On(EventType.KeyDown, 0, 0, draw, character: c);
            On(EventType.KeyDown, 0, 0, draw, KeyCode.Backspace);
            Assert.Equal("ab", text);
            // Return ends the focus, so the following letter is ignored and IsTyping turns false.
            On(EventType.KeyDown, 0, 0, draw, KeyCode.Return);
            On(EventType.KeyDown, 0, 0, draw, character: 'z');
            Assert.Equal("ab", text);
            Assert.False(SctLayout.IsTyping);
        }

        [Fact]
        public void ScrollOffsetStaysWithinTheContent()
        {
            Rect first = default;
            Action draw = () =>
            {
                _ui.Begin(new Rect(0, 0, 200, 400), 106);
                _ui.BeginScroll(50);
                first = _ui.Area(-1, 20);
                for (int i = 0; i < 4; i++)
                    _ui.Area(-1, 20);
                _ui.EndScroll();
            };
            // A Repaint runs before any wheel event.
            On(EventType.Repaint, 0, 0, draw);
            On(EventType.ScrollWheel, 10, 10, () => { Event.current.delta = new Vector2(0, 1); draw(); });
            // One wheel step moves the content up by 20. Delta 10 stops at -70 and delta -10
            // returns to 0, so the offset stays within the ends of the content.
            Assert.Equal(-20, first.y);
            On(EventType.ScrollWheel, 10, 10, () => { Event.current.delta = new Vector2(0, 10); draw(); });
            Assert.Equal(-70, first.y);
            On(EventType.ScrollWheel, 10, 10, () => { Event.current.delta = new Vector2(0, -10); draw(); });
            Assert.Equal(0, first.y);
        }
    }
}
