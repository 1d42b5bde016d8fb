/*
 * Helpers for building and reading frames of a register-based serial protocol. They cover a 16-bit
 * CRC appended low byte first, big-endian word and double-word access into byte buffers, bit and
 * string packing, and builders for function 6 and function 16 requests. Every method is static and
 * works on arrays the caller owns. Getters mostly catch index errors and return false or -1, while
 * setters let those errors propagate.
 */
using System;
using System.Text;


namespace SolarObj
{
    class JbusTool
    {


        //==================================================================================
        //CRC Function
        //==================================================================================        
        public static void AddCrc(ref byte[] Data)
        {
            // The caller's reference is replaced by a new array two bytes longer, and other
            // references to the old array see no CRC. Example: a CRC of 0x1234 appends 0x34 and
            // then 0x12.
            byte[] Temp = new byte[Data.Length + 2];
            int CRC;
            CRC = CalCRC(Data);

            Array.Copy(Data, Temp, Data.Length);
            Data = Temp;
            Data[Data.Length - 2] = Convert.ToByte(CRC % 256);
            Data[Data.Length - 1] = Convert.ToByte(CRC / 256);
        }

        public static int CalCRC(byte[] Data)
        {
            // Uses start value 0xFFFF and reflected polynomial 0xA001. Each byte is XORed in, then
            // shifted right eight times, with 0xA001 XORed in whenever the bit shifted out was 1.
            // For byte 0x01 the first steps run 0xFFFE, 0x7FFF, then 0x3FFF ^ 0xA001 = 0x9FFE.
            int CheckCode = 0xffFF;

            for (int i = 0; i < Data.Length; i++)
            {
                CheckCode = CheckCode ^ Data[i];
                for (int j = 0; j < 8; j++)
                {
                    if ((CheckCode % 2) != 0)
                    {
                        // The value stays non-negative and below 0x10000, so /2 and %2 act as a
                        // right shift and a low-bit test.
                        CheckCode = CheckCode / 2;
                        CheckCode = CheckCode ^ 0xA001;
                    }
                    else
                    {
                        CheckCode = CheckCode / 2;
                    }
                }

            }
            return CheckCode;
        }


