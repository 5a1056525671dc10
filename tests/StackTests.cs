/*
 * Unit tests of the stack parts: the console task's link check through a full ConsoleSide, channel
 * recovery after a failed write, Packet Pack and UnPack round trips, ChannelEncoder and
 * ChannelDecoder framing and checksums, Filter rules, Manager routing order, and ChannelService
 * and RetransService turning attributes into net entries and back. Where a port is needed,
 * ComChannel is driven through its test hooks. The first test relies on a non-null return from
 * TestPortTrnEvent being received as the reply. The other tests call Packet, Filter or ITarget
 * methods directly.
 */
using System.Collections.Generic;
using System.Threading;
using CALLARIO;
using Xunit;

namespace Tests
{
    public class StackTests
    {
        [Fact]
        public void ConsoleTaskChecksTheLinkThroughTheStack()
        {
            ConsoleSide console = new ConsoleSide();
            Packet request = null;
            // Decodes the console task's request and answers at once with a transport packet whose
            // ports are the request's swapped, 131 to 130, carrying the CHECK_CONNECT answer with
            // OK.
            console.Channel.TestPortTrnEvent += delegate(byte[] frame)
            {
                request = Frames.Decode(frame);
                Packet answer = new Packet();
                answer.UseNetProtocol = true;
                answer.UseTransportProtocol = true;
                answer.PortsCount = 2;
                answer.PortSize = 1;
                answer.PortTo = (ushort)130;
                answer.PortFrom = (ushort)131;
                answer.Data = new byte[] { (byte)Command.CHECK_CONNECT.Answer, (byte)Result.OK };
                return Frames.Encode(answer);
            };
            ManualResetEvent connected = new ManualResetEvent(false);
            // The event can also report false; only a true report counts as connected.
            console.Task.ConnectingEvent += delegate(bool connect) { if (connect) connected.Set(); };

            Assert.True(console.Channel.TestConnect());
            // Started directly instead of through ConsoleSide.Start: no device is attached and the
            // gateway stays disabled, so the request goes out unaddressed.
            Assert.True(console.Task.Start());
            try
            {
                Assert.True(connected.WaitOne(10000));
            }
            finally
            {
                console.Task.Stop();
                console.Channel.TestDisconnect();
            }
            Assert.Equal(new byte[] { (byte)Command.CHECK_CONNECT }, request.Data);
            Assert.Equal(130, (ushort)request.PortFrom);
            Assert.Equal(131, (ushort)request.PortTo);
            // Without UseRemoteExchange the request carries no addresses.
            Assert.Equal(0, request.AddressesCount);
        }

        [Fact]
        public void ChannelSendsAgainAfterAWriteThatFailed()
        {
            Manager manager = new Manager();
            ComChannel channel = new ComChannel(Channel.Index.COM1, "COM1");
            ProbeTask task = new ProbeTask(new Filter());
            manager.Add(channel);
            manager.Add(task);
            int writes = 0;
            // Counted with Interlocked because writes can come from the test thread and from the
            // second thread. Only the first write throws.
            channel.TestPortTrnEvent += delegate(byte[] frame)
            {
                if (Interlocked.Increment(ref writes) == 1)
                    throw new System.TimeoutException();
                return null;
            };

            Assert.True(channel.TestConnect());
            try
            {
                // The TimeoutException from the port write comes straight out of Send. The second
                // send, from another thread, must still finish within 5 s, showing the failed
                // write does not leave the channel blocked.
                Assert.Throws<System.TimeoutException>(() => task.Send(Frames.Addressed(2, 1, new byte[] { 1 })));
                Thread other = new Thread(() => task.Send(Frames.Addressed(2, 1, new byte[] { 2 })));
                // A background thread cannot keep the test process alive if the send hangs.
                other.IsBackground = true;
                other.Start();
                Assert.True(other.Join(5000));
            }
            finally
            {
                channel.TestDisconnect();
            }
            // Exactly two writes: the failed one and the one from the second send.
            Assert.Equal(2, writes);
        }

