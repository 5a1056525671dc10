/*
 * Runs a polled request and reply exchange with an external console over a packet channel, on a
 * background thread. Callers queue key presses with SendKey and start the loop with Start. The
 * worker sends a connect check, optionally turns on factory rights, and then repeatedly either
 * sends all queued keys or asks for a display refresh, raising RefreshDisplayEvent with the
 * returned symbols and attribute bits. ReceivePacketHandler stores each accepted reply in
 * answer_packet and sets pack_rec_flag, which the worker waits on together with exit_flag.
 * Requests are spaced at least Period milliseconds apart, measured from a marker saved after each
 * send.
 */
using System;
using System.Threading;

namespace CALLARIO
{
    // ------------------------------------------------------------------------
    public sealed class ExternalConsoleTask : Task, ITarget
    {
        /// <summary>
        /// One queued key press: the code and symbol bytes that Op_WorkExchange writes as a pair
        /// into a KEY_SEND request.
        /// </summary>
        private struct KeyCode
        {
            public byte code;
            public byte symbol;

            public KeyCode(byte code_, byte symbol_)
            {
                code = code_;
                symbol = symbol_;
            }
        }

        // ---------------------------------------------------------------------
        public struct KEY_CODE
        {
            /// <summary>
            /// Key code bytes a caller can pass as the code argument of SendKey; the task forwards
            /// the byte unchanged.
            /// </summary>
            public const byte CHAR = 0x00;
            public const byte KEY_1 = 0x03;
            public const byte KEY_2 = 0x08;
            public const byte KEY_3 = 0x0D;
            public const byte KEY_4 = 0x02;
            public const byte KEY_5 = 0x07;
            public const byte KEY_6 = 0x0C;
            public const byte KEY_7 = 0x01;
            public const byte KEY_8 = 0x06;
            public const byte KEY_9 = 0x0B;
            public const byte KEY_0 = 0x04;
            public const byte KEY_DOT = 0x0E;
            public const byte KEY_PLUS = 0x12;
            public const byte KEY_MINUS = 0x13;
            public const byte KEY_UP = 0x09;
            public const byte KEY_DOWN = 0x0A;
            public const byte KEY_LEFT = 0x05;
            public const byte KEY_RIGHT = 0x0F;
            public const byte KEY_ENTER = 0x14;
            public const byte KEY_CANCEL = 0x11;
            public const byte KEY_REG = 0x40;
            public const byte KEY_A = 0x43;
            public const byte KEY_B = 0x48;
            public const byte KEY_C = 0x4D;
            public const byte KEY_D = 0x42;
            public const byte KEY_E = 0x47;
            public const byte KEY_F = 0x4C;
            public const byte KEY_PERCENT = 0x41;
            public const byte KEY_HASH = 0x46;
            public const byte KEY_AT = 0x4B;
            public const byte KEY_DELETE = 0x44;
            public const byte KEY_COMMA = 0x4E;
            public const byte KEY_ASTERISK = 0x52;
            public const byte KEY_BACKSPACE = 0x53;
            public const byte KEY_PAGE_UP = 0x49;
            public const byte KEY_PAGE_DOWN = 0x4A;
            public const byte KEY_HOME = 0x45;
            public const byte KEY_END = 0x4F;
            public const byte KEY_REG_ENTER = 0x54;
            public const byte KEY_RESET = 0x51;
        }

        // ---------------------------------------------------------------------
        public const int DefaultExchangePeriod = 100;

        /// <summary>
        /// One hour in milliseconds, the range of CurrentTime, which restarts at zero every hour;
        /// GetSleepTime uses it to measure elapsed time across that restart.
        /// </summary>
        private const int MaxTime = 60 * 60 * 1000;
        /// <summary>
        /// Marker meaning no request has been sent yet, so GetSleepTime returns zero and the first
        /// request goes out without delay.
        /// </summary>
        private const int FirstTime = -1;

        /// <summary>
        /// Target channel for every outgoing packet; the filter's ChannelFrom mask is built from
        /// the value given to the constructor.
        /// </summary>
        private Channel.Index channel;

