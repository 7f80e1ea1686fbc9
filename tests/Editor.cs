/*
 * Builds a temporary robot file and opens the editor the way Main does. When a port is wanted, it
 * bridges the editor's port through socat so that tests can read what the editor writes. Helpers
 * find controls by type and caption, raise protected scroll and key events by reflection, and
 * answer modal dialogs from a UI timer. Tests run one at a time because Modal searches the
 * process-wide Application.OpenForms, so concurrent tests could answer each other's dialogs.
 * Dispose closes the form, stops socat and deletes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RSCMortionEditor;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// テスト共通: 一時フォルダのロボット情報ファイル、Main と同じ作り方の編集画面、
/// socat の pty 対（編集画面が A 側、テストが B 側で送信バイトを読む）、コントロール検索、モーダル画面の操作。
/// ロボット: 2x2、BID0 SID0 ホーム127 / BID0 SID5 ホーム100 / 非表示 / BID1 SID11 ホーム200。
/// </summary>
public class Editor : IDisposable
{
    /// <summary>
    /// A random name under the temp folder gives each fixture its own robot file, pty links and
    /// motion files, and Dispose deletes the whole folder recursively.
    /// </summary>
    public readonly string Dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    public readonly string RobotFile;
    public MortionMake Form;
    Process socat;
    SerialPort boards;

    public Editor(bool portOpen = true)
    {
        Directory.CreateDirectory(Dir);
        RobotFile = Path.Combine(Dir, "test.robot");
        // The COM name points at the A link, which exists only while socat runs. With portOpen
        // false, the editor's Open fails and the port stays closed. Layout 2 is hidden, so three
        // cells are shown.
        File.WriteAllLines(RobotFile, new[] { "<<NAME>>", "テスト", "<<COM>>", Path.Combine(Dir, "A"), "<<BPS>>", "115200",
            "<<LAYOUTX>>", "2", "<<LAYOUTY>>", "2", "<<LAYOUTAMOUNT>>", "4", "<<LAYOUTDATA>>",
            "0,True,0,0,127", "1,True,0,5,100", "2,False,1,0,127", "3,True,1,11,200" });
        if (portOpen)
        {
            // socat links two raw pseudo-terminals with echo off, so the bytes the editor writes
            // to A arrive unchanged on B.
            socat = Process.Start("socat", "pty,raw,echo=0,link=" + Dir + "/A pty,raw,echo=0,link=" + Dir + "/B");
            // Waits up to 50 × 100 ms = 5 s for the B link to appear; if it never does, the Open
            // below throws.
            for (int i = 0; i < 50 && !File.Exists(Dir + "/B"); i++) Thread.Sleep(100);
            boards = new SerialPort(Dir + "/B", 115200);
            boards.Open();
        }
        Form = Open();
    }

    // Main と同じ作り方で編集画面を開く
    public MortionMake Open()
    {
        MortionMake form = Program.CreateEditor(RobotFile);
        form.Show();
        return form;
    }

    public void Dispose()
    {
        Form.Dispose();
        // The reader and socat exist only when a port was requested, hence the null check; waiting
        // for socat to exit comes before the folder is deleted.
        if (socat != null) { boards.Close(); socat.Kill(); socat.WaitForExit(); }
        Directory.Delete(Dir, true);
    }

    // B 側に届いたバイト列
    public byte[] Sent()
    {
        // The pause gives written bytes time to cross the pty pair. Reading everything that is
        // buffered empties B, so each call returns only what arrived since the previous call.
        Thread.Sleep(300);
        byte[] data = new byte[boards.BytesToRead];
        if (data.Length > 0) boards.Read(data, 0, data.Length);
        return data;
    }

    public static byte[] Move(int bid, int sid, int pos) => new byte[] { 0xFF, (byte)bid, 4, 2, (byte)sid, (byte)pos, 1 };

    // 全ボード送信: 表示3セル(BID0 SID0, BID0 SID5, BID1 SID11)の位置、非表示セルは0
    public static byte[] Boards(int speed, int pos0, int pos1, int pos3)
    {
        // Two 17-byte frames, one per board: 0xFF, the board ID, 14 and 1, then each position at
        // offset 4 + servo ID, and the speed in the last byte. For example, BID1 SID11 lands at 17
        // + 4 + 11 = 32, while the hidden BID1 SID0 slot at 21 stays 0.
        byte[] data = new byte[34];
        for (int bid = 0; bid < 2; bid++)
        {
            data[bid * 17] = 0xFF; data[bid * 17 + 1] = (byte)bid; data[bid * 17 + 2] = 14; data[bid * 17 + 3] = 1;
            data[bid * 17 + 16] = (byte)speed;
        }
        data[4] = (byte)pos0; data[4 + 5] = (byte)pos1; data[17 + 4 + 11] = (byte)pos3;
        return data;
    }

    /// <summary>
    /// Controls are taken by type in Form.Controls order, which the tests treat as layout order.
    /// Because sTextBox is a TextBox, NameBox and SpeedBox exclude it and rely on the name box
    /// coming first and the speed box last among the remaining text boxes.
    /// </summary>
    public sTrackBar[] Sliders => Form.Controls.OfType<sTrackBar>().ToArray();
    public sTextBox[] Boxes => Form.Controls.OfType<sTextBox>().ToArray();
    public TextBox NameBox => Form.Controls.OfType<TextBox>().First(t => !(t is sTextBox));
    public TextBox SpeedBox => Form.Controls.OfType<TextBox>().Last(t => !(t is sTextBox));
    public ListBox List => Form.Controls.OfType<ListBox>().Single();

    /// <summary>
    /// Single throws unless exactly one button has the caption, so a missing or duplicated caption
    /// fails the test at once.
    /// </summary>
    public void Click(string text) => Form.Controls.OfType<Button>().Single(b => b.Text == text).PerformClick();

    /// <summary>
    /// Searches only one level down, in the drop-down items of each top-level menu.
    /// </summary>
    public void Menu(string text) => Form.MainMenuStrip.Items.Cast<ToolStripMenuItem>()
        .SelectMany(m => m.DropDownItems.Cast<ToolStripItem>()).Single(m => m.Text == text).PerformClick();

    // スライダーのドラッグ
    public static void Scroll(sTrackBar slider, int value)
    {
        slider.Value = value;
        // Setting Value alone does not raise Scroll, so the protected OnScroll is invoked through
        // reflection to raise the Scroll event the way a user drag would.
        typeof(TrackBar).GetMethod("OnScroll", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(slider, new object[] { EventArgs.Empty });
    }

    // テキストボックスに入力して Enter
    public static void Enter(sTextBox box, string text)
    {
        box.Text = text;
        // OnKeyDown is protected, so it is invoked through reflection to raise KeyDown with Enter,
        // as if the key had been pressed.
        typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { new KeyEventArgs(Keys.Enter) });
    }

    // open の間に出たモーダル画面に answer で応じる
    public static void Modal(Action open, Action<Form> answer)
    {
        // A Windows Forms timer ticks on the UI thread's message loop, and that loop keeps running
        // inside a modal dialog's own loop. So while open() is blocked on the dialog, a tick finds
        // the dialog and answers it. If no modal form ever appears, open returns and answer is
        // never called.
        var timer = new System.Windows.Forms.Timer { Interval = 100 };
        timer.Tick += (s, e) =>
        {
            Form modal = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible);
            if (modal != null) { timer.Stop(); answer(modal); }
        };
        timer.Start();
        open();
        timer.Dispose();
    }

    // open の間に出たメッセージボックスの本文（出なければ null）
    public static string Message(Action open)
    {
        string text = null;
        Modal(open, box =>
        {
            // Reads the message box form's private msgbox_text field by reflection, which ties
            // this to the Windows Forms implementation in use. The result stays null when no modal
            // form appears.
            text = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);
            box.Close();
        });
        return text;
    }

    // ファイルダイアログにパスを入れて 保存/開く を押す
    public void FileMenu(string menu, string path) => Modal(() => Menu(menu), dialog =>
    {
        var all = dialog.Controls.Cast<Control>();
        // The file name entry is taken to be the one plain ComboBox (exact type, not a subclass)
        // in DropDown style, and the confirm button is matched by its English caption, Save or
        // Open.
        all.OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
        all.OfType<Button>().Single(b => b.Text == "Save" || b.Text == "Open").PerformClick();
    });
}
