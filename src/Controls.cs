/*
 * TrackBar and TextBox subclasses that each carry a public Id field holding a layout number.
 */
using System.Windows.Forms;

namespace RSCMortionEditor
{
    // レイアウト番号(Id)付きTrackBar
    public class sTrackBar : TrackBar
    {
        public int Id;
    }

    // レイアウト番号(Id)付きTextBox
    public class sTextBox : TextBox
    {
        public int Id;
    }
}