        /// <summary>
        /// When set, the worker requests factory rights after each successful connect check and
        /// sends a rights-off command when it ends.
        /// </summary>
        private bool factory;
        /// <summary>
        /// Chooses between packets with two 2-byte addresses (self and agent) and unaddressed
        /// packets, and switches the filter's address mode to match.
        /// </summary>
        private bool use_address;
        private Address self_address;
        private Address agent_address;

        private CHANNELSINFO channels_info;
        private RETRANSLATIONINFO retranslation_info;

        /// <summary>
        /// Minimum spacing in milliseconds between requests; writing the field directly leaves
        /// WorkTimeout and ConnectTimeout unchanged, unlike ExchangePeriod.
        /// </summary>
        public int Period = DefaultExchangePeriod;
        /// <summary>
        /// Reply wait for work exchanges and the rights request; ExchangePeriod keeps it at least
        /// 1000 ms.
        /// </summary>
        private int WorkTimeout = 1000;
        private int ConnectTimeout = 1000;

        /// <summary>
        /// CurrentTime value taken just after the last successful send, or FirstTime.
        /// </summary>
        private int LastTime = FirstTime;

        /// <summary>
        /// Filled by SendKey on caller threads and drained by the worker in Op_WorkExchange.
        /// </summary>
        private Lib.QueueHandle<KeyCode> key_buff;

        private Thread WorkThread;

        /// <summary>
        /// Last link state reported through ConnectingEvent; a check first reports false if the
        /// link was up, then true on a valid answer.
        /// </summary>
        private bool connecting;
        /// <summary>
        /// Manual reset, so once Stop sets it every later wait and Op_Sleep sees it until
        /// StartThread resets it.
        /// </summary>
        private ManualResetEvent exit_flag;
        /// <summary>
        /// Auto reset, and reset before each send, so a reply left over from an earlier request
        /// does not end the next wait.
        /// </summary>
        private AutoResetEvent pack_rec_flag;

        /// <summary>
        /// Latest accepted reply, written on the receiving thread and read by the worker after
        /// pack_rec_flag fires.
        /// </summary>
        private Packet answer_packet;

        // ------------------------------------------------------------------------
        public delegate void ConnectingDelegate(bool connect);
        /// <summary>
        /// Raised on the worker thread with the new link state.
        /// </summary>
        public event ConnectingDelegate ConnectingEvent;

        // ------------------------------------------------------------------------
        public delegate void RefreshDisplayDelegate(int symb_size_, byte[] symb_arr, byte[] attr_arr);
        /// <summary>
        /// Raised on the worker thread; attr_arr carries one bit per symbol, rounded up to whole
        /// bytes.
        /// </summary>
        public event RefreshDisplayDelegate RefreshDisplayEvent;

        // ------------------------------------------------------------------------
        private static readonly byte[] PASS_RIGHTS_STR = new byte[] { 0x50, 0x41, 0x53, 0x53, 0x57, 0x4F, 0x52, 0x44 };

        // ------------------------------------------------------------------------
        public ExternalConsoleTask(Channel.Index channel_, bool factory_)
            : base(new Filter[1])
        {
            use_address = false;
            factory = factory_;

            // Queue of key presses pending for the next work exchange.
            key_buff = new Lib.QueueHandle<KeyCode>(10);
            channel = channel_;

            exit_flag = new ManualResetEvent(false);
            pack_rec_flag = new AutoResetEvent(false);

            // Single filter: accepts packets from the work channel carrying net, transport and
            // application layers, sent to port 130 from port 131, which mirrors the ports of
            // CreateCmdPacket so only the console's replies match.
            FilterArray[0] = new Filter();
            FilterArray[0].ChannelFrom = Channel.Mask.GetFromIndex(channel);

            FilterArray[0].UseNetProtocol = FTYPE.ONLY;
            FilterArray[0].UseTransportProtocol = FTYPE.ONLY;
            FilterArray[0].UseApplicationLevel = FTYPE.ONLY;
            // Address checks stay off until UseAddress is set true.
            FilterArray[0].UseAddresses = FTYPE.EXCEPT;

            // Once addresses are used, the packet must be for our address or a used group and must
            // not come from our own address.
            FilterArray[0].ForOurAddress = FTYPE.ONLY;
            FilterArray[0].ForUsedGroups = FTYPE.ONLY;
            FilterArray[0].FromOurAddress = FTYPE.EXCEPT;

            FilterArray[0].ForSelectedPort = FTYPE.ONLY;
            FilterArray[0].FromSelectedPort = FTYPE.ONLY;
            FilterArray[0].PortTo = 130;
            FilterArray[0].PortFrom = 131;
        }

