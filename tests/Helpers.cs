/*
 * Provides shared test helpers. ProbeTask and ProbeService sit in a Manager's stack and record
 * what passes through them. Frames turns packets into channel frames and back, and builds
 * addressed packets. ConsoleSide assembles a console stack in one Manager. UseRemoteExchange has
 * to run before Start, because Start reads Task.UseAddress to decide whether the gateway is
 * enabled as master. Stop undoes Start in reverse order.
 */
using System.Collections.Generic;
using System.Threading;
using CALLARIO;
using Stubs;

namespace Tests
{
    // A task at the top of a stack: records what reaches it and sends packets down.
    sealed class ProbeTask : Task
    {
        public readonly List<Packet> Received = new List<Packet>();
        /// <summary>
        /// Set after each add, so a test can block until a packet has reached the top of the stack.
        /// The list is filled under a lock because the handler can run on a thread other than the
        /// test's.
        /// </summary>
        public readonly AutoResetEvent Arrived = new AutoResetEvent(false);

        public ProbeTask(Filter filter) : base(new Filter[] { filter }) { }

        protected override void ReceivePacketHandler(Packet packet, int flt)
        {
            lock (Received) Received.Add(packet);
            Arrived.Set();
        }

        /// <summary>
        /// Exposes the protected SendPacket so a test can push a packet down the stack, passing its
        /// result through.
        /// </summary>
        public bool Send(Packet packet) { return SendPacket(packet); }
    }

    // A network service layer that logs the packets passing it.
    sealed class ProbeService : NetService
    {
        private readonly string name;
        private readonly List<string> log;
        public bool Consume;

        public ProbeService(string name_, List<string> log_) : base(false, null, null)
        {
            name = name_;
            log = log_;
        }

        protected override void ReceiveUpPacketHandler(ref Packet packet, int flt)
        {
            log.Add(name + " up");
            // Nulling the ref packet stops it here, so layers above never see it;
            // ManagerRoutesUpByRisingAndDownByFallingId relies on this.
            if (Consume) packet = null;
        }

        protected override void ReceiveDownPacketHandler(ref Packet packet, int flt)
        {
            log.Add(name + " down");
        }
    }

    static class Frames
    {
        public static byte[] Encode(Packet packet)
        {
            return new ChannelEncoder().SetPacket(packet.Pack());
        }

        /// <summary>
        /// Returns null when the decoder has not assembled a whole valid frame from these bytes, or
        /// when the channel packet does not unpack into a Packet.
        /// </summary>
        public static Packet Decode(byte[] frame)
        {
            ChannelPacket ch_packet = new ChannelDecoder().AddPortion(frame);
            Packet packet = new Packet();
            return (ch_packet != null && packet.UnPack(ch_packet)) ? packet : null;
        }

        /// <summary>
        /// Builds a net-level packet with two addresses of two bytes each, aimed at COM1, with no
        /// transport ports set, so tests add ports themselves when they need them.
        /// </summary>
        public static Packet Addressed(ushort to, ushort from, byte[] data)
        {
            Packet packet = new Packet();
            packet.UseNetProtocol = true;
            packet.AddressesCount = 2;
            packet.AddressSize = 2;
            packet.AddressTo = to;
            packet.AddressFrom = from;
            packet.ChannelTo = Channel.Index.COM1;
            packet.Data = data;
            return packet;
        }
    }

    // The console side as Form1.InitializeTinet and UpdateTinetSettings build it.
    sealed class ConsoleSide
    {
        public readonly Manager Manager = new Manager();
        public readonly ComChannel Channel = new ComChannel(CALLARIO.Channel.Index.COM1, "COM1", 19200);
        public readonly MultichannelGatewayService Gateway = new MultichannelGatewayService();
        public readonly ChannelService ChannelService = new ChannelService();
        public readonly RetransService RetransService = new RetransService();
        public readonly ExternalConsoleTask Task = new ExternalConsoleTask(CALLARIO.Channel.Index.COM1);

        public ConsoleSide()
        {
            Manager.Add(Channel);
            Manager.Add(Gateway);
            Manager.Add(ChannelService);
            Manager.Add(RetransService);
            Manager.Add(Task);
        }

        /// <summary>
        /// Switches the console task to addressed exchange. The Manager gets its own address, the
        /// task gets the agent address and channels info, and retranslation runs in sequence
        /// through addresses 2 then 3.
        /// </summary>
        public void UseRemoteExchange(ushort self, ushort agent)
        {
            Manager.SelfAddress = self;
            Task.AgentAddress = agent;
            Task.UseAddress = true;
            Task.ChannelsInfo = new CHANNELSINFO(new CHANNELSINFO.CHANNELS_MASK(0), "");
            RETRANSLATIONINFO retr_info = new RETRANSLATIONINFO(RetranslationType.Sequence);
            retr_info.AddRetrAddr((ushort)2);
            retr_info.AddRetrAddr((ushort)3);
            Task.RetranslationInfo = retr_info;
        }

        // As Form1.StartWork: the link first, then the gateway for remote exchange, then the task.
        public bool Start(ConsoleDevice device)
        {
            // A failed attach returns false before the gateway or the task is touched, so nothing
            // needs undoing.
            if (!device.Attach(Channel))
                return false;
            if (Task.UseAddress)
                Gateway.EnableChannels(CALLARIO.Channel.Mask.COM1, MultichannelGatewayService.ServType.MASTER);
            return Task.Start();
        }

        public void Stop(ConsoleDevice device)
        {
            // Runs in the reverse of Start's order. DisableChannels is called even when Start left
            // the gateway disabled in direct mode.
            Task.Stop();
            Gateway.DisableChannels(CALLARIO.Channel.Mask.COM1);
            device.Detach(Channel);
        }
    }
}
