/*
 * Holds one pose: its name, its speed, and a POS array indexed by layout number, where each slot
 * is a PauseData with board ID, servo ID and offset.
 */
namespace RSCMortionEditor
{
    // ポーズ1つ分のデータ。POS はレイアウト番号ごとのサーボ位置（ホームポジションからのオフセット）
    public class Pause
    {
        public string NAME;         // ポーズ名
        public int SPEED;           // 速度
        public PauseData[] POS;

        public Pause(int layoutAmount)
        {
            // Every slot gets its own PauseData, so POS entries are never null after construction
            // and start at BID 0, SID 0, offset 0; a layout count of 0 gives an empty array.
            POS = new PauseData[layoutAmount];
            for (int i = 0; i < layoutAmount; i++)
            {
                POS[i] = new PauseData();
            }
        }
    }

    public class PauseData
    {
        public int BID;             // ボードID
        public int SID;             // サーボID
        public int Pos;             // オフセット
    }
}
