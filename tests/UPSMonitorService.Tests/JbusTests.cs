using Xunit;

namespace UPSMonitorService.Tests
{
    public class JbusTests
    {
        [Fact]
        public void ReadRequestsAndResponsesGoThroughTheMemory()
        {
            JBUS_Tool.JBUSMemClass JMC = new JBUS_Tool.JBUSMemClass();
            JMC.AddMem(0x100, 16);
            // the usual check value of this CRC: 01 03 00 00 00 0A -> C5 CD
            Assert.Equal(new byte[] { 1, 3, 0, 0, 0, 10, 0xC5, 0xCD }, JMC.MakeSendCode(1, 0, 10));

            // Response frame: unit 1, function 3, byte count 4, then the data, stored from 0x104
            // on.
            JMC.SetJbusMem(0x104, new byte[] { 1, 3, 4, 0x12, 0x34, 0x56, 0x78 });
            Assert.Equal(0x1234, JMC.GetWord(0x104));
            Assert.Equal(0x12345678, JMC.GetDoubleWord(0x104));
            // The N form swaps the two words, giving low word first.
            Assert.Equal(0x56781234, JMC.GetDoubleWordN(0x104));
            // a byte count past the data received, or past the block, leaves the memory as it was
            JMC.SetJbusMem(0x104, new byte[] { 1, 3, 6, 0, 0, 0, 0 });
            // 0x10F is the last of the 16 words from 0x100, so a 2-word reply does not fit.
            JMC.SetJbusMem(0x10F, new byte[] { 1, 3, 4, 0, 0, 0, 0 });
            Assert.Equal(0x12345678, JMC.GetDoubleWord(0x104));
            Assert.Equal(0, JMC.GetWord(0x10F));

            JMC.SetBool(0x10F, 3, true);
            // Bit 3 alone gives 8.
            Assert.Equal(8, JMC.GetWord(0x10F));
            Assert.True(JMC.GetBool(0x10F)[3]);
            JMC.SetString(0x108, "UPS-1", 8);
            Assert.Equal("UPS-1", JMC.GetString(0x108, 4));
        }

        [Fact]
        public void WriteFramesCarryAddressDataAndCrc()
        {
            byte[] Frame06 = SolarObj.JbusTool.Make06SendCommand(1, 0x0102, 0x0304);
            // Address and value are sent high byte first.
            Assert.Equal(new byte[] { 1, 6, 1, 2, 3, 4 }, new System.ArraySegment<byte>(Frame06, 0, 6));
            Assert.True(SolarObj.JbusTool.DataCheck(Frame06));
            byte[] Frame10 = SolarObj.JbusTool.Make10SendCommand(2, 0xE010, new byte[] { 9, 8, 7, 6 });
            // Function 16 carries the register count, 2 for 4 data bytes, then the byte count.
            Assert.Equal(new byte[] { 2, 16, 0xE0, 0x10, 0, 2, 4, 9, 8, 7, 6 }, new System.ArraySegment<byte>(Frame10, 0, 11));
            Assert.True(SolarObj.JbusTool.DataCheck(Frame10));
            // Changing one data byte must make the CRC check fail.
            Frame10[7] = 0;
            Assert.False(SolarObj.JbusTool.DataCheck(Frame10));
        }

        [Fact]
        public void SavedMemoryLoadsBackIntoEveryBlock()
        {
            string Prefix = TestFolder.Make() + "\\Mem";
            JBUS_Tool.JBUSMemClass Saved = new JBUS_Tool.JBUSMemClass();
            Saved.AddMem(0xE000, 0x20);
            Saved.AddMem(0xF000, 0x10);
            Saved.SetWord(0xE000, 0xABCD);
            Saved.SetWord(0xE01F, 7);
            Saved.SetString(0xF000, "UPS-1", 0x20);
            // Both blocks are saved under the one prefix and must each load back.
            Saved.SaveMem(Prefix);

            JBUS_Tool.JBUSMemClass Loaded = new JBUS_Tool.JBUSMemClass();
            Loaded.AddMem(0xE000, 0x20);
            Loaded.AddMem(0xF000, 0x10);
            Loaded.LoadMem(Prefix);
            Assert.Equal(Saved.GetMem(0xE000, 0x20), Loaded.GetMem(0xE000, 0x20));
            Assert.Equal(Saved.GetMem(0xF000, 0x10), Loaded.GetMem(0xF000, 0x10));
        }
    }
}
