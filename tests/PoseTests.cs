/*
 * Drives pose editing through the UI: adding, selecting, copying, updating, reordering, deleting,
 * playing, saving and reopening poses, and resetting the home position. Each test checks list
 * items, control values and the bytes each action sends. Add fills in the name and speed and
 * discards the bytes of the resulting move, while Select changes the list selection and returns
 * what that change sent. Expected positions are home plus offset; for example, home 127 with
 * offset 10 sends 137.
 */
using System.IO;
using System.Linq;
using RSCMortionEditor;
using Xunit;

public class PoseTests
{
    // 名前と速度を入れて 追加（追加したポーズへ移動した分の送信は読み捨てる）
    static void Add(Editor editor, string name, int speed)
    {
        editor.NameBox.Text = name;
        editor.SpeedBox.Text = speed.ToString();
        editor.Click("追加");
        editor.Sent();
    }

    /// <summary>
    /// Assigning a different index raises the selection change that makes the editor send the pose.
    /// Assigning the current index again changes nothing, which is why tests select another item
    /// before reselecting one.
    /// </summary>
    static byte[] Select(Editor editor, int index)
    {
        editor.List.SelectedIndex = index;
        return editor.Sent();
    }

    [Fact]
    public void AddListsPoseSelectsItAndSendsItWithSpeedBoxSpeed()
    {
        using (var editor = new Editor())
        {
            // Offset 10 moves the first cell to 127 + 10 = 137. Sent drops that single move so
            // that only the frames sent by the add are checked.
            Editor.Enter(editor.Boxes[0], "10");
            editor.Sent();
            editor.NameBox.Text = "wave";
            editor.SpeedBox.Text = "2";
            editor.Click("追加");
            // A list item is the pose name prefixed with a colon, and the new pose becomes the
            // selection and is sent with the speed box value.
            Assert.Equal(new object[] { ":wave" }, editor.List.Items.Cast<object>());
            Assert.Equal(0, editor.List.SelectedIndex);
            Assert.Equal(Editor.Boards(2, 137, 100, 200), editor.Sent());

            // 速度が数字でなければ追加しない
            editor.SpeedBox.Text = "x";
            Assert.Equal("半角数字を入力してください。", Editor.Message(() => editor.Click("追加")));
            Assert.Single(editor.List.Items);

            // ポーズは100個まで（コピーも増やさない）
            editor.SpeedBox.Text = "0";
            // One pose already exists, so these 100 clicks cross the limit; the count stays at 100
            // and the copy adds nothing.
            for (int i = 0; i < 100; i++) editor.Click("追加");
            editor.Click("コピー");
            editor.Sent();
            Assert.Equal(100, editor.List.Items.Count);
        }
    }

    [Fact]
    public void SelectingPoseSetsSlidersBoxesSpeedAndNameAndSendsIt()
    {
        using (var editor = new Editor())
        {
            Add(editor, "a", 1);
            Editor.Enter(editor.Boxes[0], "10");
            // Box 2 is layout 3, whose home is 200, so -20 puts pose b at 180. The hidden layout 2
            // has no box.
            Editor.Enter(editor.Boxes[2], "-20");
            Add(editor, "b", 2);

            // Selecting a pose restores its offsets to the sliders and boxes. Pose a has all
            // offsets at 0, so the sliders return to home and the boxes read 0.
            Assert.Equal(Editor.Boards(1, 127, 100, 200), Select(editor, 0));
            Assert.Equal(new[] { 127, 100, 200 }, editor.Sliders.Select(s => s.Value));
            Assert.Equal(new[] { "0", "0", "0" }, editor.Boxes.Select(b => b.Text));
            Assert.Equal("1", editor.SpeedBox.Text);
            Assert.Equal("a", editor.NameBox.Text);

            Assert.Equal(Editor.Boards(2, 137, 100, 180), Select(editor, 1));
            Assert.Equal(new[] { "10", "0", "-20" }, editor.Boxes.Select(b => b.Text));
            Assert.Equal("b", editor.NameBox.Text);
        }
    }

