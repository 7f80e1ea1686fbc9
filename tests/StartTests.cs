/*
 * Opens an editor without a port and checks the start state: only the shown layouts 0, 1 and 3 get
 * a slider and a box, sliders sit at home, boxes read 0, and the pose list is empty.
 */
using System.Linq;
using Xunit;

public class StartTests
{
    [Fact]
    public void StartShowsSliderAndOffsetBoxForEachShownCell()
    {
        using (var editor = new Editor(portOpen: false))
        {
            Assert.Equal(new[] { 0, 1, 3 }, editor.Sliders.Select(s => s.Id));
            Assert.Equal(new[] { 127, 100, 200 }, editor.Sliders.Select(s => s.Value));
            Assert.Equal(new[] { 0, 1, 3 }, editor.Boxes.Select(b => b.Id));
            Assert.All(editor.Boxes, b => Assert.Equal("0", b.Text));
            Assert.Empty(editor.List.Items);
        }
    }
}