        // ------------------------------------------------------------------------
        public ExternalConsoleTask(Channel.Index channel_)
            : this(channel_, false)
        {
        }

        // ------------------------------------------------------------------------
        ~ExternalConsoleTask()
        {
            // Stops the worker before closing the wait handles it may still be waiting on.
            StopThread();

            exit_flag.Close();
            pack_rec_flag.Close();
        }

        public bool SendKey(byte code, byte symbol)
        {
            // Returns what the queue's Enqueue reports; the key goes out with the next work
            // exchange, not at once.
            return key_buff.Enqueue(new KeyCode(code, symbol));
        }

        public bool SendKey(byte code, byte symbol, int timeout)
        {
            return key_buff.Enqueue(new KeyCode(code, symbol), timeout);
        }

        public int ExchangePeriod
        {
            get { return Period; }

            set
            {
                Period = value;
                // Reply timeouts follow the period but never fall below 1000 ms: a period of 250
                // gives 1000, a period of 2500 gives 2500.
                WorkTimeout = (Period > 1000) ? Period : 1000;
                ConnectTimeout = WorkTimeout;
            }
        }

        public Channel.Index WorkChannel
        {
            get { return channel; }
            set { channel = value; }
        }

        public bool Factory
        {
            get { return factory; }
            set { factory = value; }
        }

        public bool UseAddress
        {
            get { return use_address; }
            set
            {
                use_address = value;
                // Keeps the filter in step with the packet format CreateCmdPacket will use.
                FilterArray[0].UseAddresses = use_address ? FTYPE.ONLY : FTYPE.EXCEPT;
            }
        }

        public Address SelfAddress
        {
            get { return self_address; }
        }

        public Address AgentAddress
        {
            get { return agent_address; }
            set { agent_address = value; }
        }

        public CHANNELSINFO ChannelsInfo
        {
            get { return channels_info; }
            set { channels_info = value; }
        }

        public RETRANSLATIONINFO RetranslationInfo
        {
            get { return retranslation_info; }
            set { retranslation_info = value; }
        }

        public bool Start()
        {
            // Drops keys queued while the task was stopped.
            key_buff.Clear();
            return StartThread();
        }

        public void Stop()
        {
            StopThread();
        }

        public bool Worked
        {
            get { return CheckThread(); }
        }

        void ITarget.ChangeOurAddress(Address our_address)
        {
            // The filter must learn the new address too, or addressed replies would stop matching
            // the for-our-address rule.
            self_address = our_address;
            FilterArray[0].OurAddress = self_address;
        }

        protected override void ReceivePacketHandler(Packet packet, int flt)
        {
            switch (flt)
            {
                case 0:
                    // Accepts a reply when it is unaddressed, or when it carries two addresses and
                    // its source equals the agent address in the low 16 bits; packets with any
                    // other address count are ignored.
                    if ((packet.AddressSize == 0) ||
                        (packet.AddressesCount == 0) ||
                        ((packet.AddressesCount == 2) && ((ushort)packet.AddressFrom == (ushort)agent_address)))
                    {
                        // The packet is stored before the flag is set so the woken worker reads
                        // this reply.
                        answer_packet = packet;
                        pack_rec_flag.Set();
                    }
                    break;
            }
        }

