/*
 * Keeps an in-memory image of word-addressed blocks, each registered by AddMem with a start word
 * address and a word count and stored as two bytes per word. Each accessor finds the first block
 * whose range holds the given address and turns it into a byte offset of (Adress - StartAdress) *
 * 2. It then hands the block's byte array and that offset to the SolarObj.JbusTool helpers.
 * MakeSendCode builds a read request for an external device, and SetJbusMem copies the data part
 * of its reply into the matching block. SaveMem and LoadMem move each block to and from a
 * comma-separated text file named after its start address.
 */
using System;
using System.Collections.Generic;

namespace JBUS_Tool
{
    /// <summary>
    /// 模擬JBUS介面可存取的記憶體區塊
    /// </summary>
    public class JBUSMemClass
    {
        /// <summary>
        /// Blocks are kept in the order added and lookup takes the first match, so where ranges
        /// overlap the earlier block wins.
        /// </summary>
        List<MemClass> List_Mem = new List<MemClass>();
        /// <summary>
        /// 把記憶體加進去
        /// </summary>
        /// <param name="Adress">記憶體起始位置</param>
        /// <param name="Len">記憶體長度word</param>
        public void AddMem(int Adress , int Len)
        {
            MemClass Mem = new MemClass();
            Mem.StartAdress = Adress;
            // EndAdress is exclusive: AddMem(0x100, 16) covers words 0x100 through 0x10F and
            // allocates 32 bytes.
            Mem.EndAdress = Mem.StartAdress + Len;
            Mem.Mem = new byte[Len*2];
            List_Mem.Add(Mem);
        }
        /// <summary>
        /// 設定一段記憶體內容
        /// </summary>
        /// <param name="Adress">記憶體起始位置</param>
        /// <param name="InMem">所要驗到記憶體的內容</param>
        public void SetMem(int Adress , byte[] InMem)
        {
            MemClass Mem = FindMem(Adress);
            // Adress must fall inside a block, and InMem is copied from that word onward without
            // checking the block end, so it must fit; in the block above, 4 bytes at 0x10E land at
            // offsets 28 to 31 and fill its last two words.
            int MMemAdd = (Adress - Mem.StartAdress)*2;
            for (int i = 0; i < InMem.Length; i++)
            {
                Mem.Mem[MMemAdd + i] = InMem[i];
            }
        }

        public byte[] GetMem(int Adress, int Len)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            // Len counts words, so the result holds Len*2 bytes, and the whole range must stay
            // inside the block found for Adress.
            byte[] ReturnVal = new byte[Len*2];
            for (int i = 0; i < Len*2; i++)
            {
                ReturnVal[i] = Mem.Mem[MMemAdd + i];
            }
            return ReturnVal;
        }

        private MemClass FindMem(int Adress)
        {
            for (int i = 0; i < List_Mem.Count; i++)
            {
                // Only the start address is tested, not the end of the range the caller will
                // touch.
                if ((Adress >= List_Mem[i].StartAdress) && (Adress < List_Mem[i].EndAdress))
                {
                    return List_Mem[i];
                }
            }
            // When no block holds the address, it is written in hex to the console and null is
            // returned.
            Console.Write("你寫錯了，我找不到記憶體記憶體位置Adress ="+Convert.ToString(Adress , 16));
            return null;
        }

