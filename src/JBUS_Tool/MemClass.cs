/*
 * Plain holder of two int bounds and a byte array.
 */
namespace JBUS_Tool
{
    class MemClass
    {
        public int StartAdress;
        public int EndAdress;
        public byte[] Mem;
    }
}
