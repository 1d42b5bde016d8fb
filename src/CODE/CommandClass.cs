namespace CODE
{
    /// <summary>
    /// 一筆要送給UPS的指令: 種類, 說明文字, 送出的位元組, 送出前與讀取前的等待時間(ms)
    /// </summary>
    public class CommandClass
    {
        public int Kind;
        public string Description = "";
        public byte[] SendData = new byte[0];
        public int SendWaitTime;
        public int ReadWaitTime;
    }
}