        [Fact]
        public void PacketPackAndUnPackKeepEveryPart()
        {
            // Fills every layer: addresses, two one-byte ports, three net entries (one of them
            // empty), a transport entry and data, so the round trip covers each part.
            Packet packet = Frames.Addressed(0x1234, 0x0056, new byte[] { 1, 2, 3 });
            packet.UseTransportProtocol = true;
            packet.PortsCount = 2;
            packet.PortSize = 1;
            packet.PortTo = (ushort)131;
            packet.PortFrom = (ushort)130;
            packet.NetServiceList.Add(129, new byte[] { 9, 8 });
            packet.NetServiceList.Add(130, new byte[] { 7 });
            packet.NetServiceList.Add(131, new byte[0]);
            packet.TransportServiceList.Add(5, new byte[] { 6 });

            Packet copy = new Packet();
            Assert.True(copy.UnPack(packet.Pack()));

            Assert.Equal(0x1234, (ushort)copy.AddressTo);
            Assert.Equal(0x0056, (ushort)copy.AddressFrom);
            Assert.Equal(131, (ushort)copy.PortTo);
            Assert.Equal(130, (ushort)copy.PortFrom);
            Assert.Equal(new byte[] { 9, 8 }, copy.NetServiceList[129]);
            Assert.Equal(new byte[] { 7 }, copy.NetServiceList[130]);
            Assert.Equal(new byte[] { 6 }, copy.TransportServiceList[5]);
            Assert.Equal(new byte[] { 1, 2, 3 }, copy.Data);
            // The empty entry reads back as null. After copying with new Packet(copy) and packing
            // again, key 131 is still present.
            Assert.Null(copy.NetServiceList[131]);

            Packet again = new Packet();
            Assert.True(again.UnPack(new Packet(copy).Pack()));
            Assert.True(again.NetServiceList.ContainsKey(131));
            Assert.Equal(new byte[] { 1, 2, 3 }, again.Data);
        }

        [Fact]
        public void PacketUnPackRejectsANetHeaderWithoutItsEndBit()
        {
            // The second ChannelPacket flag is UseOtherProtocol. With it false, the bytes are
            // parsed as a net header, and 0x00 lacks the end bit, so UnPack fails. With it true,
            // the same bytes are kept as plain Data.
            Assert.False(new Packet().UnPack(new ChannelPacket(new byte[] { 0x00, 1 }, false, false)));
            Packet plain = new Packet();
            Assert.True(plain.UnPack(new ChannelPacket(new byte[] { 0x00, 1 }, true, false)));
            Assert.Equal(new byte[] { 0x00, 1 }, plain.Data);
        }

        [Fact]
        public void FrameSplitOverTwoPortionsIsReadOnceWhole()
        {
            byte[] frame = new ChannelEncoder().SetPacket(new ChannelPacket(new byte[] { 1, 2, 3, 4, 5 }, true, false));
            // Five payload bytes plus two bytes on each side.
            Assert.Equal(2 + 5 + 2, frame.Length);
            ChannelDecoder decoder = new ChannelDecoder();

            // The decoder buffers an incomplete portion and returns null. The frame comes out
            // whole once the second portion completes it.
            Assert.Null(decoder.AddPortion(new byte[] { frame[0], frame[1], frame[2] }));
            ChannelPacket packet = decoder.AddPortion(new byte[] { frame[3], frame[4], frame[5], frame[6], frame[7], frame[8] });

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, packet.Data);
            Assert.True(packet.UseOtherProtocol);
            Assert.False(packet.UseHamming);
        }

        [Fact]
        public void FrameWithBadCrcIsDroppedAndTheGoodOneAfterItRead()
        {
            ChannelEncoder encoder = new ChannelEncoder();
            byte[] bad = encoder.SetPacket(new ChannelPacket(new byte[] { 0x1F, 0x1F, 0x1F }, false, false));
            // Flipping the last byte breaks the first frame's check. The decoder drops it and
            // returns the good frame that follows in the same portion, with its Hamming flag kept.
            bad[bad.Length - 1] ^= 0xFF;
            byte[] good = encoder.SetPacket(new ChannelPacket(new byte[] { 7, 8 }, false, true));
            byte[] stream = new byte[bad.Length + good.Length];
            bad.CopyTo(stream, 0);
            good.CopyTo(stream, bad.Length);

            ChannelPacket packet = new ChannelDecoder().AddPortion(stream);

            Assert.Equal(new byte[] { 7, 8 }, packet.Data);
            Assert.True(packet.UseHamming);
        }

