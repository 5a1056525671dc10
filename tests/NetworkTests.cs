/*
 * End-to-end tests over stub ports: a ConsoleSide talks to a ConsoleDevice directly and by remote
 * exchange, two gateway stacks are wired back to back, a lone slave gateway is driven by
 * hand-built requests, a retranslation receipt is checked, and a duplicate Manager.Add is refused.
 * Each ComChannel hands every frame it writes to TestPortTrnEvent, and TestPortRec injects a
 * received frame. The handlers here either forward a frame to the peer channel or decode it for
 * the asserts. Stack threads report through wait handles; each wait has a timeout, and ports are
 * disconnected in finally.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading;
using CALLARIO;
using Stubs;
using Xunit;
using KEY = CALLARIO.ExternalConsoleTask.KEY_CODE;

namespace Tests
{
    public class NetworkTests
    {
        [Fact]
        public void ConsoleTalksToTheDeviceDirectly()
        {
            Converse(false);
        }

        [Fact]
        public void ConsoleTalksToTheDeviceByRemoteExchange()
        {
            Converse(true);
        }

        private static void Converse(bool remote)
        {
            // In this code page Ж is a single byte, so each screen cell maps to one byte of
            // symbols.
            Encoding enc = Encoding.GetEncoding("Windows-1251");
            ConsoleSide console = new ConsoleSide();
            ConsoleDevice device = new ConsoleDevice((ushort)10);
            if (remote)
                console.UseRemoteExchange(1, 10);
            string screen = null;
            byte[] attributes = null;
            AutoResetEvent refreshed = new AutoResetEvent(false);
            console.Task.RefreshDisplayEvent += delegate(int size, byte[] symbols, byte[] attr)
            {
                attributes = attr;
                screen = enc.GetString(symbols, 0, size);
                refreshed.Set();
            };

            string blank = new string(' ', 32);
            string typed = "1Ж" + new string(' ', 30);
            try
            {
                Assert.True(console.Start(device));
                Assert.True(refreshed.WaitOne(10000));
                Assert.Equal(blank, screen);

                console.Task.SendKey(KEY.KEY_1, (byte)'1');
                console.Task.SendKey(KEY.CHAR, enc.GetBytes("Ж")[0]);
                console.Task.SendKey(KEY.KEY_2, (byte)'2');
                // Backspace must remove the 2 and KEY_UP must add nothing, leaving "1Ж" on the
                // screen.
                console.Task.SendKey(KEY.KEY_BACKSPACE, (byte)' ');
                console.Task.SendKey(KEY.KEY_UP, (byte)' ');
                // A refresh can come per key, so the loop waits until the screen matches or a 10 s
                // wait times out. The assert then reports any mismatch.
                while (screen != typed && refreshed.WaitOne(10000)) { }
                Assert.Equal(typed, screen);
                Assert.Equal(new byte[] { 0x04, 0, 0, 0 }, attributes);

                console.Task.SendKey(KEY.KEY_CANCEL, (byte)' ');
                while (screen != blank && refreshed.WaitOne(10000)) { }
                Assert.Equal(blank, screen);
            }
            finally
            {
                console.Stop(device);
            }
        }

        [Fact]
        public void GatewayMasterAndSlaveCarryAPacketEachWay()
        {
            // Two separate stacks. Each channel's written frames are injected into the other's
            // receive side, as over a crossed cable; returning null injects no reply on the
            // sending side.
            Manager master = new Manager();
            Manager slave = new Manager();
            ComChannel master_channel = new ComChannel(Channel.Index.COM1, "COM1");
            ComChannel slave_channel = new ComChannel(Channel.Index.COM1, "COM1");
            MultichannelGatewayService master_gateway = new MultichannelGatewayService();
            MultichannelGatewayService slave_gateway = new MultichannelGatewayService();
            // Only packets with addresses and an application level reach the tasks. The second
            // task gets a clone, so the two stacks do not share one Filter object.
            Filter data = new Filter();
            data.UseAddresses = FTYPE.ONLY;
            data.UseApplicationLevel = FTYPE.ONLY;
            ProbeTask master_task = new ProbeTask(data);
            ProbeTask slave_task = new ProbeTask((Filter)data.Clone());
            master.Add(master_channel);
            master.Add(master_gateway);
            master.Add(master_task);
            slave.Add(slave_channel);
            slave.Add(slave_gateway);
            slave.Add(slave_task);
            master_channel.TestPortTrnEvent += delegate(byte[] frame) { slave_channel.TestPortRec(frame); return null; };
            slave_channel.TestPortTrnEvent += delegate(byte[] frame) { master_channel.TestPortRec(frame); return null; };

            try
            {
                Assert.True(master_channel.TestConnect() && slave_channel.TestConnect());
                slave_gateway.EnableChannels(Channel.Mask.COM1, MultichannelGatewayService.ServType.SLAVE);
                master_gateway.EnableChannels(Channel.Mask.COM1, MultichannelGatewayService.ServType.MASTER);
                Assert.True(master_task.Send(Frames.Addressed(2, 1, new byte[] { 1 })));
                Assert.True(slave_task.Arrived.WaitOne(10000));
                // sent once the master's RESET, which empties the slave's buffer, is behind
                Assert.True(slave_task.Send(Frames.Addressed(1, 2, new byte[] { 2 })));
                Assert.True(master_task.Arrived.WaitOne(10000));
            }
            finally
            {
                master_gateway.DisableChannels(Channel.Mask.COM1);
                master_channel.TestDisconnect();
                slave_channel.TestDisconnect();
            }
            // Read only after both Arrived waits passed and the ports were closed, so nothing is
            // still adding to the lists.
            Assert.Equal(new byte[] { 1 }, slave_task.Received[0].Data);
            Assert.Equal(new byte[] { 2 }, master_task.Received[0].Data);
        }

        [Fact]
        public void SlaveResetWhileAPacketAwaitsConfirmationAnswersTheNextRequestEmpty()
        {
            // A single slave stack. The test plays the master: it injects requests with
            // TestPortRec and decodes each frame the slave writes as the reply.
            Manager slave = new Manager();
            ComChannel channel = new ComChannel(Channel.Index.COM1, "COM1");
            MultichannelGatewayService gateway = new MultichannelGatewayService();
            Filter data = new Filter();
            data.UseAddresses = FTYPE.ONLY;
            ProbeTask task = new ProbeTask(data);
            slave.Add(channel);
            slave.Add(gateway);
            slave.Add(task);
            Packet reply = null;
            AutoResetEvent replied = new AutoResetEvent(false);
            channel.TestPortTrnEvent += delegate(byte[] frame)
            {
                reply = Frames.Decode(frame);
                replied.Set();
                return null;
            };

            try
            {
                Assert.True(channel.TestConnect());
                gateway.EnableChannels(Channel.Mask.COM1, MultichannelGatewayService.ServType.SLAVE);
                // Queues a packet in the slave for the master. The first PACKET_REQUEST draws it
                // out, then a RESET arrives while it is still unconfirmed, and the next request
                // must find the buffer empty.
                Assert.True(task.Send(Frames.Addressed(1, 2, new byte[] { 2 })));
                channel.TestPortRec(GatewayRequest((byte)GatewayCommand.PACKET_REQUEST, 0));
                Assert.True(replied.WaitOne(5000));
                Assert.Equal(new byte[] { 2 }, reply.Data);
                channel.TestPortRec(GatewayRequest((byte)Command.RESET));
                Assert.True(replied.WaitOne(5000));
                channel.TestPortRec(GatewayRequest((byte)GatewayCommand.PACKET_REQUEST, 0));
                Assert.True(replied.WaitOne(5000));
            }
            finally
            {
                gateway.DisableChannels(Channel.Mask.COM1);
                channel.TestDisconnect();
            }
            // The answer is read from the gateway entry of the last reply: byte 0 holds the answer
            // code and byte 1 the result.
            byte[] answer = reply.NetServiceList[(byte)NET_SERVICE_ID.GATEWAY];
            Assert.Equal((byte)GatewayCommand.PACKET_REQUEST.Answer, answer[0]);
            Assert.Equal((byte)GatewayResult.REC_BUFFER_EMPTY, answer[1]);
        }

        /// <summary>
        /// Builds a frame holding only a net header with a gateway entry of the given bytes, with
        /// no addresses or data, ready for TestPortRec.
        /// </summary>
        private static byte[] GatewayRequest(params byte[] request)
        {
            Packet packet = new Packet();
            packet.UseNetProtocol = true;
            packet.NetServiceList.Add((byte)NET_SERVICE_ID.GATEWAY, request);
            return Frames.Encode(packet);
        }

        [Fact]
        public void RetransReceiptGoesOutOnTheChannelThePacketCameFrom()
        {
            // The stack has only a channel and RetransService, with its own address 7. The
            // incoming packet is addressed to 7 from 9 and carries a retranslation entry, so the
            // service itself must send the receipt back out on COM1.
            Manager manager = new Manager();
            ComChannel channel = new ComChannel(Channel.Index.COM1, "COM1");
            manager.Add(channel);
            manager.Add(new RetransService());
            manager.SelfAddress = (ushort)7;
            Packet receipt = null;
            // Stays set once signalled; receipt holds the last frame decoded.
            ManualResetEvent sent = new ManualResetEvent(false);
            channel.TestPortTrnEvent += delegate(byte[] frame)
            {
                receipt = Frames.Decode(frame);
                sent.Set();
                return null;
            };
            Packet packet = Frames.Addressed(7, 9, new byte[] { 1 });
            packet.NetServiceList.Add((byte)NET_SERVICE_ID.RETRANSLATION, new byte[] { 0x00, 5, 9, 0 });

            try
            {
                Assert.True(channel.TestConnect());
                channel.TestPortRec(Frames.Encode(packet));
                Assert.True(sent.WaitOne(5000));
            }
            finally
            {
                channel.TestDisconnect();
            }
            // The receipt's retranslation entry and its AddressFrom of 9 are the expected results.
            Assert.Equal(new byte[] { 0x40, 5 }, receipt.NetServiceList[(byte)NET_SERVICE_ID.RETRANSLATION]);
            Assert.Equal(9, (ushort)receipt.AddressFrom);
        }

        [Fact]
        public void RefusedDuplicateKeepsItsManager()
        {
            List<string> log = new List<string>();
            Manager manager = new Manager();
            ProbeTask task = new ProbeTask(new Filter());
            manager.Add(new ProbeService("below", log));

            Assert.True(manager.Add(task));
            // The second Add of the same task is refused. The send below still passes the service
            // added earlier, so the task stays attached to this Manager.
            Assert.False(manager.Add(task));

            Assert.True(task.Send(new Packet()));
            Assert.Equal(new[] { "below down" }, log);
        }
    }
}