    [Fact]
    public void CopyIsPoseOfItsOwn()
    {
        using (var editor = new Editor())
        {
            Editor.Enter(editor.Boxes[0], "10");
            Add(editor, "wave", 1);
            // The copy is appended as a duplicate, and the original stays selected.
            editor.Click("コピー");
            Assert.Equal(new object[] { ":wave", ":wave" }, editor.List.Items.Cast<object>());

            Assert.Equal(0, editor.List.SelectedIndex);
            // With no slider dragged, +5 acts on the second shown cell (BID0 SID5), so pose 0
            // becomes 105 there. The copy keeps 100, which shows that the two poses share no
            // position data.
            editor.Click("+5");
            editor.Click("更新");
            editor.Sent();
            Assert.Equal(Editor.Boards(1, 137, 100, 200), Select(editor, 1));
            Assert.Equal("wave", editor.NameBox.Text);
            Assert.Equal(Editor.Boards(1, 137, 105, 200), Select(editor, 0));

            // 削除で選択がなくなったときは何もしない
            editor.Click("削除");
            // Deleting pose 0 leaves nothing selected, so this copy adds nothing.
            editor.Click("コピー");
            Assert.Single(editor.List.Items);
        }
    }

    [Fact]
    public void UpdateOverwritesSelectedPoseWithSlidersNameAndSpeed()
    {
        using (var editor = new Editor())
        {
            Add(editor, "a", 1);
            Add(editor, "b", 1);
            Select(editor, 0);
            Editor.Enter(editor.Boxes[0], "5");
            editor.NameBox.Text = "c";
            editor.SpeedBox.Text = "2";
            editor.Click("更新");
            Assert.Equal(new object[] { ":c", ":b" }, editor.List.Items.Cast<object>());

            // Selecting 1 first makes the return to 0 a real selection change, so the stored pose
            // 0 is sent: offset 5 gives 127 + 5 = 132, at speed 2.
            Select(editor, 1);
            Assert.Equal(Editor.Boards(2, 132, 100, 200), Select(editor, 0));
            Assert.Equal("c", editor.NameBox.Text);

            // 速度が数字でなければ更新しない
            editor.SpeedBox.Text = "x";
            Assert.Equal("半角数字を入力してください。", Editor.Message(() => editor.Click("更新")));
            // Both poses keep their earlier values after the rejected update.
            Assert.Equal(Editor.Boards(1, 127, 100, 200), Select(editor, 1));
            Assert.Equal(Editor.Boards(2, 132, 100, 200), Select(editor, 0));

            // 選択がなければ何もせず、選択すればまた動く
            editor.Click("削除");
            // Deleting c leaves b alone with no selection, so the update does nothing, and
            // selecting 0 afterwards sends b unchanged.
            editor.Click("更新");
            Assert.Equal(Editor.Boards(1, 127, 100, 200), Select(editor, 0));
        }
    }

    [Fact]
    public void UpAndDownMovePoseWithItsItem()
    {
        using (var editor = new Editor())
        {
            Add(editor, "a", 1);
            Editor.Enter(editor.Boxes[0], "10");
            Add(editor, "b", 1);

            // Add leaves the newest pose, b, selected, so moving it up swaps it with a and the
            // selection follows it to index 0. Selecting 1 then sends a's offsets rather than b's.
            editor.Click("上へ");
            Assert.Equal(new object[] { ":b", ":a" }, editor.List.Items.Cast<object>());
            Assert.Equal(0, editor.List.SelectedIndex);
            Assert.Equal(Editor.Boards(1, 127, 100, 200), Select(editor, 1));

            Select(editor, 0);
            // Moving b down returns it to index 1 with the selection following it, and index 0
            // again sends a.
            editor.Click("下へ");
            Assert.Equal(new object[] { ":a", ":b" }, editor.List.Items.Cast<object>());
            Assert.Equal(1, editor.List.SelectedIndex);
            Assert.Equal(Editor.Boards(1, 127, 100, 200), Select(editor, 0));
        }
    }

    [Fact]
    public void DeleteRemovesPoseWithItsItem()
    {
        using (var editor = new Editor())
        {
            Add(editor, "a", 1);
            Editor.Enter(editor.Boxes[0], "10");
            Add(editor, "b", 1);
            Editor.Enter(editor.Boxes[0], "20");
            Add(editor, "c", 1);

            // Removing b shifts c to index 1, and c's offset of 20 is sent as 147.
            Select(editor, 1);
            editor.Click("削除");
            Assert.Equal(new object[] { ":a", ":c" }, editor.List.Items.Cast<object>());
            Assert.Equal(Editor.Boards(1, 147, 100, 200), Select(editor, 1));
        }
    }

    [Fact]
    public void PlaySendsEveryPoseInOrder()
    {
        using (var editor = new Editor())
        {
            Add(editor, "a", 5);
            Editor.Enter(editor.Boxes[0], "10");
            Add(editor, "b", 2);

            // PLAY sends each pose's board frames in list order, each at that pose's own speed.
            // Afterwards the last pose is left selected with its name shown.
            editor.Click("PLAY");
            Assert.Equal(Editor.Boards(5, 127, 100, 200).Concat(Editor.Boards(2, 137, 100, 200)), editor.Sent());
            Assert.Equal(1, editor.List.SelectedIndex);
            Assert.Equal("b", editor.NameBox.Text);
        }
    }

