/*
 * Unit tests for the Lib helpers: the CRC16_Pellaren checksum, QueueHandle with its fixed and
 * growing modes and timed waits, and the Memory array and bit routines. Each test builds its own
 * objects, so no state is shared between them. The threaded test orders producers and consumers
 * with short sleeps, then checks which of them got through.
 */
using System;
using System.Threading;
using Lib;
using Xunit;

namespace Tests
{
    public class LibTests
    {
        [Fact]
        public void Crc16OverABlockIsWrittenLowByteFirst()
        {
            CRC16_Pellaren crc = new CRC16_Pellaren();
            // A fresh checksum over no bytes is zero.
            Assert.Equal(0x0000, crc.AddBlock(null, 0, 0));
            ushort value = crc.AddBlock(new byte[] { 0xFF, 0x00, 0x04 }, 0, 3);
            byte[] telegram = new byte[] { 0xFF, 0x00, 0x04, 0, 0 };
            // Writes the running value into the buffer at offset 3, low byte first, then high
            // byte, as the expected array shows.
            crc.GetValue(telegram, 3);
            Assert.Equal(new byte[] { 0xFF, 0x00, 0x04, (byte)value, (byte)(value >> 8) }, telegram);

            crc.Clear();
            // The same three bytes taken from offset 1 of a longer buffer give the same value
            // after Clear. So AddBlock reads only count bytes from offset, and Clear restores the
            // starting state.
            Assert.Equal(value, crc.AddBlock(new byte[] { 9, 0xFF, 0x00, 0x04, 9 }, 1, 3));
            crc.Set(CRC16_Pellaren.DefaultConst);
            // The same bytes in a different order must not give the first value, so the checksum
            // depends on byte order.
            Assert.NotEqual(value, crc.AddBlock(new byte[] { 0xFF, 0x04, 0x00 }, 0, 3));
        }

        [Fact]
        public void QueueHandleKeepsOrderAndBlocksOnlyWhenFixedAndFull()
        {
            // Capacity 1 with the fixed flag: a second Enqueue returns false instead of growing.
            // Dequeue on an empty queue with no timeout throws InvalidOperationException.
            QueueHandle<int> fixed_queue = new QueueHandle<int>(1, true);
            Assert.True(fixed_queue.Enqueue(1));
            Assert.False(fixed_queue.Enqueue(2));
            Assert.Equal(1, fixed_queue.Peek());
            Assert.Equal(1, fixed_queue.Dequeue());
            Assert.Throws<InvalidOperationException>(() => fixed_queue.Dequeue());
            Assert.True(fixed_queue.Enqueue(3));
            fixed_queue.Clear();
            Assert.True(fixed_queue.Enqueue(4));
            Assert.Equal(4, fixed_queue.Dequeue());

            // Without the fixed flag the capacity is not a limit: both items are accepted and come
            // out first in, first out.
            QueueHandle<int> queue = new QueueHandle<int>(1);
            Assert.True(queue.Enqueue(1));
            Assert.True(queue.Enqueue(2));
            Assert.Equal(2, queue.Count);
            Assert.Equal(1, queue.Dequeue());
            Assert.Equal(2, queue.Dequeue());
        }

        [Fact]
        public void QueueHandleLetsOneOfTwoWaitersThroughPerItemOrSlot()
        {
            QueueHandle<int> queue = new QueueHandle<int>(1, true);
            // Each round starts two consumers blocked on Dequeue with a 1000 ms timeout, then
            // enqueues 1 and 2 about 100 ms apart. Each consumer must take a different item, so
            // the sum is 1 + 2 = 3. A consumer that timed out keeps 0 and fails the sum.
            for (int round = 0; round < 5; round++)
            {
                int[] taken = new int[2];
                Thread[] consumers = new Thread[2];
                for (int i = 0; i < 2; i++)
                {
                    int n = i;
                    consumers[n] = new Thread(() =>
                    {
                        try { taken[n] = queue.Dequeue(1000); }
                        catch (InvalidOperationException) { }
                    });
                    consumers[n].Start();
                }
                Thread.Sleep(100);
                queue.Enqueue(1);
                Thread.Sleep(100);
                queue.Enqueue(2);
                foreach (Thread consumer in consumers)
                    consumer.Join();
                Assert.Equal(3, taken[0] + taken[1]);

                // Filling the single slot makes both producers block in Enqueue with a 300 ms
                // timeout. One Dequeue frees one slot: exactly one producer gets in and the other
                // times out with false, so Count is 1 and the two results differ.
                queue.Enqueue(0);
                bool[] inserted = new bool[2];
                Thread[] producers = new Thread[2];
                for (int i = 0; i < 2; i++)
                {
                    int n = i;
                    producers[n] = new Thread(() => inserted[n] = queue.Enqueue(n, 300));
                    producers[n].Start();
                }
                Thread.Sleep(100);
                Assert.Equal(0, queue.Dequeue());
                foreach (Thread producer in producers)
                    producer.Join();
                Assert.Equal(1, queue.Count);
                Assert.NotEqual(inserted[0], inserted[1]);
                queue.Clear();
            }
        }

        [Fact]
        public void MemoryArraysAndBits()
        {
            byte[] buff = new byte[] { 0, 1, 2, 3, 4, 5 };
            // Keeps the tail from offset 4, with count clipped to the 2 bytes left: {4, 5}. Offset
            // 2 on that 2-byte array leaves nothing, and the array becomes null.
            Memory.RestrictArray(ref buff, 4, 20);
            Assert.Equal(new byte[] { 4, 5 }, buff);
            Memory.RestrictArray(ref buff, 2, 1);
            Assert.Null(buff);

            // Appending onto null starts a new array. From index 1 only 2 of the 5 asked bytes
            // exist, giving {8, 9}, then {1} is appended.
            Memory.JoinPartArray(ref buff, new byte[] { 7, 8, 9 }, 1, 5);
            Memory.JoinArray(ref buff, new byte[] { 1 });
            Assert.Equal(new byte[] { 8, 9, 1 }, buff);

            // Little-endian: 0x1234 lands as 0x34, 0x12. Reading three bytes from offset 0 gives
            // 0x12 << 16 | 0x34 << 8 | 0x08 = 0x123408.
            Memory.SetUshort(0x1234, buff, 1);
            Assert.Equal(new byte[] { 8, 0x34, 0x12 }, buff);
            Assert.Equal(0x1234, Memory.GetUshort(buff, 1));
            Assert.Equal(0x123408UL, Memory.GetValue(buff, 0, 3));

            // Traced from the expected values: value 2 (binary 10) goes into 2 bits at position 1,
            // clearing bit 1 of 0xFF to give 0xFD. Bits 1 to 3 of 1010 read back as 101.
            Assert.Equal(0xFD, Memory.SetBits(0xFF, 1, 2, 2));
            Assert.Equal(0b101, Memory.GetBits(0b1010, 1, 3));
        }
    }
}
