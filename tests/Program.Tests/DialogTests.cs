/*
 * Drives message boxes, listboxes, the modal list dialog and the corner menu through the Game
 * harness. Each test opens a dialog through Surreal or a scene's own button, runs frames with
 * "wait", answers with clicks, taps or keys, and then checks what a delegate or the log received.
 * Game.Screen is the text of what the last frame drew, one Kind "text" (x,y,w,h) entry per
 * element. Drawn parses rects out of that text so a test can aim taps and compare layout.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

namespace Program.Tests
{
    public class DialogTests
    {
        /// <summary>The screen rects of what the last frame drew with this kind and text, in drawing order.</summary>
        static Rect[] Drawn(Game game, string kindAndText)
        {
            // Escaping the kind and text makes their quotes and dots match literally, and the four
            // groups are x, y, width and height. Only x and y may be negative, so Label "OK"
            // (10,-5,80,30) gives Rect(10,-5,80,30).
            return Regex.Matches(game.Screen, Regex.Escape(kindAndText) + @" \((-?\d+),(-?\d+),(\d+),(\d+)\)").Cast<Match>()
                .Select(m => new Rect(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value), float.Parse(m.Groups[4].Value)))
                .ToArray();
        }

        /// <summary>Types these lines, one after another.</summary>
        static void Play(Game game, params string[] lines)
        {
            // Each line is a separate Game.Do, whose Assert fails at the first line the Player
            // cannot execute.
            foreach (string line in lines)
                game.Do(line);
        }

        /// <summary>
        /// InvariantCulture keeps a dot as the decimal sign on any machine, so a centre of (150.5,
        /// 62.5) is typed as "tap 150.5 62.5".
        /// </summary>
        static string Tap(Vector2 p) { return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", p.x, p.y); }

        [Fact]
        public void MessageBoxShowsItsTextAndAClickGivesTheCallerThatChoice()
        {
            var game = new Game("TestScene");
            var got = new List<string>();
            MessageBox.MessageBoxDelegate notify = (level, key, choice, text) => got.Add(level + " " + key + " " + choice + " " + (text ?? "no text"));

            // A successful open returns ciReturnOK, but the box is drawn only once frames run,
            // hence the wait before the labels are checked.
            Assert.Equal(MessageBox.ciReturnOK, Surreal.ShowMessageBox(notify, "Leave the ship?", "Your friends will miss you.", "leave", null, MessageBox.MessageBoxType.YesNoCancel));
            game.Do("wait 25");
            foreach (string text in new[] { "Leave the ship?", "Your friends will miss you.", "Yes", "No", "Cancel" })
                Assert.Contains("Label \"" + text + "\"", game.Screen);
            game.Do("click No");

            // Choices follow button order, so No gives 1 (Accept gives 0 and Ignore 1 in a later
            // test). A plain box passes null text, which shows here as "no text".
            Assert.Equal(new[] { "Normal leave 1 no text" }, got);
            // This delegate never calls CloseMessageBox, so the box stays open after its answer:
            // closing is left to the caller.
            Assert.True(Surreal.IsDialogOpen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void AHeldEscapeCancelsOnlyTheBoxInFront()
        {
            var game = new Game("TestScene");
            var got = new List<string>();
            MessageBox.MessageBoxDelegate notify = null;
            // The delegate is declared null first so the lambda can name itself when it closes its
            // own box.
            notify = (level, key, choice, text) => { got.Add(key + " " + choice); Surreal.CloseMessageBox(notify, level); };

            Surreal.ShowMessageBox(notify, "Leave the ship?", "Your friends will miss you.", "leave", null, MessageBox.MessageBoxType.YesNoCancel);
            // A second box at the Important level sits in front of the Normal one.
            Surreal.ShowMessageBox(notify, "Sure?", "Really.", "sure", null, MessageBox.MessageBoxType.YesNoCancel, MessageBox.MessageBoxLevel.Important);
            Play(game, "wait 25", "hold Escape 20", "wait 25");

            // The held Escape gives Cancel (2) to the front box only. The Normal box behind it
            // gets nothing, even though the key stays down after the front box closes.
            Assert.Equal(new[] { "sure 2" }, got);
            Assert.True(Surreal.IsDialogOpen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void TextEntryBoxReturnsTheTypedTextAndAnEmptyEntryAsEmpty()
        {
            var game = new Game("TestScene");
            var got = new List<string>();
            MessageBox.MessageBoxDelegate notify = null;
            // Brackets make an empty text visible as "[]".
            notify = (level, key, choice, text) => { got.Add(choice + " [" + text + "]"); Surreal.CloseMessageBox(notify, level); };

            // Freeform needs strOtherOptions for its buttons, since without them the call returns
            // ciReturnMissingFreeformOptions. An empty strPromptText starts the field blank.
            Surreal.ShowMessageBox(notify, "Name your cabin", "Type a name.", "cabin", null, MessageBox.MessageBoxType.Freeform, strOtherOptions: "OK,Cancel", strPromptText: "");
            Play(game, "wait 25", "type Sea Breeze");
            Assert.Contains("TextField \"Sea Breeze\"", game.Screen);
            // The field sits between the message and the buttons.
            Rect field = Drawn(game, "TextField \"Sea Breeze\"").Single(), message = Drawn(game, "Label \"Type a name.\"").Single();
            // GUI y grows downward, so the field lies below the message and ends at or above the
            // top of the OK button.
            Assert.True(field.y > message.y && field.yMax <= Drawn(game, "Label \"OK\"").Single().y);
            game.Do("click OK");
            // The same box again, with nothing typed this time.
            Surreal.ShowMessageBox(notify, "Name your cabin", "Type a name.", "cabin", null, MessageBox.MessageBoxType.Freeform, strOtherOptions: "OK,Cancel", strPromptText: "");
            Play(game, "wait 25", "click OK");

            // OK is choice 0, and an untouched field reports an empty string.
            Assert.Equal(new[] { "0 [Sea Breeze]", "0 []" }, got);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ListboxPicksOneThenSeveralAndCancelGivesNone()
        {
            var game = new Game("TestScene");
            // In TestScene, DialogButton0 opens a 42-item listbox, and the scene's handler writes
            // the result to the log.
            Play(game, "click DialogButton0", "wait 25");
            Assert.Contains("Label \"Choose your friends\"", game.Screen);
            Play(game, "click Sample Friend 2", "click OK");
            // A single pick is logged as its zero-based index: Sample Friend 2 gives 1.
            Assert.Contains("Got a listbox event, itemcount:42, got: 1", game.Log);

            Play(game, "click DialogButton0", "wait 25", "click Sample Friend 3", "click Sample Friend 5", "click OK");
            // A multiple pick is logged as the item names, joined with a comma and a space.
            Assert.Contains("Sample Friend 3, Sample Friend 5", game.Log);

            Play(game, "click DialogButton0", "wait 25", "click Cancel", "wait 25");
            Assert.Contains("Got a listbox event, itemcount:42, got: Cancelled", game.Log);
            // The log is cleared so the next Contains cannot match the earlier Cancel line.
            game.Log.Clear();
            Play(game, "click DialogButton0", "wait 25", "key Escape", "wait 25");   // Escape answers Cancel
            Assert.Contains("Got a listbox event, itemcount:42, got: Cancelled", game.Log);
            Assert.False(Surreal.IsDialogOpen());

            // A list with nothing in it opens too, even when its first item is to be selected.
            Surreal.ShowListbox(delegate { }, "Select Channel", "Select Channel to Watch", "tv", null, new string[0], false, SurrealListbox.ListBoxInit.First);
            // Even with no items, the listbox draws its title.
            Play(game, "wait 25");
            Assert.Contains("Label \"Select Channel\"", game.Screen);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ModalListDialogConfirmsAllOrSomeItems()
        {
            // The DialogTest scene opens its list dialog at start, with every item selected.
            var game = new Game("DialogTest");
            Assert.Contains("Label \"All selected\"", game.Screen);
            game.Do("click DONE!");
            Assert.Contains("One 11111|Two 222222|Three 33333|Five 5555|One 11111|Two 222222|Three 33333|Five 5555|Two 222222|Three 33333|Five 5555", game.Log);

            // The toggle switches from all items to none, and its label changes to match.
            Play(game, "click Show dlg", "click All selected");
            Assert.Contains("Label \"None selected\"", game.Screen);
            Play(game, "click One 11111", "click Three 33333", "click DONE!");

            // Only the two rows clicked are confirmed.
            Assert.Contains("One 11111|Three 33333", game.Log);
            Assert.False(ModalDialogController.AreThereAnyDialogsVisible());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void CornerMenuOpensShowsItsIconsAndRunsTheChoice()
        {
            var game = new Game("TestScene");
            // Registers a 256x256 art under the atlas path, so the menu finds its icons there.
            global::Player.Scenes.Art(256, 256, "bundle0/UI/Menu/ElevatorAtlas");
            var chosen = new List<string>();
            // The menu opens on the TestScene object with icons 1, 5, 2, 3 and 4 and the corner
            // label "Lift". The callback gets the object and the chosen icon number.
            Surreal.menu.OpenMenu(GameObject.Find("TestScene"), null, "UI/Menu/ElevatorAtlas", new[] { 1, 5, 2, 3, 4 }, (go, icon) => chosen.Add(go.name + " " + icon), "Lift");
            game.Do("wait 1");
            Assert.Contains("Label \"Lift\"", game.Screen);

            Play(game, "click ElevatorAtlas", "wait 50");
            Assert.True(Surreal.menu.IsOpen());
            // Six images of the atlas are drawn once the five icons are out.
            Assert.Equal(6, Drawn(game, "Image \"ElevatorAtlas\"").Length);
            // The first button drawn for icon 2 is tapped at its centre, so the callback records
            // "TestScene 2" and the menu closes.
            game.Do(Tap(Drawn(game, "Button \"ElevatorAtlas#2\"")[0].center));

            Assert.Equal(new[] { "TestScene 2" }, chosen);
            Assert.False(Surreal.menu.IsOpen());
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void MessageBoxLevelsStackAndOnlyTheCallersDelegateClosesItsBox()
        {
            var game = new Game("TestScene");
            var got = new List<string>();
            // One delegate per caller, so the results show which box answered.
            MessageBox.MessageBoxDelegate normal = (l, k, c, t) => got.Add("normal " + c), confirm = (l, k, c, t) => got.Add("confirm " + c),
                error = (l, k, c, t) => got.Add("error " + c);
            // The first box takes the Normal level.
            Assert.Equal(MessageBox.ciReturnOK, Surreal.ShowMessageBox(normal, "Buy a drink?", "", "bar", null, MessageBox.MessageBoxType.YesNo));
            // A second Normal box is refused while the first one holds that level.
            Assert.Equal(MessageBox.ciReturnLevelInUse, Surreal.ShowMessageBox(confirm, "Buy a hat?", "", "shop", null, MessageBox.MessageBoxType.YesNo));
            // A null delegate is refused, as is a Freeform box without options. After these
            // refusals, the Confirm and Error boxes open, giving a stack of three levels.
            Assert.Equal(MessageBox.ciReturnFnNull, Surreal.ShowMessageBox(null, "Buy a hat?", "", "shop", null, MessageBox.MessageBoxType.YesNo, MessageBox.MessageBoxLevel.Confirm));
            Assert.Equal(MessageBox.ciReturnMissingFreeformOptions, Surreal.ShowMessageBox(confirm, "Buy a hat?", "", "shop", null, MessageBox.MessageBoxType.Freeform, MessageBox.MessageBoxLevel.Confirm));
            Assert.Equal(MessageBox.ciReturnOK, Surreal.ShowMessageBox(confirm, "Buy a hat?", "", "shop", null, MessageBox.MessageBoxType.OKCancel, MessageBox.MessageBoxLevel.Confirm));
            Assert.Equal(MessageBox.ciReturnOK, Surreal.ShowMessageBox(error, "Connection lost", "", "net", null, MessageBox.MessageBoxType.AcceptIgnore, MessageBox.MessageBoxLevel.Error));
            game.Do("wait 25");

            game.Do("click Ignore");                                        // the highest level has the focus
            Surreal.CloseMessageBox(normal, MessageBox.MessageBoxLevel.Error);  // not its box: it stays
            // The Error box is still in front, because the earlier close came from the wrong
            // delegate, so Accept answers it with 0.
            game.Do("click Accept");
            Surreal.CloseMessageBox(error, MessageBox.MessageBoxLevel.Error);
            game.Do("wait 25");
            game.Do("click Cancel");                                        // the box now on top
            Surreal.CloseMessageBox(confirm, MessageBox.MessageBoxLevel.Confirm);
            Play(game, "wait 25", "click Yes");
            // With no level given, the normal delegate's close removes the Normal box.
            Surreal.CloseMessageBox(normal);
            game.Do("wait 25");

            // Answers arrive front to back: Error twice, then Confirm, then Normal.
            Assert.Equal(new[] { "error 1", "error 0", "confirm 1", "normal 0" }, got);
            Assert.False(Surreal.IsDialogOpen());
            // With every box closed, only the scene's own DialogButton0 image is drawn. Carriage
            // returns are stripped so the line ends do not matter.
            Assert.Equal("", game.Screen.Replace("Image \"DialogButton0\" (100,600,200,100)\n", "").Replace("\r", ""));
        }

        [Fact]
        public void TapsBesideABoxDoNotLoseTheNextChoice()
        {
            var game = new Game("TestScene");
            var got = new List<int>();
            Surreal.ShowMessageBox((l, k, c, t) => got.Add(c), "Stay for dinner?", "", "dinner", null, MessageBox.MessageBoxType.YesNo);
            // Three taps at (20,20) beside the box answer nothing, and the later Yes still gives 0
            // exactly once.
            Play(game, "wait 25", "tap 20 20", "tap 20 20", "tap 20 20", "click Yes");

            Assert.Equal(new[] { 0 }, got);
        }

        [Fact]
        public void MultiSelectListboxConfirmsOnlyWhenSomethingIsSelected()
        {
            var game = new Game("TestScene");
            var got = new List<string>();
            // A null choices array would be recorded as "none".
            SurrealListbox.ListboxDelegate notify = (key, count, choices) => got.Add(choices == null ? "none" : string.Join(",", choices));
            Assert.Equal(SurrealListbox.ciReturnOK, Surreal.ShowListbox(notify, "Pick decks", null, "decks", null, new[] { "Lido", "Promenade", "Sun" }, true, SurrealListbox.ListBoxInit.None));
            // While the "decks" listbox is open, another one returns ciReturnInUse.
            Assert.Equal(SurrealListbox.ciReturnInUse, Surreal.ShowListbox(notify, "Pick decks", null, "decks", null, new[] { "Lido" }, true, SurrealListbox.ListBoxInit.None));
            game.Do("wait 25");

            // OK with nothing selected sends nothing, and neither does OK after None. All then OK
            // sends 0,1,2, and Promenade then OK sends 1. The box is still there for each later
            // click.
            Play(game, "click OK", "click All", "click OK", "click None", "click OK", "click Promenade", "click OK");

            Assert.Equal(new[] { "0,1,2", "1" }, got);
        }

        [Fact]
        public void ATapOnAListRowsLowerEdgePicksThatRow()
        {
            var game = new Game("DialogTest");
            game.Do("click All selected");
            Rect row = Drawn(game, "Label \"One 11111\"")[0];
            // The tap lands two pixels above the row's bottom edge and still picks that row.
            game.Do(Tap(new Vector2(row.center.x, row.yMax - 2)));
            game.Do("click DONE!");

            Assert.Contains("One 11111", game.Log);
        }

        [Fact]
        public void ThreeballResultShowsEachPlayersShots()
        {
            // No third player is given. The first player is shown as "YOU", and the text is
            // matched exactly, spaces and blank line included.
            string text = DialogsController.GetThreeballGameOverMessage(new DialogsController.PlayerWithPoints("Ann", 5), new DialogsController.PlayerWithPoints("Bob", 7), null);

            Assert.Equal("Game Over!\n\n YOU : 5\nBob : 7\n You won!", text);
        }
    }
}