    [Fact]
    public void SavedMotionFileOpensIntoFreshEditor()
    {
        using (var editor = new Editor())
        {
            string file = Path.Combine(editor.Dir, "test.omf");
            Editor.Enter(editor.Boxes[0], "10");
            Add(editor, "wave", 1);
            Editor.Enter(editor.Boxes[0], "0");
            Add(editor, "rest", 2);

            editor.FileMenu("保存", file);
            // The file starts with the pose count. Each following line holds the colon-prefixed
            // name and the speed, then the board ID, servo ID and offset for each layout index in
            // turn, with a trailing comma; the hidden layout 2 appears as 0,0,0.
            Assert.Equal(new[] { "2", ":wave,1,0,0,10,0,5,0,0,0,0,1,11,0,", ":rest,2,0,0,0,0,5,0,0,0,0,1,11,0," }, File.ReadAllLines(file));

            // A fresh editor replaces the first one, and Sent clears whatever had arrived on B
            // before the file is opened.
            editor.Form.Dispose();
            editor.Form = editor.Open();
            editor.Sent();
            editor.FileMenu("開く", file);
            Assert.Equal(new object[] { ":wave", ":rest" }, editor.List.Items.Cast<object>());
            // Opened poses keep their offsets: wave's offset of 10 gives 137, and rest sits at
            // home.
            Assert.Equal(Editor.Boards(1, 137, 100, 200), Select(editor, 0));
            Assert.Equal(Editor.Boards(2, 127, 100, 200), Select(editor, 1));

            editor.Click("PLAY");
            Assert.Equal("rest", editor.NameBox.Text);
        }
    }

    [Fact]
    public void PosesAfterHomeChangeAreClampedToSliderRange()
    {
        using (var editor = new Editor())
        {
            Add(editor, "b", 1);
            Editor.Enter(editor.Boxes[0], "100");
            Add(editor, "a", 1);
            // Pose b has offset 0 and pose a has offset 100. Setting the first slider's 200 as the
            // new home makes b send 200, while a's 200 + 100 = 300 is clamped to 254, so its box
            // shows 254 − 200 = 54.
            Editor.Scroll(editor.Sliders[0], 200);
            editor.Sent();
            // Message answers the confirmation box that this menu item shows.
            Editor.Message(() => editor.Menu("現在値をホームポジションに設定"));

            Assert.Equal(Editor.Boards(1, 200, 100, 200), Select(editor, 0));
            Assert.Equal(Editor.Boards(1, 254, 100, 200), Select(editor, 1));
            Assert.Equal("54", editor.Boxes[0].Text);
            editor.Click("PLAY");
            Assert.Equal(Editor.Boards(1, 200, 100, 200).Concat(Editor.Boards(1, 254, 100, 200)), editor.Sent());
        }
    }

    [Fact]
    public void ExitClosesEditor()
    {
        using (var editor = new Editor(portOpen: false))
        {
            editor.Menu("終了");
            Assert.True(editor.Form.IsDisposed);
        }
    }

    [Fact]
    public void SetHomeRewritesRobotFileWithCurrentPositions()
    {
        using (var editor = new Editor())
        {
            // Offset 10 puts layout 0 at 137, and the third slider (layout 3) is dragged to 190.
            // These become the new home values, so every box returns to 0.
            Editor.Enter(editor.Boxes[0], "10");
            Editor.Scroll(editor.Sliders[2], 190);

            Assert.Equal("現在のポジションをホームポジションに設定しました。", Editor.Message(() => editor.Menu("現在値をホームポジションに設定")));
            Assert.Equal(new[] { "0", "0", "0" }, editor.Boxes.Select(b => b.Text));

            // Reading the rewritten file back checks that only the home positions changed: the
            // hidden layout keeps 127 and its hidden flag, and the name, speed, grid and count are
            // preserved.
            var robot = new RobotInfo(editor.RobotFile);
            Assert.Equal(new[] { 137, 100, 127, 190 }, robot.LayoutData.Select(l => l.HomePos));
            Assert.Equal(new[] { true, true, false, true }, robot.LayoutData.Select(l => l.DispOn));
            Assert.Equal(new[] { 1, 11 }, new[] { robot.LayoutData[3].BID, robot.LayoutData[3].SID });
            Assert.Equal(new object[] { "テスト", 115200, 2, 2, 4 }, new object[] { robot.RoboName, robot.ComBps, robot.LayoutAmountX, robot.LayoutAmountY, robot.LayoutAmount });
        }
    }
}