        private Packet CreateCmdPacket(byte[] arr)
        {
            Packet packet = new Packet();

            packet.UseNetProtocol = true;

            if (use_address)
            {
                // Addressed form: two 2-byte addresses, from self to agent.
                packet.AddressesCount = 2;
                packet.AddressSize = 2;
                packet.AddressFrom = self_address;
                packet.AddressTo = agent_address;
            }
            else
            {
                packet.AddressesCount = 0;
                packet.AddressSize = 0;
            }

            packet.UseTransportProtocol = true;

            packet.PortsCount = 2;
            packet.PortSize = 1;
            // Sends from port 130 to 131; the console's reply is expected from 131 to 130, as the
            // filter requires.
            packet.PortFrom = 130;
            packet.PortTo = 131;

            packet.Data = arr;

            // Channel and retranslation settings are attached only when set.
            if (channels_info != null)
            {
                packet.Attributes.Add(ChannelService.AttributeName, channels_info);
            }

            if (retranslation_info != null)
            {
                packet.Attributes.Add(RetransService.AttributeName, retranslation_info);
            }

            packet.ChannelTo = channel;
            return packet;
        }

        private int CurrentTime
        {
            get
            {
                DateTime now = DateTime.Now;
                // Milliseconds within the current hour, 0 to 3,599,999; at 12:34:56.789 this is
                // 789 + 56,000 + 2,040,000 = 2,096,789.
                return now.Millisecond + now.Second * 1000 + now.Minute * 60 * 1000;
            }
        }

        private void ClearTimeMarker()
        {
            LastTime = FirstTime;
        }

        private void SaveTimeMarker()
        {
            LastTime = CurrentTime;
        }

        private int GetSleepTime(int period)
        {
            int Time;
            int ResidualTime;

            if (LastTime == FirstTime)
            {
                return 0;
            }

            Time = CurrentTime;
            // Handles the hourly restart: with LastTime 3,599,900 and Time 50, elapsed is
            // 3,600,000 − 3,599,900 + 50 = 150.
            ResidualTime = (Time >= LastTime) ? Time - LastTime : MaxTime - LastTime + Time;

            // Sleeps only for what remains of the period: with period 100, 40 ms elapsed gives 60;
            // 150 ms elapsed gives 0.
            return (period <= ResidualTime) ? 0 : period - ResidualTime;
        }

        // ------------------------------------------------------------------------
        private bool Op_Sleep(int timeout)
        {
            // True when the timeout ran out, false as soon as exit_flag is set; with zero it just
            // polls for exit.
            return !exit_flag.WaitOne(timeout, true);
        }

