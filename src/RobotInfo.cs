/*
 * Parses a robot description file into the robot name, the COM port settings, the layout grid size
 * and count, and one LayoutData per layout slot. All parsing happens in the constructor, in a
 * single pass over the lines. Tags may come in any order, except that the layout count must come
 * before the layout data. Values go through Convert, so a malformed number or boolean throws
 * instead of falling back to a default. A tag on the very last line makes lines[++i] throw
 * IndexOutOfRangeException.
 */
using System;
using System.IO;

namespace RSCMortionEditor
{
    /// <summary>
    /// ロボット情報。ロボット情報ファイルを読み込む。ファイルの形式は MortionMake の
    /// 現在値をホームポジションに設定 が書き出すものと同じ（"<<タグ>>" の次の行に値）。
    /// </summary>
    public class RobotInfo
    {
        public string RoboName;     // ロボット名
        public string ComName;      // COMポート名
        public int ComBps;          // 通信速度
        public int LayoutAmountX;   // レイアウト横の数
        public int LayoutAmountY;   // レイアウト縦の数
        public int LayoutAmount;    // レイアウトの枚数
        public LayoutData[] LayoutData;

        // ロボット情報ファイル読み込み
        public RobotInfo(string fileName)
        {
            string[] lines = File.ReadAllLines(fileName);
            for (int i = 0; i < lines.Length; i++)
            {
                // Each tag consumes the following line as its value through lines[++i]. Lines that
                // match no tag, including stray value lines, fall through the switch and are
                // skipped.
                switch (lines[i])
                {
                    case "<<NAME>>": RoboName = lines[++i]; break;
                    case "<<COM>>": ComName = lines[++i]; break;
                    case "<<BPS>>": ComBps = Convert.ToInt32(lines[++i]); break;
                    case "<<LAYOUTX>>": LayoutAmountX = Convert.ToInt32(lines[++i]); break;
                    case "<<LAYOUTY>>": LayoutAmountY = Convert.ToInt32(lines[++i]); break;
                    case "<<LAYOUTAMOUNT>>": LayoutAmount = Convert.ToInt32(lines[++i]); break;
                    case "<<LAYOUTDATA>>":
                        // 1行1レイアウト：index,表示(True/False),BID,SID,HomePos
                        LayoutData = new LayoutData[LayoutAmount];
                        // The array is sized from LayoutAmount as read so far, so <<LAYOUTAMOUNT>>
                        // must appear earlier in the file. Without it the size is 0, no data lines
                        // are consumed here, and the outer loop then skips them as unknown lines.
                        for (int j = 0; j < LayoutAmount; j++)
                        {
                            string[] fields = lines[++i].Split(',');
                            // Entries are placed by their own index field, not by line order. For
                            // example, "3,True,1,11,200" fills slot 3 with DispOn true, BID 1, SID
                            // 11 and HomePos 200. An index of LayoutAmount or more throws
                            // IndexOutOfRangeException, and a repeated index overwrites the
                            // earlier entry while leaving some other slot null.
                            LayoutData[Convert.ToInt32(fields[0])] = new LayoutData
                            {
                                DispOn = Convert.ToBoolean(fields[1]),
                                BID = Convert.ToInt32(fields[2]),
                                SID = Convert.ToInt32(fields[3]),
                                HomePos = Convert.ToInt32(fields[4])
                            };
                        }
                        break;
                }
            }
        }
    }

    // レイアウト1枚分のサーボ情報
    public class LayoutData
    {
        public bool DispOn;         // 表示するかどうか
        public int BID;             // ボードID
        public int SID;             // サーボID
        public int HomePos;         // ホームポジション
    }
}