        //==================================================================================
        //JBUS Function
        //==================================================================================
        //檢查檢查碼正確性
        //==================================================================================
        public static bool DataCheck(byte[] Data)
        {
            int ReadCrc1 = 0;
            int ReadCrc2 = 0;
            int ReadCrc = 0;
            try
            {
                // Frames shorter than 2 bytes throw here and give false. A 2-byte frame is checked
                // against the CRC of zero bytes, which is 0xFFFF.
                byte[] CheckData = new byte[Data.Length - 2];
                for (int i = 0; i < Data.Length - 2; i++)
                {
                    CheckData[i] = Data[i];
                }
                ReadCrc2 = Data[Data.Length - 1];
                ReadCrc1 = Data[Data.Length - 2];
                // The last two bytes are read low then high, the layout AddCrc writes.
                ReadCrc = ReadCrc2 * 256 + ReadCrc1;

                if (ReadCrc == CalCRC(CheckData))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        //寫入一段記憶體內容到WriteMem(寫入記憶體,寫入起始位置,長度,目標記憶體,目標起始位置)
        //==================================================================================================================
        public static bool WriteMemory(byte[] WriteMem, int WritePoint, int WriteLen, ref byte[] JbusMem, int JbusPoint)
        {
            try
            {
                // Copies WriteLen bytes. If an index goes out of range, the bytes copied before it
                // stay written and false is returned.
                for (int i = WritePoint; i < (WritePoint + WriteLen); i++)
                {
                    JbusMem[JbusPoint + i - WritePoint] = WriteMem[i];
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //讀取一段JBUS內容到WriteMem(讀取記憶體,起始位置,長度,傳回的記憶體)
        //===================================================================================================
        public static bool ReadMemory(byte[] JbusMem, int JbusPoint, int ReadLen, ref byte[] Ans)
        {
            try
            {
                // Ans must already be at least ReadLen long; it is not resized.
                for (int i = JbusPoint; i < (JbusPoint + ReadLen); i++)
                {
                    Ans[i - JbusPoint] = JbusMem[i];
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //取得字串
        //===================================================================================================
        public static bool Jbus_GetString(byte[] JbusMem, int JbusPoint, int ReadLen, ref string Ans)
        {
            Ans = "";
            try
            {
                for (int i = JbusPoint; i < (JbusPoint + ReadLen); i++)
                {
                    // Each byte becomes the char with the same code, zero bytes included.
                    Ans = Ans + Convert.ToChar(JbusMem[i]);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //取得Word
        //---------------------------------------------------------------------------------------------------
        public static int Jbus_GetWord(byte[] JbusMem, int JbusPoint)
        {
            try
            {
                // Big-endian: bytes 0x12, 0x34 give 4660. Valid results run from 0 to 65535, so -1
                // can only mean an index error.
                return JbusMem[JbusPoint] * 256 + JbusMem[JbusPoint + 1];
            }
            catch
            {
                return -1;//如果回傳值為—1表示有副程式執行錯誤(如讀取超過陣列長)
            }
        }

        //取得DoubleWord
        //---------------------------------------------------------------------------------------------------
        public static long Jbus_GetDoubleWord(byte[] JbusMem, int JbusPoint)
        {
            byte[] Val = new byte[4];
            try
            {
                // The bytes are reversed into Val because BitConverter reads in machine order. On
                // little-endian hosts, bytes 00 01 00 02 give 65538, and a set top bit gives a
                // negative result.
                for (int i = 3; i >= 0; i--)
                {
                    Val[3 - i] = JbusMem[JbusPoint + i];
                }
                return BitConverter.ToInt32(Val, 0);
            }
            catch
            {
                return -1;//如果回傳值為—1表示有副程式執行錯誤(如讀取超過陣列長)
            }

        }


        //取得DoubleWord 斜民Format
        public static long Jbus_GetDoubleWordN(byte[] JbusMem, int JbusPoint)
        {
            byte[] Val = new byte[4];
            try
            {
                // Word-swapped layout with the low word first and each word big-endian: bytes 00
                // 02 00 01 give 65538.
                Val[3] = JbusMem[JbusPoint + 2];
                Val[2] = JbusMem[JbusPoint + 3];
                Val[1] = JbusMem[JbusPoint + 0];
                Val[0] = JbusMem[JbusPoint + 1];

                return BitConverter.ToInt32(Val, 0);
            }
            catch
            {
                return -1;//如果回傳值為—1表示有副程式執行錯誤(如讀取超過陣列長)
            }

        }

        //將一個Word型態的記憶體多個Bool回傳
        //---------------------------------------------------------------------------------------------------
        public static bool Jbus_WordToBool(byte[] JbusMem, int JbusPoint, ref bool[] Ans)
        {
            string TemStr;
            try
            {
                //轉換為字串,0 Index為最右一位
                TemStr = Convert.ToString(JbusMem[JbusPoint], 2).PadLeft(8, '0') + Convert.ToString(JbusMem[JbusPoint + 1], 2).PadLeft(8, '0');
                // Index i reads character 15 - i, so Ans[0] is the lowest bit of the second byte
                // and Ans[15] the highest bit of the first. Bytes 0x80, 0x01 set only Ans[0] and
                // Ans[15]. Ans needs at least 16 entries.
                for (int i = 15; i >= 0; i--)
                {
                    Ans[i] = Convert.ToBoolean(Convert.ToByte(TemStr.Substring(15 - i, 1)));
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        //取出一個Bool型態的記憶體Index為0(最左一位)
        //---------------------------------------------------------------------------------------------------
        public static bool Jbus_GetBool(byte[] JbusMem, int JbusPoint, int Index)
        {
            string TemStr;
            try
            {
                //轉換為字串,0 Index為最右一位
                TemStr = Convert.ToString(JbusMem[JbusPoint], 2).PadLeft(8, '0') + Convert.ToString(JbusMem[JbusPoint + 1], 2).PadLeft(8, '0');
                // Uses the same bit numbering as Jbus_WordToBool, so Index 0 is the lowest bit of
                // the second byte. An Index outside 0 to 15 makes Substring throw, which returns
                // false.
                return Convert.ToBoolean(Convert.ToByte(TemStr.Substring(15 - Index, 1)));
            }
            catch
            {
                return false;
            }
        }


        //設定字元為Word
        public static void Jbus_SetWord(byte[] JbusMem, int JbusPoint, int InVal)
        {
            // Keeps only the low 16 bits, high byte first; index errors are not caught.
            JbusMem[JbusPoint + 0] = (byte)((InVal >> 8) & 0xff);
            JbusMem[JbusPoint + 1] = (byte)(InVal & 0xff);
        }

        //設定字元為DoubleWord
        public static void Jbus_SetDoubleWord(byte[] JbusMem, int JbusPoint, long InVal)
        {
            // Writes plain big-endian order, not the word-swapped layout that Jbus_GetDoubleWordN
            // reads.
            JbusMem[JbusPoint + 0] = (byte)((InVal >> 24) & 0xff);
            JbusMem[JbusPoint + 1] = (byte)((InVal >> 16) & 0xff);
            JbusMem[JbusPoint + 2] = (byte)((InVal >> 8) & 0xff);
            JbusMem[JbusPoint + 3] = (byte)(InVal & 0xff);
        }

        //將16個Bool內容設定到一個Word位置
        public static void Jbus_SetBoolToWord(byte[] JbusMem, int JbusPoint, bool[] InBool)
        {
            int Val = 0;
            for (int i = 0; i < 16; i++)
            {
                // InBool[i] sets bit i, the inverse of Jbus_WordToBool, so the two round-trip.
                // InBool needs 16 entries.
                if (InBool[i] == true)
                    Val = Val + (1 << i);
            }
            Jbus_SetWord(JbusMem, JbusPoint, Val);
        }

        //將一個字元設定一個Bool值
        public static void Jbus_SetBool(byte[] JbusMem, int JbusPoint, int Index, bool InBool)
        {
            int Val = 0;
            // A read-modify-write of one word in which only bit Index changes.
            int ReadVal = Jbus_GetWord(JbusMem, JbusPoint);

            if (InBool)
                Val = ReadVal | (1 << Index);
            else
                Val = ReadVal & ~(1 << Index);
            Jbus_SetWord(JbusMem, JbusPoint, Val);
        }


        //設定字串內容
        //----------------------------------------------------------------------------
        public static void Jbus_SetString(byte[] JbusMem, int JbusPoint, string InString, int Len)
        {
            // The whole Len field is zeroed first, so a shorter string ends padded with zeros.
            for (int i = 0; i < Len; i++)
            {
                JbusMem[JbusPoint + i] = 0;
            }

            // Characters outside ASCII are encoded as '?'.
            byte[] StrByte = Encoding.ASCII.GetBytes(InString);

            // The copy length is the least of 9999, the string length and Len. Example: "ABC" with
            // Len 5 writes 41 42 43 00 00.
            int CopyLen = 9999;
            if (StrByte.Length < CopyLen)
                CopyLen = StrByte.Length;
            if (Len < CopyLen)
                CopyLen = Len;

            for (int i = 0; i < CopyLen; i++)
            {
                JbusMem[JbusPoint + i] = StrByte[i];
            }
        }
        //取字串，略過\0字元
        public static string Jbus_GetString(byte[] JbusMem, int JbusPoint, int Len)
        {
            string Data = "";
            for (int i = 0; i < Len; i++)
            {
                // Zero bytes are skipped wherever they occur, not only at the end. Index errors
                // propagate, unlike in the ref overload.
                if (JbusMem[i + JbusPoint] != 0)
                {
                    Data = Data + Convert.ToChar(JbusMem[i + JbusPoint]);
                }
            }
            return Data;
        }



        //產生06的封包
        public static byte[] Make06SendCommand(byte ID, int Adress, int Data)
        {
            // The frame is ID, function 6, address high and low, value high and low, then the CRC
            // low and high: 8 bytes in all. Address 0x0102 with value 5 gives ID 06 01 02 00 05
            // plus the CRC. Convert.ToByte throws for an address or value above 65535 or below 0.
            byte[] pkt = new byte[6];
            pkt[0] = ID;
            pkt[1] = 6;
            pkt[2] = Convert.ToByte(Adress / 256);
            pkt[3] = Convert.ToByte(Adress % 256);
            pkt[4] = Convert.ToByte(Data / 256);
            pkt[5] = Convert.ToByte(Data % 256);

            AddCrc(ref pkt);

            return pkt;
        }

        //產生10的封包
        public static byte[] Make10SendCommand(byte ID, int Adress, byte[] Data)
        {
            // 7 header bytes, the data, then 2 CRC bytes. Four data bytes give a 13-byte frame
            // with register count 2 and byte count 4.
            byte[] pkt = new byte[7 + Data.Length];
            pkt[0] = ID;
            pkt[1] = 16;
            pkt[2] = Convert.ToByte(Adress / 256);
            pkt[3] = Convert.ToByte(Adress % 256);
            pkt[4] = 0;
            // The register count is Data.Length / 2, so odd-length data rounds down while the byte
            // count still includes every byte. More than 255 data bytes makes the byte count
            // throw.
            pkt[5] = Convert.ToByte(Data.Length / 2);
            pkt[6] = Convert.ToByte(Data.Length);

            for (int i = 0; i < Data.Length; i++)
                pkt[7 + i] = Data[i];
            AddCrc(ref pkt);

            return pkt;
        }


        //將一個Word轉換為Byte位址
        public static byte[] WorldToByte(Int32 Data)
        {
            byte[] B = new byte[2];

            // Takes the low 16 bits, high byte first, the same bytes Jbus_SetWord writes. This
            // relies on BitConverter's little-endian order; for example 0x1234 gives 12 34.
            byte[] A = BitConverter.GetBytes(Data);
            B[0] = A[1];
            B[1] = A[0];

            return B;
        }


        //把一個Double World型態的數值轉換為Byte陣列
        public static byte[] DoubleWorldToByte(UInt32 Data)
        {
            byte[] B = new byte[4];

            // The same reversal for 32 bits: 0x01020304 gives 01 02 03 04.
            byte[] A = BitConverter.GetBytes(Data);
            B[0] = A[3];
            B[1] = A[2];
            B[2] = A[1];
            B[3] = A[0];

            return B;
        }
    }
}