        [Fact]
        public void FrameWrittenWithAnotherCrcConstantFailsTheCheck()
        {
            ChannelEncoder encoder = new ChannelEncoder();
            // The CRC constant must match on both ends: the default decoder rejects this frame and
            // a decoder given the same constant accepts it.
            encoder.ConstCRC = 0x1234;
            byte[] frame = encoder.SetPacket(new ChannelPacket(new byte[] { 1 }, false, false));

            Assert.Null(new ChannelDecoder().AddPortion(frame));
            ChannelDecoder same = new ChannelDecoder();
            same.ConstCRC = 0x1234;
            Assert.NotNull(same.AddPortion(frame));
        }

        [Fact]
        public void FilterRulesOnChannelsAddressesServicesPortsAndAttributes()
        {
            // The packet comes from COM2, is addressed to 5 and carries a gateway entry. Filter
            // settings accumulate below, so each check also sees every earlier rule.
            Packet packet = Frames.Addressed(5, 6, new byte[] { 1 });
            packet.ChannelFrom = Channel.Index.COM2;
            packet.NetServiceList.Add((byte)NET_SERVICE_ID.GATEWAY, new byte[] { 0 });

            Filter filter = new Filter();
            Assert.True(filter.Filtration(packet));

            filter.ChannelFrom = Channel.Mask.COM1;
            Assert.False(filter.Filtration(packet));
            filter.ChannelFrom = Channel.Mask.ALL_COM;
            Assert.True(filter.Filtration(packet));

            filter.ForOurAddress = FTYPE.ONLY;
            filter.OurAddress = (ushort)5;
            Assert.True(filter.Filtration(packet));
            // With ONLY, the packet's AddressTo of 5 must equal OurAddress, so 4 rejects. EXCEPT
            // with 4 then accepts.
            filter.OurAddress = (ushort)4;
            Assert.False(filter.Filtration(packet));
            filter.ForOurAddress = FTYPE.EXCEPT;
            Assert.True(filter.Filtration(packet));

            filter.UseSelectedNetService = FTYPE.EXCEPT;
            filter.NetService = NET_SERVICE_ID.GATEWAY;
            Assert.False(filter.Filtration(packet));
            filter.UseSelectedNetService = FTYPE.ONLY;
            Assert.True(filter.Filtration(packet));

            filter.UseTransportProtocol = FTYPE.ONLY;
            // The packet has no transport layer, so ONLY rejects it; DONT_CARE turns the rule off
            // again.
            Assert.False(filter.Filtration(packet));
            filter.UseTransportProtocol = FTYPE.DONT_CARE;

            // Requires an attribute with this key on the packet.
            filter.ContainAttribute = "X";
            Assert.False(filter.Filtration(packet));
            packet.Attributes.Add("X", 1);
            Assert.True(filter.Filtration(packet));
        }

        [Fact]
        public void FilterRulesOnPortsAndFilterArrays()
        {
            Packet packet = new Packet();
            packet.UseNetProtocol = true;
            packet.UseTransportProtocol = true;
            packet.PortsCount = 2;
            packet.PortSize = 1;
            packet.PortTo = (ushort)131;
            packet.PortFrom = (ushort)130;

            Filter other_port = new Filter();
            other_port.ForSelectedPort = FTYPE.ONLY;
            other_port.PortTo = (ushort)132;
            Filter our_port = (Filter)other_port.Clone();
            our_port.PortTo = (ushort)131;
            Filter no_net = new Filter();
            no_net.UseNetProtocol = FTYPE.EXCEPT;

            // Returns the index of a matching filter: port 132 fails and 131 matches, giving 1. A
            // net packet against EXCEPT on the net protocol plus the wrong port gives -1. A null
            // filter array gives 0 and a null packet gives -1.
            Assert.Equal(1, Filter.Filtration(new Filter[] { other_port, our_port }, packet));
            Assert.Equal(-1, Filter.Filtration(new Filter[] { other_port, no_net }, packet));
            Assert.Equal(0, Filter.Filtration(null, packet));
            Assert.Equal(-1, Filter.Filtration(null, null));
        }