        /// <summary>
        /// 製造一筆發送給外部裝置的指令
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="Adress">讀取的起始地址</param>
        /// <param name="Len">讀取的資料量</param>
        /// <returns></returns>
        public byte[] MakeSendCode(byte ID, int Adress, int Len)
        {
            byte[] ReturnVal = new byte[6];
            ReturnVal[0] = ID;
            // Layout: station ID, function code 3, start address high byte then low byte, then a
            // count whose high byte is 0 and low byte is Len.
            ReturnVal[1] = 3;
            // Convert.ToByte throws OverflowException once Adress reaches 65536; for 0x0123 the
            // two bytes are 0x01 and 0x23.
            ReturnVal[2] = Convert.ToByte(Adress / 256);
            ReturnVal[3] = Convert.ToByte(Adress % 256);
            ReturnVal[4] = 0;
            // The cast keeps only the low 8 bits, so Len is expected to be below 256.
            ReturnVal[5] = (byte)Len;
            // Passing by ref lets AddCrc replace ReturnVal, and the method returns whatever array
            // AddCrc leaves there.
            SolarObj.JbusTool.AddCrc(ref ReturnVal);
            return ReturnVal;
        }

/// <summary>
/// 把JBUS回應封包中的資料寫入記憶體
/// </summary>
/// <param name="Adress"></param>
/// <param name="InMem"></param>
        public void SetJbusMem(int Adress , byte[] InMem)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            // Byte 2 of the reply is read as the data byte count and data starts at byte 3; bytes
            // 0 and 1 are not checked, and a reply shorter than three bytes is ignored.
            if (InMem == null || InMem.Length < 3)
            {
                return;
            }
            int Len = InMem[2];
            // Nothing is written when the stated count exceeds the bytes actually present or the
            // room left in the block; a count of 4 needs at least 7 reply bytes and 4 free bytes
            // from the offset.
            if (Len > InMem.Length - 3 || Len > Mem.Mem.Length - MMemAdd)
            {
                return;
            }
            // Len counts bytes here, so a count of 4 fills two words starting at Adress.
            for (int i = 0; i < Len; i++)
            {
                Mem.Mem[MMemAdd + i] = InMem[3 + i];
            }
        }
        /// <summary>
        /// 取一個字
        /// </summary>
        /// <param name="Adress"></param>
        /// <returns></returns>
        public int GetWord(int Adress)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            return SolarObj.JbusTool.Jbus_GetWord(Mem.Mem , MMemAdd);

        }
        /// <summary>
        /// 設一個字
        /// </summary>
        /// <param name="Adress"></param>
        /// <param name="Val"></param>
        public void SetWord(int Adress, int Val)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            SolarObj.JbusTool.Jbus_SetWord(Mem.Mem, MMemAdd ,Val);
        }

        /// <summary>
        /// 取兩個字
        /// </summary>
        /// <param name="Adress"></param>
        /// <returns></returns>
        public Int64 GetDoubleWord(int Adress)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            return SolarObj.JbusTool.Jbus_GetDoubleWord(Mem.Mem, MMemAdd);
        }

        /// <summary>
        /// 設兩個字
        /// </summary> 
        /// <param name="Adress"></param>
        /// <param name="Val"></param>
        public void SetDoubleWord(int Adress, Int64 Val)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            SolarObj.JbusTool.Jbus_SetDoubleWord(Mem.Mem, MMemAdd, Val);
        }

        /// <summary>
        /// 取四個字元
        /// </summary>
        /// <param name="Adress"></param>
        /// <returns></returns>
        public Int64 GetDoubleWordN(int Adress)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            return SolarObj.JbusTool.Jbus_GetDoubleWordN(Mem.Mem, MMemAdd);
        }

        /// <summary>
        /// 把一個字化成16個0或1的布林陣列
        /// </summary>
        public bool[] GetBool(int Adress)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            // The 16-element array is filled through ref by Jbus_WordToBool from the word at
            // Adress.
            bool[] bData = new bool[16];
            SolarObj.JbusTool.Jbus_WordToBool(Mem.Mem, MMemAdd, ref bData);
            return bData;

        }

        /// <summary>
        /// 設一個布林值
        /// </summary>
        /// <param name="Adress"></param>
        /// <param name="Index"></param>
        /// <param name="Val"></param>
        public void SetBool(int Adress,int Index, bool Val)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            SolarObj.JbusTool.Jbus_SetBool(Mem.Mem, MMemAdd, Index, Val);
        }

        /// <summary>
        /// 設一個字串
        /// </summary>
        /// <param name="Adress"></param>
        /// <param name="InString"></param>
        public void SetString(int Adress , string InString , int Len)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            SolarObj.JbusTool.Jbus_SetString(Mem.Mem, MMemAdd, InString , Len);
        }

        /// <summary>
        /// 取一個布林值
        /// </summary>
        /// <param name="Adress"></param>
        /// <param name="Index"></param>
        /// <returns></returns>
        public bool GetBool(int Adress , int Index)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            return SolarObj.JbusTool.Jbus_GetBool(Mem.Mem, MMemAdd, Index);
            
        }

        /// <summary>
        /// 取一個字串，每個字要佔兩個記憶體所以 Len *2
        /// </summary>
        /// <param name="Adress"></param>
        /// <returns></returns>
        public string GetString(int Adress ,int Len)
        {
            MemClass Mem = FindMem(Adress);
            int MMemAdd = (Adress - Mem.StartAdress) * 2;
            // Len is taken in words and doubled into a byte count here, while SetString passes its
            // Len through unchanged.
            return SolarObj.JbusTool.Jbus_GetString(Mem.Mem, MMemAdd , Len*2);
        }

        /// <summary>
        /// 把整個記憶體中內容儲存至檔案
        /// </summary>
        /// <param name="PathName"></param>
        public void SaveMem(string PathName)
        {
            for (int i = 0; i < List_Mem.Count; i++)
            {
                // Each block gets its own file named PathName plus the uppercase hex start address
                // with no separator, so PathName "Mem" and a block at 0x100 give "Mem100".
                SaveMemToFile(List_Mem[i].Mem, PathName + Convert.ToString(List_Mem[i].StartAdress, 16).ToUpper(), List_Mem[i].StartAdress);
            }
        }

        /// <summary>
        /// 把整個檔案讀進記憶體
        /// </summary>
        /// <param name="PathName"></param>
        public void LoadMem(string PathName)
        {
            for (int i = 0; i < List_Mem.Count; i++)
            {
                // Files are found by the same name rule as SaveMem, and each block's byte array is
                // filled in place through ref.
                ReadFileToMem(ref List_Mem[i].Mem, PathName + Convert.ToString(List_Mem[i].StartAdress, 16).ToUpper());
            }
        }

        /// <summary>
        /// 把一段記憶體以表格文字存成檔案，每列16個字
        /// </summary>
        /// <param name="JbusMem"></param>
        /// <param name="FileNmae"></param>
        /// <param name="StartAdress"></param>
        public static void SaveMemToFile(byte[] JbusMem, string FileNmae, int StartAdress)
        {
            // The header row names columns 0 to F, one per word in a row.
            string Text = "Adress,";
            for (int i = 0; i < 16; i++)
            {
                Text = Text + Convert.ToString(i, 16).ToUpper() + ",";
            }
            for (int i = 0; i < JbusMem.Length; i += 2)
            {
                // Every 32 bytes (16 words) a new row starts with the hex word address; with
                // StartAdress 0x100 the second row is labelled 0x110.
                if (i % 32 == 0)
                {
                    Text += "\r\n";
                    Text = Text + "0x" + Convert.ToString(StartAdress + i / 2, 16).ToUpper() + ",";
                }
                // Each word is written as 0x plus four uppercase hex digits and a comma, so every
                // line ends in a comma.
                Text = Text + "0x" + Convert.ToString(SolarObj.JbusTool.Jbus_GetWord(JbusMem, i), 16).PadLeft(4, '0').ToUpper() + ",";
            }
            CODE.FileTool.WriteFile(FileNmae, Text);
        }

        /// <summary>
        /// 從表格文字檔讀回記憶體內容
        /// </summary>
        /// <param name="JbusMem"></param>
        /// <param name="FileNmae"></param>
        public static void ReadFileToMem(ref byte[] JbusMem, string FileNmae)
        {
            string Text = CODE.FileTool.ReadFile(FileNmae);
            // Splitting on '\n' alone leaves the '\r' from each "\r\n" at the end of the line's
            // last item.
            string[] Lines = Text.Split(new char[] { '\n' });
            string[] Items;
            // The header is checked only when there are more than two lines; with fewer, rows are
            // read without that check.
            if (Lines.Length > 2)
            {
                Items = Lines[0].Split(new char[] { ',' });
                if (Items[0] != "Adress")
                {
                    return;
                }
            }
            for (int Row = 1; Row < Lines.Length; Row++)
            {
                // Lines of five characters or fewer, such as an empty tail after the last line
                // break, are skipped.
                if (Lines[Row].Length > 5)
                {
                    Items = Lines[Row].Split(new char[] { ',' });
                    // Column 0 holds the row address and the last item follows the trailing comma,
                    // so both are skipped, and the row address is never read back.
                    for (int Col = 1; Col < Items.Length - 1; Col++)
                    {
                        // Position alone sets the target: row 2, column 3 maps to byte
                        // (1*32)+(2*2) = 36, which is word 18 of the block.
                        int MMemAdd = (Row - 1) * 32 + (Col - 1) * 2;
                        // Items starting with 0x parse as hex, since Convert.ToInt32 with base 16
                        // accepts that prefix; all other items, including those of two characters
                        // or fewer, parse as decimal.
                        if (Items[Col].Length > 2)
                        {
                            if (Items[Col].Substring(0, 2).Equals("0x"))
                            {
                                SolarObj.JbusTool.Jbus_SetWord(JbusMem, MMemAdd, Convert.ToInt32(Items[Col], 16));
                            }
                            else
                            {
                                SolarObj.JbusTool.Jbus_SetWord(JbusMem, MMemAdd, Convert.ToInt32(Items[Col], 10));
                            }
                        }
                        else
                        {
                            SolarObj.JbusTool.Jbus_SetWord(JbusMem, MMemAdd, Convert.ToInt32(Items[Col], 10));
                        }
                    }
                }
            }
        }

    } 
}
