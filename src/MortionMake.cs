/*
 * Edits robot poses with one slider and one offset box per servo slot, sends servo positions over
 * a serial port, and keeps a list of named poses that can be reordered, replayed, saved and
 * loaded. The constructor builds the slider grid from the robot layout, then the right-hand column
 * of buttons, then fills 100 empty pose slots. Moving a slider sends a single-servo packet at
 * once. Selecting or playing a pose copies its offsets into the sliders and fills cPos, then
 * sndServoData sends one 17-byte block per board in a single write. Poses store positions as
 * offsets from each slot's HomePos, so changing the home position moves the stored poses with it.
 * The update, move, delete, open and play handlers detach pauseListBox_SelectedIndexChanged while
 * they change the list in code; add does not, so selecting the new pose also sends it to the
 * robot.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;

namespace RSCMortionEditor
{
    public class MortionMake : Form
    {
        /// <summary>
        /// Layout, home positions and serial settings; the home-position menu changes its HomePos
        /// values and writes them back to myFileName.
        /// </summary>
        private RobotInfo myRobotInfo;      // "RobotInfo"クラス型変数の宣言
        private SerialPort mySerialPort;    // "SerialPort"クラス型変数の宣言
        /// <summary>
        /// Indexed by layout slot; entries stay null for slots whose DispOn is false, which is why
        /// every loop checks DispOn before touching a slider or box.
        /// </summary>
        private sTrackBar[] myTrackBar;             // "sTrackBar"クラス型配列変数の宣言
        private sTextBox[] myTextBox;               // "sTextBox"クラス型配列変数の宣言
        private string myFileName;          // ロボット情報ファイル名文字列
        private int layoutAmount;           // レイアウトの枚数
        /// <summary>
        /// Shared by servoMove and sndServoData; it holds 1000 bytes, while the largest packet
        /// built here is 4 × 17 = 68 bytes.
        /// </summary>
        private byte[] sndData;             // データ送信用buffer
        /// <summary>
        /// Slot that the ±1 and ±5 buttons act on; the last slider scroll sets it.
        /// </summary>
        private int focusedId;              // TrackBarフォーカス用ID変数
        private string title;               // ファイル名表示付きタイトル文字列
        /// <summary>
        /// Indexed by board ID 0–3; sndServoData emits a block only for boards that have at least
        /// one layout slot.
        /// </summary>
        private bool[] bidExist;            // サーボのBID存在確認用フラグ変数
        /// <summary>
        /// Slot i holds the pose shown as pauseListBox item i; every insert, move and delete keeps
        /// the array and the list in the same order.
        /// </summary>
        private Pause[] myPause;            // ポーズデータ用領域

        private int cSpeed;                 // サーボ現在速度
        /// <summary>
        /// Indexed [BID, SID] with BID 0–3 and SID 0–11; it starts all zero and keeps its last
        /// values between sends, because each send overwrites only the shown slots.
        /// </summary>
        private int[,] cPos;                // サーボ現在位置



        private System.Windows.Forms.Button addButton;
        private System.Windows.Forms.TextBox addTextBox;
        private System.Windows.Forms.Button copyButton;
        private System.Windows.Forms.Button updateButton;
        private System.Windows.Forms.Button upButton;
        private System.Windows.Forms.Button downButton;
        private System.Windows.Forms.Button delButton;
        private System.Windows.Forms.ListBox pauseListBox;
        private System.Windows.Forms.Button p1Button;
        private System.Windows.Forms.Button m1Button;
        private System.Windows.Forms.Button p5Button;
        private System.Windows.Forms.Button m5Button;
        private System.Windows.Forms.Button playButton;
        private System.Windows.Forms.TextBox playTextBox;

        /// <summary>
        /// Disposes designer components only on an explicit dispose; the base Form then disposes
        /// the controls that were added to Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private System.Windows.Forms.MenuStrip menuStrip1;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.ToolStripMenuItem ファイルToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 開くToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 保存ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 終了ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ホームポジションToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem 現在値をホームポジションに設定ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ホームポジションに移動ToolStripMenuItem;

        #region コンポーネント デザイナで生成されたコード

        /// <summary> 
        /// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.ファイルToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.開くToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.保存ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.終了ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ホームポジションToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.現在値をホームポジションに設定ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ホームポジションに移動ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.menuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ファイルToolStripMenuItem,
            this.ホームポジションToolStripMenuItem});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(292, 24);
            this.menuStrip1.TabIndex = 0;
            this.menuStrip1.Text = "menuStrip1";
            // 
            // ファイルToolStripMenuItem
            // 
            this.ファイルToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.開くToolStripMenuItem,
            this.保存ToolStripMenuItem,
            this.終了ToolStripMenuItem});
            this.ファイルToolStripMenuItem.Name = "ファイルToolStripMenuItem";
            this.ファイルToolStripMenuItem.Size = new System.Drawing.Size(51, 20);
            this.ファイルToolStripMenuItem.Text = "ファイル";
            // 
            // 開くToolStripMenuItem
            // 
            this.開くToolStripMenuItem.Name = "開くToolStripMenuItem";
            this.開くToolStripMenuItem.Size = new System.Drawing.Size(94, 22);
            this.開くToolStripMenuItem.Text = "開く";
            this.開くToolStripMenuItem.Click += new System.EventHandler(this.開くToolStripMenuItem_Click);
            // 
            // 保存ToolStripMenuItem
            // 
            this.保存ToolStripMenuItem.Name = "保存ToolStripMenuItem";
            this.保存ToolStripMenuItem.Size = new System.Drawing.Size(94, 22);
            this.保存ToolStripMenuItem.Text = "保存";
            this.保存ToolStripMenuItem.Click += new System.EventHandler(this.保存ToolStripMenuItem_Click);
            // 
            // 終了ToolStripMenuItem
            // 
            this.終了ToolStripMenuItem.Name = "終了ToolStripMenuItem";
            this.終了ToolStripMenuItem.Size = new System.Drawing.Size(94, 22);
            this.終了ToolStripMenuItem.Text = "終了";
            this.終了ToolStripMenuItem.Click += new System.EventHandler(this.終了ToolStripMenuItem_Click);
            // 
            // ホームポジションToolStripMenuItem
            // 
            this.ホームポジションToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.現在値をホームポジションに設定ToolStripMenuItem,
            this.ホームポジションに移動ToolStripMenuItem});
            this.ホームポジションToolStripMenuItem.Name = "ホームポジションToolStripMenuItem";
            this.ホームポジションToolStripMenuItem.Size = new System.Drawing.Size(92, 20);
            this.ホームポジションToolStripMenuItem.Text = "ホームポジション";
            // 
            // 現在値をホームポジションに設定ToolStripMenuItem
            // 
            this.現在値をホームポジションに設定ToolStripMenuItem.Name = "現在値をホームポジションに設定ToolStripMenuItem";
            this.現在値をホームポジションに設定ToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.現在値をホームポジションに設定ToolStripMenuItem.Text = "現在値をホームポジションに設定";
            this.現在値をホームポジションに設定ToolStripMenuItem.Click += new System.EventHandler(this.現在値をホームポジションに設定ToolStripMenuItem_Click);
            // 
            // ホームポジションに移動ToolStripMenuItem
            // 
            this.ホームポジションに移動ToolStripMenuItem.Name = "ホームポジションに移動ToolStripMenuItem";
            this.ホームポジションに移動ToolStripMenuItem.Size = new System.Drawing.Size(223, 22);
            this.ホームポジションに移動ToolStripMenuItem.Text = "ホームポジションに移動";
            this.ホームポジションに移動ToolStripMenuItem.Click += new System.EventHandler(this.ホームポジションに移動ToolStripMenuItem_Click);
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "openFileDialog1";
            this.openFileDialog1.Filter = "モーションファイル(*.omf)|*.omf";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.Filter = "モーションファイル(*.omf)|*.omf";
            // 
            // MortionMake
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MortionMake";
            this.Text = "モーション作成";
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        /// <summary>
        /// Stays null unless designer components are added; Dispose checks for that.
        /// </summary>
        System.ComponentModel.IContainer components = null;

        // 初期化処理
        public MortionMake(RobotInfo mRobotInfo, SerialPort mSerialPort, string mFileName)
        {
            // Must run first, so the menu strip exists before the grid, which starts at y = 40
            // below the 24-pixel menu strip.
            InitializeComponent();

            myRobotInfo = mRobotInfo;
            // Sizes both control arrays; LayoutData must hold at least LayoutAmountX ×
            // LayoutAmountY entries, because the grid loop reads that many.
            layoutAmount = myRobotInfo.LayoutAmount;

            mySerialPort = mSerialPort;

            myFileName = mFileName;

            // Slot counter shared by both loops; it advances for every grid cell, shown or not, so
            // slot = x × LayoutAmountY + y.
            int i = 0;
            // TrackBar, TextBoxの定義 
            myTrackBar = new sTrackBar[layoutAmount];
            myTextBox = new sTextBox[layoutAmount];

            // Column-major grid with 150-pixel columns and 30-pixel rows. With LayoutAmountY = 6,
            // slot 8 is at x = 1, y = 2, so its slider sits at (160, 100) and its box at (270,
            // 100).
            for (int x = 0; x < myRobotInfo.LayoutAmountX; x++)
            {

                for (int y = 0; y < myRobotInfo.LayoutAmountY; y++)
                {
                    if (myRobotInfo.LayoutData[i].DispOn)
                    {
                        // TrackBar定義
                        myTrackBar[i] = new sTrackBar();
                        myTrackBar[i].Location = new Point(x * 150 + 10, y * 30 + 40);
                        myTrackBar[i].AutoSize = false;
                        myTrackBar[i].Size = new Size(100, 20);
                        myTrackBar[i].Minimum = 0;
                        // 0–254 matches the one-byte position that servoMove sends, and
                        // dispValueCheck clamps to the same range.
                        myTrackBar[i].Maximum = 254;
                        myTrackBar[i].TickFrequency = 51;
                        myTrackBar[i].SmallChange = 1;
                        myTrackBar[i].LargeChange = 1;
                        // HomePos must lie within 0–254, since TrackBar rejects a Value outside
                        // Minimum..Maximum.
                        myTrackBar[i].Value = myRobotInfo.LayoutData[i].HomePos;
                        myTrackBar[i].Id = i;
                        myTrackBar[i].Scroll += new System.EventHandler(this.myTrackBar_Scroll);
                        Controls.Add(myTrackBar[i]);

                        // TextBox定義
                        myTextBox[i] = new sTextBox();
                        myTextBox[i].Location = new Point(x * 150 + 120, y * 30 + 40);
                        myTextBox[i].Size = new Size(30, 20);
                        // Shows the offset from home, so every box reads 0 right after
                        // construction.
                        myTextBox[i].Text = (myTrackBar[i].Value - myRobotInfo.LayoutData[i].HomePos).ToString();
                        myTextBox[i].Id = i;
                        // Only the Enter key applies a typed offset; see myTextBox_KeyDown.
                        myTextBox[i].KeyDown += new System.Windows.Forms.KeyEventHandler(this.myTextBox_KeyDown);
                        Controls.Add(myTextBox[i]);
                    }
                    i++;
                }
            }

            // 追加用テキストボックス設置
            addTextBox = new System.Windows.Forms.TextBox();
            // 追加用テキストボックスサイズ設定
            addTextBox.Size = new System.Drawing.Size(75, 20);
            // 追加用テキストボックス位置設定
            addTextBox.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 40);
            // 追加用テキストボックステキスト設定
            addTextBox.Text = "";
            //FormにaddTextBoxを登録
            this.Controls.Add(addTextBox);

            // 追加ボタン設置
            addButton = new System.Windows.Forms.Button();
            // 追加ボタンサイズ設定
            addButton.Size = new System.Drawing.Size(75, 25);
            // 追加ボタン位置設定
            addButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 65);
            // 追加ボタンテキスト設定
            addButton.Text = "追加";
            // 追加ボタン追加
            addButton.Click += new System.EventHandler(this.addButton_Click);
            // フォームに追加ボタンを追加
            Controls.Add(addButton);

            // コピーボタン設置
            copyButton = new System.Windows.Forms.Button();
            // コピーボタンサイズ設定
            copyButton.Size = new System.Drawing.Size(75, 25);
            // コピーボタン位置設定
            copyButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 100);
            // コピーボタンテキスト設定
            copyButton.Text = "コピー";
            // コピーボタン追加
            copyButton.Click += new System.EventHandler(this.copyButton_Click);
            // フォームにコピーボタンを追加
            Controls.Add(copyButton);

            // 更新ボタン設置
            updateButton = new System.Windows.Forms.Button();
            // 更新ボタンサイズ設定
            updateButton.Size = new System.Drawing.Size(75, 25);
            // 更新ボタン位置設定
            updateButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 140);
            // 更新ボタンテキスト設定
            updateButton.Text = "更新";
            // 更新ボタン追加
            updateButton.Click += new System.EventHandler(this.updateButton_Click);
            // フォームに更新ボタンを追加
            Controls.Add(updateButton);

            // 上へボタン設置
            upButton = new System.Windows.Forms.Button();
            // 上へボタンサイズ設定
            upButton.Size = new System.Drawing.Size(75, 25);
            // 上へボタン位置設定
            upButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 180);
            // 上へボタンテキスト設定
            upButton.Text = "上へ";
            // 上へボタン追加
            upButton.Click += new System.EventHandler(this.upButton_Click);
            // フォームに上へボタンを追加
            Controls.Add(upButton);

            // 下へボタン設置
            downButton = new System.Windows.Forms.Button();
            // 下へボタンサイズ設定
            downButton.Size = new System.Drawing.Size(75, 25);
            // 下へボタン位置設定
            downButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 220);
            // 下へボタンテキスト設定
            downButton.Text = "下へ";
            // 下へボタン追加
            downButton.Click += new System.EventHandler(this.downButton_Click);
            // フォームに下へボタンを追加
            Controls.Add(downButton);

            // 削除ボタン設置
            delButton = new System.Windows.Forms.Button();
            // 削除ボタンサイズ設定
            delButton.Size = new System.Drawing.Size(75, 25);
            // 削除ボタン位置設定
            delButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 260);
            // 削除ボタンテキスト設定
            delButton.Text = "削除";
            // 削除ボタン追加
            delButton.Click += new System.EventHandler(this.delButton_Click);
            // フォームに削除ボタンを追加
            Controls.Add(delButton);

            // +1ボタン設置
            p1Button = new System.Windows.Forms.Button();
            // +1ボタンサイズ設定
            p1Button.Size = new System.Drawing.Size(30, 30);
            // +1ボタン位置設定
            p1Button.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15+40, 340);
            // +1ボタンテキスト設定
            p1Button.Text = "+1";
            // +1ボタン追加
            p1Button.Click += new System.EventHandler(this.p1Button_Click);
            // フォームに+1ボタンを追加
            Controls.Add(p1Button);

            // -1ボタン設置
            m1Button = new System.Windows.Forms.Button();
            // -1ボタンサイズ設定
            m1Button.Size = new System.Drawing.Size(30, 30);
            // -1ボタン位置設定
            m1Button.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 340);
            // -1ボタンテキスト設定
            m1Button.Text = "-1";
            // -1ボタン追加
            m1Button.Click += new System.EventHandler(this.m1Button_Click);
            // フォームに-1ボタンを追加
            Controls.Add(m1Button);

            // +5ボタン設置
            p5Button = new System.Windows.Forms.Button();
            // +5ボタンサイズ設定
            p5Button.Size = new System.Drawing.Size(30, 30);
            // +5ボタン位置設定
            p5Button.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15 + 40, 390);
            // +5ボタンテキスト設定
            p5Button.Text = "+5";
            // +5ボタン追加
            p5Button.Click += new System.EventHandler(this.p5Button_Click);
            // フォームに+5ボタンを追加
            Controls.Add(p5Button);

            // -5ボタン設置
            m5Button = new System.Windows.Forms.Button();
            // -5ボタンサイズ設定
            m5Button.Size = new System.Drawing.Size(30, 30);
            // -5ボタン位置設定
            m5Button.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 390);
            // -5ボタンテキスト設定
            m5Button.Text = "-5";
            // -5ボタン追加
            m5Button.Click += new System.EventHandler(this.m5Button_Click);
            // フォームに-5ボタンを追加
            Controls.Add(m5Button);

            // 実行スピード
            playTextBox = new System.Windows.Forms.TextBox();
            // 実行スピードサイズ設定
            playTextBox.Size = new System.Drawing.Size(75, 20);
            // 実行スピード位置設定
            playTextBox.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 450);
            // 実行スピードテキスト設定
            playTextBox.Text = "100";
            //FormにplayTextBoxを登録
            this.Controls.Add(playTextBox);

            // 実行ボタン
            playButton = new System.Windows.Forms.Button();
            // 実行サイズ設定
            playButton.Size = new System.Drawing.Size(75, 30);
            // 実行位置設定
            playButton.Location = new System.Drawing.Point(myRobotInfo.LayoutAmountX * 150 + 15, 475);
            // 実行ボタンテキスト設定
            playButton.Text = "PLAY";
            // 実行ボタン追加
            playButton.Click += new System.EventHandler(this.playButton_Click);
            // フォームに実行ボタンを追加
            Controls.Add(playButton);

            // ListBox定義
            pauseListBox = new ListBox();
            pauseListBox.Size = new Size(125, 500);
            // The button column starts at LayoutAmountX × 150 + 15 and is 75 pixels wide, and the
            // list starts 10 pixels after it; with LayoutAmountX = 4 the buttons sit at x = 615
            // and the list at x = 700.
            pauseListBox.Location = new Point(myRobotInfo.LayoutAmountX * 150 + 100, 40);
            // Wired once here, so every selection sends the pose to the robot unless a handler
            // detaches this first.
            pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
            Controls.Add(pauseListBox);

            // フォームサイズ設定
            Size = new Size(myRobotInfo.LayoutAmountX * 150 + 250, 600);

            // フォームタイトル設定
            title = "モーション作成";
            // title is kept so the open and save handlers can append the file name to it.
            this.Text = title;

            sndData = new byte[1000];
            // The ±1 and ±5 buttons act on slot 1 until a slider is scrolled.
            focusedId = 1;

            // サーボ存在確認用変数初期化
            bidExist = new bool[4];
            bidExist[0] = false;
            bidExist[1] = false;
            bidExist[2] = false;
            bidExist[3] = false;
            // Marks each board that has at least one layout slot, shown or hidden; BIDs of 4 or
            // more are skipped here and so never get a block in sndServoData.
            for (i = 0; i < myRobotInfo.LayoutAmount; i++)
            {
                if (myRobotInfo.LayoutData[i].BID < 4) bidExist[myRobotInfo.LayoutData[i].BID] = true;                
            }

            // Fixed capacity of 100 poses; addButton and copyButton refuse to grow the list past
            // it.
            myPause = new Pause[100];
            for (i = 0; i < myPause.Length; i++)
            {
                // Every slot exists from the start, so add, load and copy write into existing
                // objects by index.
                myPause[i] = new Pause(layoutAmount);
            }
            // メッセージ用変数初期化
            cSpeed = 100;
            // Sized for board IDs 0–3 and servo IDs 0–11, matching the four flags in bidExist and
            // the 12 position bytes per block in sndServoData.
            cPos = new int[4,12];

        }

        // COMポートオープン確認
        private bool comChk()
        {
            // Warns the user but still returns the port state, so callers simply skip sending when
            // the port is closed.
            if (!mySerialPort.IsOpen)
            {
                MessageBox.Show("COMポートが開いていません", "COMポート注意");
            }
            return (mySerialPort.IsOpen);
        }

        // 速度入力確認：0以上の半角数字でなければ警告する
        private bool speedChk()
        {
            // NumberStyles.None accepts digits only, with no sign, spaces or separators; an empty
            // box or a value above int.MaxValue also fails. Callers run this before
            // Convert.ToInt32 on the same text, so that conversion cannot throw.
            if (!int.TryParse(playTextBox.Text, System.Globalization.NumberStyles.None, null, out _))
            {
                MessageBox.Show("半角数字を入力してください。", "入力エラー");
                return false;
            }
            return true;
        }

        //サーボ駆動パケット送信処理
        private void servoMove(int bid, int sid, int pos, int speed)
        {
            // Builds a 7-byte single-servo packet: 0xFF, board ID, two fixed bytes, servo ID,
            // position and speed. Each value is cast to one byte, so the position must already be
            // clamped to 0–254.
            if (comChk())
            {
                sndData[0] = 0xFF;
                sndData[1] = (byte)bid;
                sndData[2] = 4;
                sndData[3] = 2;
                sndData[4] = (byte)sid;
                sndData[5] = (byte)pos;
                sndData[6] = (byte)speed;

                // Both buffers are cleared before each write, so any earlier unsent or unread
                // bytes are dropped.
                mySerialPort.DiscardInBuffer();
                mySerialPort.DiscardOutBuffer();
                mySerialPort.Write(sndData, 0, 7);
            }
        }

        // ホールドポジションデータ送信
        private void servoMoveAll(int pauseId)
        {
            int i;
            if(comChk())
            {
                // The pose's speed becomes the shared cSpeed, which goes into every board block.
                cSpeed = myPause[pauseId].SPEED;
                for(i=0;i<layoutAmount;i++)
                {
                    if (myRobotInfo.LayoutData[i].DispOn)
                    {
                        // Stored offset plus the current HomePos gives the absolute position, clamped
                        // to 0–254. For example, HomePos 120 with offset -20 sends 100.
                        cPos[myPause[pauseId].POS[i].BID, myPause[pauseId].POS[i].SID] = dispValueCheck(myPause[pauseId].POS[i].Pos + myRobotInfo.LayoutData[i].HomePos);
                    }
            }
                // Sends every present board, so cPos entries that this pose does not cover go out
                // with their last values.
                sndServoData();            
            }
        }

        //分割サーボパケット処理
        private void sndServoData()
        {            int i, j;

            // Write offset into sndData; each present board adds 17 bytes, so with boards 0 and 2
            // present the write is 34 bytes long.
            int k = 0;

            // BIDごとに処理を繰り返す
            for (i = 0; i < 4; i++)
            {
                // A board with no layout slot is skipped entirely, not sent as an empty block.
                if (bidExist[i])
                {
                    // 送信データ設定：ヘッダ3バイト
                    sndData[k] = 0xff;
                    sndData[k+1] = (byte)i;
                    sndData[k+2] = 14;
                    sndData[k+3] = 1;

                    // 送信データ設定：SID順の位置コマンド12バイト
                    for (j = 0; j < 12; j++)
                    {
                        // Positions go out in SID order 0–11, each cast to one byte.
                        sndData[k+j + 4] = (byte)cPos[i, j];
                    }

                    // 送信データ設定：速度コマンド1バイト
                    sndData[k+16] = (byte)cSpeed;

                    k = k + 17;
                }
            }
            mySerialPort.DiscardInBuffer();
            mySerialPort.DiscardOutBuffer();
            // One write sends all blocks back to back; if no board is present, k is 0 and nothing
            // is written.
            mySerialPort.Write(sndData, 0, k);
        }

        // 以下、TrackBarとUpDownオブジェクトイベント処理定義
        private void myTrackBar_Scroll(object sender, EventArgs e)
        {
            // Id identifies the slot, so one handler serves every slider.
            sTrackBar myTb = (sTrackBar)sender;
            int id = myTb.Id;
            // The box shows the offset from home: slider 130 with HomePos 120 shows 10.
            myTextBox[id].Text = (myTb.Value - myRobotInfo.LayoutData[id].HomePos).ToString();
            // Sends only this servo, with speed byte 1, on every scroll step.
            servoMove(myRobotInfo.LayoutData[id].BID, myRobotInfo.LayoutData[id].SID, myTb.Value, 1);
            // Later ±1 and ±5 clicks act on this slot.
            focusedId = id;
        }

        private void myTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            sTextBox myTxt = (sTextBox)sender;
            int id = myTxt.Id;
            int val;
            // Other keys pass through untouched, so typing only edits the box.
            if (e.KeyCode == Keys.Enter)
            {
                // The pattern accepts only an optional minus sign followed by at most nine ASCII
                // digits, so Convert.ToInt32 here cannot fail.
                if (Regex.IsMatch(myTxt.Text, @"^-?[0-9]{1,9}$"))
                {
                    val = Convert.ToInt32(myTxt.Text);
                    // Offsets from -254 to 254 are accepted, and the sum with HomePos is still
                    // clamped, so HomePos 120 with an offset of 200 gives a slider value of 254.
                    if ((val > (-255)) && (val < 255))
                    {
                        myTrackBar[id].Value = dispValueCheck(myRobotInfo.LayoutData[id].HomePos + val);
                        servoMove(myRobotInfo.LayoutData[id].BID, myRobotInfo.LayoutData[id].SID, myTrackBar[id].Value, 1);
                    }
                    else
                    {
                        MessageBox.Show("半角数字を入力してください。", "入力エラー");
                    }
                }
                 else
                {
                    MessageBox.Show("半角数字を入力してください。", "入力エラー");
                }
            }
        }

        private void dispChange(int id, int value)
        {
            // Updates the box, the slider and the robot together; value must already be clamped,
            // because TrackBar rejects values outside 0–254.
            myTextBox[id].Text = (value - myRobotInfo.LayoutData[id].HomePos).ToString();
            myTrackBar[id].Value = value;
            servoMove(myRobotInfo.LayoutData[id].BID, myRobotInfo.LayoutData[id].SID, value, 1);
        }

        /// <summary>
        /// Clamps a position to the slider and byte range: -5 gives 0, 300 gives 254, and 100 stays
        /// 100.
        /// </summary>
        private int dispValueCheck(int value)
        {
            if (value < 0) return 0;
            if (value > 254) return 254;
            return value;
        }

        private void m5Button_Click(object sender, EventArgs e)
        {
            // A hidden slot has no slider, so the button does nothing while the focused slot is
            // hidden.
            if (myRobotInfo.LayoutData[focusedId].DispOn)
            {
                // A slider at 3 minus 5 clamps to 0 before dispChange sends it.
                dispChange(focusedId, dispValueCheck(myTrackBar[focusedId].Value - 5));
            }
        }

        private void p5Button_Click(object sender, EventArgs e)
        {
            if (myRobotInfo.LayoutData[focusedId].DispOn)
            {
               // A slider at 252 plus 5 stops at 254.
               dispChange(focusedId,dispValueCheck(myTrackBar[focusedId].Value + 5));
            }
        }

        private void m1Button_Click(object sender, EventArgs e)
        {
            if (myRobotInfo.LayoutData[focusedId].DispOn)
            {
               dispChange(focusedId,dispValueCheck(myTrackBar[focusedId].Value - 1));
            }
        }

        private void p1Button_Click(object sender, EventArgs e)
        {
            if (myRobotInfo.LayoutData[focusedId].DispOn)
            {
                dispChange(focusedId, dispValueCheck(myTrackBar[focusedId].Value + 1));
            }

        }


        private void addButton_Click(object sender, System.EventArgs e)
        {
            // ポーズ領域(100個)がいっぱいのとき、速度が数字でないときは追加しない
            if (pauseListBox.Items.Count >= myPause.Length || !speedChk()) return;
            // リスト項目追加
            pauseListBox.Items.Add(":" + addTextBox.Text);
            // The new item is last, so its pose slot is Count - 1; with 3 poses already, the new
            // one fills myPause[3].
            int i =  pauseListBox.Items.Count;
            myPause[i-1].NAME = addTextBox.Text;
            // speedChk has passed, so this conversion cannot throw.
            myPause[i-1].SPEED = Convert.ToInt32(playTextBox.Text);
            // 追加されるデータの内容はそのときのポジション
            // サーボのポジションを保存
            for (int j = 0; j < layoutAmount; j++)
            {
                // Hidden slots keep whatever BID, SID and Pos this slot already held.
                if (myRobotInfo.LayoutData[j].DispOn)
                {
                    myPause[i-1].POS[j].BID = myRobotInfo.LayoutData[j].BID;
                    myPause[i-1].POS[j].SID = myRobotInfo.LayoutData[j].SID;
                    // Stored as an offset from home: slider 100 with HomePos 120 saves -20.
                    myPause[i-1].POS[j].Pos = myTrackBar[j].Value - myRobotInfo.LayoutData[j].HomePos;
                }
            }

            // Selecting the new item runs pauseListBox_SelectedIndexChanged, which sends this pose
            // to the robot and waits SPEED × 20 ms.
            pauseListBox.SelectedIndex = pauseListBox.Items.Count - 1;
        }

        private void copyButton_Click(object sender, EventArgs e)
        {
            int index = pauseListBox.SelectedIndex;
            int cnt = pauseListBox.Items.Count;
            // cnt < myPause.Length leaves one free slot for the shift below, so nothing is copied
            // once 100 poses exist.
            if (cnt > 0 && index >= 0 && cnt < myPause.Length)
            {
                // A duplicate of the selected item's text goes in at the selected index, which
                // pushes the original down one place.
                pauseListBox.Items.Insert(pauseListBox.SelectedIndex, pauseListBox.SelectedItem);
                // Shifts the slots up by one from the end down to the selected index. Slot index
                // then gets a Pause of its own with the same name, speed and positions.
                for (int i = cnt; i > index; i--)
                {
                    // With cnt 3 and index 1, this moves slot 2 to 3 and slot 1 to 2.
                    myPause[i] = myPause[i - 1];
                }
                // A fresh object keeps the two poses independent; sharing the reference would make
                // an update to one change the other.
                myPause[index] = new Pause(layoutAmount);
                myPause[index].NAME = myPause[index + 1].NAME;
                myPause[index].SPEED = myPause[index + 1].SPEED;
                for (int j = 0; j < layoutAmount; j++)
                {
                    myPause[index].POS[j].BID = myPause[index + 1].POS[j].BID;
                    myPause[index].POS[j].SID = myPause[index + 1].POS[j].SID;
                    myPause[index].POS[j].Pos = myPause[index + 1].POS[j].Pos;
                }
            }

        }

        private void updateButton_Click(object sender, System.EventArgs e)
        {
            // 選択項目がないとき、速度が数字でないときは更新しない
            if (pauseListBox.SelectedIndex < 0 || !speedChk()) return;
            // Detached so that relabelling the item and reselecting it does not reload the
            // sliders, resend the pose and sleep.
            pauseListBox.SelectedIndexChanged -= new EventHandler(pauseListBox_SelectedIndexChanged);
            int index = pauseListBox.SelectedIndex;
            myPause[index].NAME = addTextBox.Text;
            // speedChk has passed, so this conversion cannot throw.
            myPause[index].SPEED = Convert.ToInt32(playTextBox.Text);
            // 追加されるデータの内容はそのときのポジション
            // サーボのポジションを保存
            for (int j = 0; j < layoutAmount; j++)
            {
                if (myRobotInfo.LayoutData[j].DispOn)
                {
                    // Only the offsets are rewritten; BID and SID keep the values saved when the
                    // pose was added or loaded.
                    myPause[index].POS[j].Pos = myTrackBar[j].Value - myRobotInfo.LayoutData[j].HomePos;
                }
            }

            // Items carry a leading ':', which the selection handler strips when it fills
            // addTextBox.
            pauseListBox.Items[index] = ":" + addTextBox.Text;
            pauseListBox.SelectedIndex = index;
            pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
        }

        private void upButton_Click(object sender, EventArgs e)
        {
            // Index 0 cannot move up, and with no selection the index is -1, which also fails this
            // test.
            if (pauseListBox.SelectedIndex > 0)
            {
                pauseListBox.SelectedIndexChanged -= new EventHandler(pauseListBox_SelectedIndexChanged);
                int i = pauseListBox.SelectedIndex;
                // The list item and the pose slot are swapped together, so item i still matches
                // myPause[i].
                Pause tmpPause = myPause[i];
                object tmpItem = pauseListBox.Items[i];
                pauseListBox.Items[i] = pauseListBox.Items[i - 1];
                myPause[i] = myPause[i - 1];
                pauseListBox.Items[i - 1] = tmpItem;
                myPause[i - 1] = tmpPause;
                // The selection follows the moved item; because the handler is detached, this does
                // not resend the pose.
                pauseListBox.SelectedIndex = i - 1;
                pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
            }
        }

        private void downButton_Click(object sender, EventArgs e)
        {
            // The last item cannot move down, and -1 means nothing is selected.
            if (pauseListBox.SelectedIndex >= 0 && pauseListBox.SelectedIndex < pauseListBox.Items.Count - 1)
            {
                pauseListBox.SelectedIndexChanged -= new EventHandler(pauseListBox_SelectedIndexChanged);
                int i = pauseListBox.SelectedIndex;
                Pause tmpPause = myPause[i];
                object tmpItem = pauseListBox.Items[i];
                pauseListBox.Items[i] = pauseListBox.Items[i + 1];
                myPause[i] = myPause[i + 1];
                pauseListBox.Items[i + 1] = tmpItem;
                myPause[i + 1] = tmpPause;
                pauseListBox.SelectedIndex = i + 1;
                pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
            }
        }

        private void delButton_Click(object sender, EventArgs e)
        {
            int index = pauseListBox.SelectedIndex;
            int cnt = pauseListBox.Items.Count;

            // リスト数が１以上あれば削除を行う
            if (cnt > 0 && index >= 0)
            {
                // Detached because removing the selected item changes the selection.
                pauseListBox.SelectedIndexChanged -= new EventHandler(pauseListBox_SelectedIndexChanged);
                pauseListBox.Items.RemoveAt(index);
                // Slots after the deleted one shift down: cnt 4 and index 1 give 1←2 and 2←3.
                for (int i = index; i < cnt - 1; i++)
                {
                    myPause[i] = myPause[i + 1];
                }
                // The freed last slot gets a fresh Pause, so it no longer shares an object with
                // slot cnt - 2 and a later add starts from a separate object.
                myPause[cnt - 1] = new Pause(layoutAmount);
                pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
            }
        }

        // リストボックスのポーズ項目が変更された際のイベント処理
        private void pauseListBox_SelectedIndexChanged(Object sender, EventArgs e)
        {
            if (pauseListBox.SelectedIndex == -1) pauseListBox.SelectedIndex = 1;

            // 各サーボ値をセット
            for (int i = 0; i < layoutAmount; i++)
            {
                if (myRobotInfo.LayoutData[i].DispOn)
                {
                    // Sliders are set from HomePos plus the stored offset, clamped to 0–254. Setting
                    // Value does not raise Scroll, so no per-servo packets are sent; the whole pose
                    // goes out in servoMoveAll.
                    myTrackBar[i].Value = dispValueCheck(myRobotInfo.LayoutData[i].HomePos + myPause[pauseListBox.SelectedIndex].POS[i].Pos);
                    myTextBox[i].Text = (myTrackBar[i].Value - myRobotInfo.LayoutData[i].HomePos).ToString();
                }
            }
            // The speed box shows the pose's speed, so add and update reuse it unless the user
            // edits it.
            playTextBox.Text = myPause[pauseListBox.SelectedIndex].SPEED.ToString();

            // Sends the loaded pose to all present boards at its own speed.
            servoMoveAll(pauseListBox.SelectedIndex);

            // ファイル登録用テキストボックスにポーズリスト選択項目を表示(1文字目(:)を削除）
            string item = (string)pauseListBox.SelectedItem;
            // Items from add, update and saved files carry a leading ':', and Substring(1) leaves
            // the bare name.
            addTextBox.Text = item.Substring(1);

            // Blocks for SPEED × 20 ms on the UI thread, so a speed of 100 waits 2 seconds before
            // further input is handled.
            Thread.Sleep(myPause[pauseListBox.SelectedIndex].SPEED*20);
            
        }

        private void 開くToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Only OK loads; any other result, Cancel included, shows the error message.
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                // Detached so that clearing and refilling the list moves no servos.
                pauseListBox.SelectedIndexChanged -= new EventHandler(pauseListBox_SelectedIndexChanged);

                // ファイルストリーム作成
                System.IO.StreamReader sr = new System.IO.StreamReader(openFileDialog1.FileName);

                // データ個数を読み込み
                int cnt = Convert.ToInt32(sr.ReadLine());

                // ListBoxリセット
                pauseListBox.Items.Clear();

                // Each following line is name, speed, then BID, SID and Pos for every layout slot,
                // with a comma after every field, so IndexOf(',') also finds the end of the last
                // field.
                string line;
                // ポーズカウント読み込み
                for (int i = 0; i < cnt; i++)
                {
                    // Slot i is overwritten in place; slots from cnt upward keep whatever they
                    // held before the load.
                    line = sr.ReadLine();                        
                    int index = line.IndexOf(',');
                    string name = line.Substring(0, index);
                    // The saved name already carries the leading ':', so it is added to the list
                    // as it stands. NAME holds it without the ':', as 追加 stores it.
                    pauseListBox.Items.Add(name);
                    myPause[i].NAME = name.Substring(1);
                    line = line.Substring(index + 1);
                    index = line.IndexOf(',');
                    myPause[i].SPEED = Convert.ToInt32(line.Substring(0, index));
                    line = line.Substring(index + 1);

                    // Reads layoutAmount triples, so the file must have been written with the same
                    // layout count.
                    for (int j = 0; j < layoutAmount; j++)
                    {
                        index = line.IndexOf(',');
                        myPause[i].POS[j].BID = Convert.ToInt32(line.Substring(0, index));
                        line = line.Substring(index + 1);
                        index = line.IndexOf(',');
                        myPause[i].POS[j].SID = Convert.ToInt32(line.Substring(0, index));
                        line = line.Substring(index + 1);               
                        index = line.IndexOf(',');
                        myPause[i].POS[j].Pos = Convert.ToInt32(line.Substring(0, index));
                        line = line.Substring(index + 1);
                    }
                }
                this.Text = title + "  " + System.IO.Path.GetFileName(openFileDialog1.FileName);
                sr.Close();
                // Reattached with no item selected, so the first click on the list loads that pose
                // and sends it.
                pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
            }
            else
            {
                MessageBox.Show("ファイルを開けません", "ファイルオープンエラー");
            }
        }

        private void 保存ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                 // ファイルストリーム作成
                 System.IO.StreamWriter sw = System.IO.File.CreateText(
                   saveFileDialog1.FileName);
                string wtext="";
                // The count is written first, as the open handler reads it.
                int cnt = pauseListBox.Items.Count;
                sw.WriteLine(cnt.ToString());
                for (int i = 0; i < cnt; i++)
                {
                    wtext = "";
                    // The item text, leading ':' included, is the name field; the open handler
                    // strips that ':' for NAME.
                    wtext=(string)pauseListBox.Items[i]+",";
                    wtext=wtext+myPause[i].SPEED.ToString()+",";
                    // Every layout slot is written, hidden ones too, as BID,SID,Pos with a
                    // trailing comma; two slots give a line such as :walk,100,0,1,-20,0,2,5,
                    for (int j = 0; j < layoutAmount; j++)
                    {
                        wtext = wtext + myPause[i].POS[j].BID.ToString()+",";
                        wtext = wtext + myPause[i].POS[j].SID.ToString()+",";
                        wtext = wtext + myPause[i].POS[j].Pos.ToString()+",";
                    }
                    sw.WriteLine(wtext);
                }
                this.Text = title + "  " + System.IO.Path.GetFileName(saveFileDialog1.FileName);
                sw.Close();
           }
            else
            {
                // Any result other than OK, including Cancel, shows this message.
                MessageBox.Show("保存に失敗しました", "ファイル保存エラー");
            }
        }

        private void 終了ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        private void 現在値をホームポジションに設定ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The current slider positions become the new home. Stored pose offsets are left
            // unchanged, so every pose now plays back relative to the new home.
            for (int i = 0; i < layoutAmount; i++)
            {
                if (myRobotInfo.LayoutData[i].DispOn)
                {
                    myRobotInfo.LayoutData[i].HomePos = myTrackBar[i].Value;
                }
            }

            // ロボット情報ファイル書き込み
            System.IO.StreamWriter sw = System.IO.File.CreateText(myFileName);
            // Rewrites the robot info file named at construction as tagged sections with one value
            // per line, then one line per slot in the form index,DispOn,BID,SID,HomePos.
            sw.WriteLine("<<NAME>>");
            sw.WriteLine(myRobotInfo.RoboName);
            sw.WriteLine("<<COM>>");
            sw.WriteLine(myRobotInfo.ComName);
            sw.WriteLine("<<BPS>>");
            sw.WriteLine(myRobotInfo.ComBps.ToString());
            sw.WriteLine("<<LAYOUTX>>");
            sw.WriteLine(myRobotInfo.LayoutAmountX.ToString());
            sw.WriteLine("<<LAYOUTY>>");
            sw.WriteLine(myRobotInfo.LayoutAmountY.ToString());
            sw.WriteLine("<<LAYOUTAMOUNT>>");
            sw.WriteLine(myRobotInfo.LayoutAmount.ToString());
            sw.WriteLine("<<LAYOUTDATA>>");
            for (int j = 0; j < myRobotInfo.LayoutAmount; j++)
            {
                sw.WriteLine(j.ToString() + "," + myRobotInfo.LayoutData[j].DispOn.ToString() + "," + myRobotInfo.LayoutData[j].BID.ToString() + "," + myRobotInfo.LayoutData[j].SID.ToString() + "," + myRobotInfo.LayoutData[j].HomePos.ToString());
                if (myRobotInfo.LayoutData[j].DispOn)
                {
                    // The sliders now sit at home, so every shown offset is 0.
                    myTextBox[j].Text = "0";
                }
            }
            sw.Close();

            MessageBox.Show("現在のポジションをホームポジションに設定しました。", "ホームポジション設定終了");
        }

        private void ホームポジションに移動ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < layoutAmount; i++)
            {
                if (myRobotInfo.LayoutData[i].DispOn)
                {
                    myTextBox[i].Text = "0";
                    myTrackBar[i].Value = myRobotInfo.LayoutData[i].HomePos;
                    // cPos is filled from the layout's home positions here, not from a pose.
                    cPos[myRobotInfo.LayoutData[i].BID, myRobotInfo.LayoutData[i].SID] = myRobotInfo.LayoutData[i].HomePos;
                }
            }

            // Fixed speed for the move home; cSpeed keeps this value until the next pose is sent.
            cSpeed = 50;
            // comChk is called here because sndServoData does not check the port itself.
            if (comChk()) sndServoData();
        }

        private void playButton_Click(object sender, System.EventArgs e)
        {
            // Detached so that setting SelectedIndex for each pose does not send it and wait a
            // second time.
            pauseListBox.SelectedIndexChanged -= new EventHandler(pauseListBox_SelectedIndexChanged);


            int cnt = pauseListBox.Items.Count; 
            if(cnt > 0)
            {
                for (int j = 0; j < cnt; j++)
                {
                    for (int i = 0; i < layoutAmount; i++)
                    {
                        if (myRobotInfo.LayoutData[i].DispOn)
                        {
                            // Shows the stored offset directly. The slider gets HomePos plus that
                            // offset, clamped to 0–254.
                            myTextBox[i].Text = myPause[j].POS[i].Pos.ToString();
                            myTrackBar[i].Value = dispValueCheck(myRobotInfo.LayoutData[i].HomePos + myPause[j].POS[i].Pos);
                        }
                    }
                    // Sends pose j at its speed; the list selection, the name box and the speed
                    // box then follow along.
                    servoMoveAll(j);
                    pauseListBox.SelectedIndex = j;
                    addTextBox.Text = myPause[j].NAME;
                    playTextBox.Text = myPause[j].SPEED.ToString();
                    // Waits SPEED × 20 ms per pose on the UI thread, so poses at speeds 100 and 50
                    // take 2 seconds and 1 second.
                    Thread.Sleep(myPause[j].SPEED*20);
                }
            }

         
            // Reattached after the last pose, which stays selected.
            pauseListBox.SelectedIndexChanged += new EventHandler(pauseListBox_SelectedIndexChanged);
        }


    }
}
