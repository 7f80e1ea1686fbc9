/*
 * Checks single-servo control: dragging a slider, typing an offset, the step buttons, moving every
 * cell home, and the warning shown when the port is closed. Each case compares slider values,
 * offset box text and the bytes that reach the pty's B side.
 */
using System.Linq;
using Xunit;

public class ServoTests
{
    [Fact]
    public void DraggedSliderShowsOffsetSendsMoveAndBecomesStepTarget()
    {
        using (var editor = new Editor())
        {
            // Dragging to 140 shows an offset of 140 − 127 = 13 and sends one move. The dragged
            // slider then receives the +1 step, which gives 141.
            Editor.Scroll(editor.Sliders[0], 140);
            Assert.Equal("13", editor.Boxes[0].Text);
            Assert.Equal(Editor.Move(0, 0, 140), editor.Sent());

            editor.Click("+1");
            Assert.Equal(Editor.Move(0, 0, 141), editor.Sent());
        }
    }

    [Fact]
    public void OffsetEnteredMovesClampedSliderOrShowsInputError()
    {
        using (var editor = new Editor())
        {
            // Offset 200 would put cell 0 at 327, so the slider stops at 254 and 254 is what gets
            // sent.
            Editor.Enter(editor.Boxes[0], "200");
            Assert.Equal(254, editor.Sliders[0].Value);
            Assert.Equal(Editor.Move(0, 0, 254), editor.Sent());

            // 全角数字、範囲外の値、int に収まらない桁数
            foreach (string text in new[] { "１２", "255", "99999999999" })
            {
                // Each rejected entry shows the error, leaves the second slider at its home of 100
                // and sends nothing; 255 is rejected even though 200 above was clamped.
                Assert.Equal("半角数字を入力してください。", Editor.Message(() => Editor.Enter(editor.Boxes[1], text)));
                Assert.Equal(100, editor.Sliders[1].Value);
                Assert.Empty(editor.Sent());
            }
        }
    }

    [Fact]
    public void StepButtonsMoveCellOneClampedToSliderRange()
    {
        using (var editor = new Editor())
        {
            // With no slider dragged, the step buttons act on the second shown cell (BID0 SID5,
            // home 100). Each click must move it to value and send exactly that move.
            void Step(string button, int value)
            {
                editor.Click(button);
                Assert.Equal(value, editor.Sliders[1].Value);
                Assert.Equal(Editor.Move(0, 5, value), editor.Sent());
            }
            Step("-1", 99);
            Step("+1", 100);
            Step("-5", 95);
            Step("+5", 100);

            // 0 と 254 で止まる
            Editor.Enter(editor.Boxes[1], "-100");
            // Offset -100 puts the cell at 0, and a step at either limit still sends a move to the
            // same position.
            editor.Sent();
            Step("-5", 0);
            Step("-1", 0);
            Editor.Enter(editor.Boxes[1], "154");
            editor.Sent();
            Step("+5", 254);
            Step("+1", 254);
            // The steps change only the slider, so the box keeps the typed 154.
            Assert.Equal("154", editor.Boxes[1].Text);
        }
    }

    [Fact]
    public void MoveToHomeSendsEveryBoardAtSpeed50()
    {
        using (var editor = new Editor())
        {
            // Positions 10 and 30 are away from home, so the home move visibly resets them.
            Editor.Scroll(editor.Sliders[0], 10);
            Editor.Scroll(editor.Sliders[2], 30);
            editor.Sent();

            editor.Menu("ホームポジションに移動");
            Assert.Equal(new[] { 127, 100, 200 }, editor.Sliders.Select(s => s.Value));
            Assert.All(editor.Boxes, b => Assert.Equal("0", b.Text));
            Assert.Equal(Editor.Boards(50, 127, 100, 200), editor.Sent());
        }
    }

    [Fact]
    public void ClosedPortWarnsInsteadOfSending()
    {
        using (var editor = new Editor(portOpen: false))
        {
            // Both the single-servo move and the all-board send show the same warning instead of
            // writing.
            Assert.Equal("COMポートが開いていません", Editor.Message(() => editor.Click("+1")));
            Assert.Equal("COMポートが開いていません", Editor.Message(() => editor.Menu("ホームポジションに移動")));
        }
    }
}
