/*
 * Holds one block of a flash image as a node in a singly linked list: a start address, a byte
 * count and up to eight data bytes, with next pointing to the block that follows.
 */
namespace BRADEDEX.Devices.Live
{
    public class Memory_Location
    {
        public Memory_Location next;

        public int    memory_Address;
        public byte   length;
        public byte[] data;

        public Memory_Location()
        {
            this.next           = null;
            this.memory_Address = 0;
            this.length         = 0;
            this.data           = null;
        }
        public Memory_Location(int memory_Address, byte[] data) : this()
        {
            // Data longer than eight bytes is refused silently, leaving the empty node set up by
            // the parameterless constructor.
            if (data.Length > 8) return;
            this.next           = null;
            this.memory_Address = memory_Address;
            this.length         =(byte)data.Length;
            this.data           = data;
        }
    }
}