        [Fact]
        public void ManagerRoutesUpByRisingAndDownByFallingId()
        {
            List<string> log = new List<string>();
            Manager manager = new Manager();
            ProbeService first = new ProbeService("first", log);
            ProbeService second = new ProbeService("second", log);
            ProbeTask task = new ProbeTask(new Filter());
            // Added as task, second, first, yet the trace goes up through first then second and
            // down in reverse, so the order of adding does not set the route.
            manager.Add(task);
            manager.Add(second);
            manager.Add(first);

            ((IManager)manager).SendUp(new Packet());
            Assert.Equal(new[] { "first up", "second up" }, log);
            Assert.Single(task.Received);

            log.Clear();
            task.Send(new Packet());
            Assert.Equal(new[] { "second down", "first down" }, log);

            log.Clear();
            // A consumed packet stops at first: second never logs, and the task still holds only
            // its earlier packet.
            first.Consume = true;
            ((IManager)manager).SendUp(new Packet());
            Assert.Equal(new[] { "first up" }, log);
            Assert.Single(task.Received);
        }

        [Fact]
        public void ChannelServiceTurnsItsAttributeIntoARecordAndBack()
        {
            ITarget service = new ChannelService();
            Packet packet = Frames.Addressed(1, 2, null);
            packet.Attributes.Add(ChannelService.AttributeName,
                new CHANNELSINFO(CHANNELSINFO.CHANNELS_MASK.RADIO3, "123"));

            // The down handler removes the attribute and writes a CHANNELS entry. The mask RADIO3
            // appears as 0x04, then the digits as bytes with a trailing zero.
            service.ReceiveDownHandler(ref packet);
            Assert.False(packet.Attributes.ContainsKey(ChannelService.AttributeName));
            Assert.Equal(new byte[] { 0, 0x04, (byte)'1', (byte)'2', (byte)'3', 0 },
                packet.NetServiceList[(byte)NET_SERVICE_ID.CHANNELS]);

            Packet received = new Packet();
            // Round-trips through Pack and UnPack, so the up handler reads the entry in its wire
            // form, restores the attribute and removes the entry.
            Assert.True(received.UnPack(packet.Pack()));
            service.ReceiveUpHandler(ref received);
            CHANNELSINFO info = (CHANNELSINFO)received.Attributes[ChannelService.AttributeName];
            Assert.Equal(0x04, (byte)info.ChannelsMask);
            Assert.Equal("123", info.PhoneNumber);
            Assert.False(received.NetServiceList.ContainsKey((byte)NET_SERVICE_ID.CHANNELS));
        }

        [Fact]
        public void RetransServiceTurnsItsAttributeIntoAHeaderAndBack()
        {
            ITarget service = new RetransService();
            // Own address 7 is written into the header after its first two bytes, then each
            // retranslator address follows, low byte first.
            service.ChangeOurAddress(7);
            RETRANSLATIONINFO sent = new RETRANSLATIONINFO(RetranslationType.Sequence);
            sent.AddRetrAddr((ushort)0x0102);
            sent.AddRetrAddr((ushort)0x0304);
            Packet packet = Frames.Addressed(7, 9, null);
            packet.Attributes.Add(RetransService.AttributeName, sent);

            service.ReceiveDownHandler(ref packet);
            byte[] header = packet.NetServiceList[(byte)NET_SERVICE_ID.RETRANSLATION];
            Assert.Equal(new byte[] { 0x02, 0x00, 7, 0, 0x02, 0x01, 0x04, 0x03 }, header);

            // Reading the header back restores the type and both addresses in order, and removes
            // the entry.
            service.ReceiveUpHandler(ref packet);
            RETRANSLATIONINFO info = (RETRANSLATIONINFO)packet.Attributes[RetransService.AttributeName];
            Assert.Equal(RetranslationType.Sequence, info.Retranslation);
            Assert.Equal(new Address[] { (ushort)0x0102, (ushort)0x0304 }, info.RetranslatorsAddresses);
            Assert.False(packet.NetServiceList.ContainsKey((byte)NET_SERVICE_ID.RETRANSLATION));
        }
    }
}