        // ------------------------------------------------------------------------
        private bool Op_CheckConnect()
        {
            // Any earlier link is reported lost before checking again, so an unanswered check
            // leaves listeners seeing false.
            if (connecting)
            {
                connecting = false;

                if (ConnectingEvent != null)
                {
                    ConnectingEvent(connecting);
                }
            }

            if (Op_Sleep(GetSleepTime(Period)))
            {
                pack_rec_flag.Reset();

                if (SendPacket(CreateCmdPacket(new byte[] { (byte)Command.CHECK_CONNECT })))
                {
                    // The marker moves only on a successful send, so a failed send does not delay
                    // the next attempt.
                    SaveTimeMarker();

                    // Index 0 means exit was requested and 1 means a reply arrived; both, like a
                    // timeout, end the check with false unless the reply is valid.
                    switch (WaitHandle.WaitAny(new WaitHandle[] { exit_flag, pack_rec_flag }, ConnectTimeout, true))
                    {
                        default:
                        case WaitHandle.WaitTimeout: break;
                        case 0: break;

                        case 1:
                            {
                                Packet packet = answer_packet;

                                if (packet != null)
                                {
                                    byte[] data = packet.Data;

                                    if ((data != null) && (data.Length == 2))
                                    {
                                        Command cmd = (Command)data[0];
                                        Result res = (Result)data[1];

                                        // A valid answer is exactly two bytes: the answer code of
                                        // CHECK_CONNECT followed by OK.
                                        if (((byte)cmd == (byte)(Command.CHECK_CONNECT.Answer)) && ((byte)res == (byte)(Result.OK)))
                                        {
                                            connecting = true;

                                            if (ConnectingEvent != null)
                                            {
                                                ConnectingEvent(connecting);
                                            }
                                            return true;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return false;
        }

        // ------------------------------------------------------------------------
        private bool Op_WorkExchange()
        {
            byte[] arr;
            Command cmd;

            // Only keys present now are sent; keys queued later wait for the next exchange.
            int key_code_count = key_buff.Count;

            if (key_code_count > 0)
            {
                cmd = ExtConsoleCommand.KEY_SEND;

                // Layout is command, count, then code/symbol pairs: three keys give 2 + 3 × 2 = 8
                // bytes.
                arr = new byte[2 + key_code_count * 2];
                arr[0] = (byte)cmd;
                arr[1] = (byte)key_code_count;

                for (int i = 0; i < key_code_count; i++)
                {
                    KeyCode key_code = key_buff.Dequeue();

                    arr[2 + i * 2 + 0] = key_code.code;
                    arr[2 + i * 2 + 1] = key_code.symbol;
                }
            }
            else
            {
                // With no keys pending, the exchange just asks for the current display.
                cmd = ExtConsoleCommand.REFRESH_DISPLAY;
                arr = new byte[] { (byte)cmd };
            }

            if (Op_Sleep(GetSleepTime(Period)))
            {
                pack_rec_flag.Reset();

                if (SendPacket(CreateCmdPacket(arr)))
                {
                    SaveTimeMarker();

                    switch (WaitHandle.WaitAny(new WaitHandle[] { exit_flag, pack_rec_flag }, WorkTimeout, true))
                    {
                        default:
                        case WaitHandle.WaitTimeout: break;
                        case 0: break;

                        case 1:
                            {
                                Packet packet = answer_packet;

                                if (packet != null)
                                {
                                    byte[] data = packet.Data;

                                    if ((data != null) && (data.Length >= 3))
                                    {
                                        Command answer_cmd = (Command)data[0];
                                        Result res = (Result)data[1];

                                        // The reply must carry the answer code of whichever
                                        // command was sent, with OK.
                                        if (((byte)answer_cmd == (byte)(cmd.Answer)) && ((byte)res == (byte)(Result.OK)))
                                        {
                                            int symb_size = data[2];
                                            // One attribute bit per symbol, rounded up: 80 symbols
                                            // need 10 bytes, 81 need 11.
                                            int attr_size = (symb_size + 7) / 8;

                                            // A reply whose length does not match is still counted
                                            // as success, but no display event is raised.
                                            if (data.Length == (3 + symb_size + attr_size))
                                            {
                                                byte[] symb_arr = new byte[symb_size];
                                                Array.Copy(data, 3, symb_arr, 0, symb_size);

                                                byte[] attr_arr = new byte[attr_size];
                                                Array.Copy(data, 3 + symb_size, attr_arr, 0, attr_size);

                                                if (RefreshDisplayEvent != null)
                                                {
                                                    RefreshDisplayEvent(symb_size, symb_arr, attr_arr);
                                                }
                                            }

                                            return true;
                                        }
                                    }
                                }
                            }
                            break;
                    }
                }
            }

            return false;
        }

        // ------------------------------------------------------------------------
        private bool Op_RightsOn()
        {
            // Without factory mode there is nothing to request and the step succeeds.
            if (factory)
            {
                byte[] ReqData = new byte[1 + PASS_RIGHTS_STR.Length];

                ReqData[0] = (byte)ExtConsoleCommand.FACTORY_RIGHTS_ON;

                Array.Copy(PASS_RIGHTS_STR, 0, ReqData, 1, PASS_RIGHTS_STR.Length);

                if (Op_Sleep(GetSleepTime(Period)))
                {
                    pack_rec_flag.Reset();

                    if (SendPacket(CreateCmdPacket(ReqData)))
                    {
                        SaveTimeMarker();

                        switch (WaitHandle.WaitAny(new WaitHandle[] { exit_flag, pack_rec_flag }, WorkTimeout, true))
                        {
                            default:
                            case WaitHandle.WaitTimeout:
                                // A timeout counts as success so the exchange loop starts anyway;
                                // only an exit request or a wrong reply returns false.
                                return true;

                            case 0:
                                break;

                            case 1:
                                {
                                    Packet packet = answer_packet;

                                    if (packet != null)
                                    {
                                        byte[] data = packet.Data;

                                        if ((data != null) && (data.Length == 2))
                                        {
                                            Command cmd = (Command)data[0];

                                            // Only the command byte is checked here; the second
                                            // byte is not read.
                                            if ((byte)cmd == (byte)(ExtConsoleCommand.FACTORY_RIGHTS_ON.Answer))
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }

                return false;
            }

            return true;
        }

        // ------------------------------------------------------------------------
        private void Op_RightsOff()
        {
            if (factory)
            {
                // Sent without waiting for a reply, since this runs as the worker ends.
                pack_rec_flag.Reset();
                SendPacket(CreateCmdPacket(new byte[] { (byte)ExtConsoleCommand.FACTORY_RIGHTS_OFF }));
            }
        }

        // ------------------------------------------------------------------------
        private void ThreadProcedure()
        {
            try
            {
                // Each run starts with no marker, so its first request is not delayed.
                ClearTimeMarker();

                // Starts as true so the first Op_CheckConnect raises a false event before the link
                // is confirmed.
                connecting = true;

                // Outer loop: connect, get rights, then exchange until something fails, and start
                // over, until exit_flag is set.
                while (Op_Sleep(0))
                {
                    if (Op_CheckConnect())
                    {
                        // When rights are not granted, the loop returns to the connect check.
                        if (!Op_RightsOn())
                        {
                            continue;
                        }

                        // Any failed exchange drops back to the connect check, which reports the
                        // link as lost.
                        do
                        {
                        } while (Op_Sleep(0) && Op_WorkExchange());
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // поток был прерван изнутри
            }
            catch (ThreadStateException)
            {
                // помилка роботи з потоком
            }
            catch (Exception) // любая другая ошибка
            {
            }
            finally
            {
                // Runs on every way out of the worker, including abort, so factory rights are
                // turned off.
                Op_RightsOff();
            }
        }

        // ------------------------------------------------------------------------
        private bool StartThread()
        {
            // Must be cleared first, or a flag left set by the last Stop would end the new worker
            // at once.
            exit_flag.Reset();

            try
            {
                WorkThread = new Thread(new ThreadStart(ThreadProcedure));
                WorkThread.Start();
            }
            catch (Exception) // другие непредвиденные ошибки
            {
                // Clears any half-started thread so Worked reports false.
                StopThread();
                return false;
            }

            return true;
        }
        // ------------------------------------------------------------------------
        private void StopThread()
        {
            if (WorkThread != null)
            {
                try
                {
                    // Setting the flag ends the worker's waits promptly, so a normal stop finishes
                    // within the 3 second join.
                    exit_flag.Set();

                    WorkThread.Join(3000);

                    if (WorkThread.IsAlive)
                    {
                        // Fallback when the worker has not ended in time; the abort lands in the
                        // worker's ThreadAbortException handler and its finally block.
                        WorkThread.Abort();
                        WorkThread.Join();
                    }
                }
                catch (Exception) // если что-то идет не так
                {
                }
                finally
                {
                    // Cleared in every case so a later Start creates a fresh thread.
                    WorkThread = null;
                }
            }
        }

        // ------------------------------------------------------------------------
        private bool CheckThread()
        {
            // A thread that has ended by itself counts as not working even though WorkThread is
            // still set.
            return WorkThread != null && WorkThread.IsAlive;
        }

    }
    // ------------------------------------------------------------------------
}
