// Stand-in for the console device at the far end of the serial line; it is not the real device.
// Mono's SerialPort makes no link here, so the device's ComChannel runs in ComChannel's own test
// mode and Attach hands frames between it and the console's ComChannel. The device is built on
// the project's own CALLARIO classes: a Manager, a ComChannel on COM1, the gateway (COM1 as
// SLAVE), the channels and retransmission services, and a task that answers the requests of
// ExternalConsoleTask with a 16 by 2 screen in Windows-1251, computed from the keys it is sent.
using CALLARIO;
using KEY = CALLARIO.ExternalConsoleTask.KEY_CODE;

namespace Stubs
{
    /// <summary>
    /// Стек устройства-консоли с собственным адресом.
    /// </summary>
    public sealed class ConsoleDevice
    {
        public readonly Manager Manager = new Manager();
        public readonly ComChannel Channel = new ComChannel(CALLARIO.Channel.Index.COM1, "COM1");
        public readonly MultichannelGatewayService Gateway = new MultichannelGatewayService();
        public readonly ChannelService ChannelService = new ChannelService();
        public readonly RetransService RetransService = new RetransService();
        public readonly ConsoleDeviceTask Task = new ConsoleDeviceTask();

        public ConsoleDevice(Address address)
        {
            Manager.Add(Channel);
            Manager.Add(Gateway);
            Manager.Add(ChannelService);
            Manager.Add(RetransService);
            Manager.Add(Task);
            Manager.SelfAddress = address;
            Gateway.EnableChannels(CALLARIO.Channel.Mask.COM1, MultichannelGatewayService.ServType.SLAVE);
        }

        /// <summary>
        /// Соединяет канал устройства с каналом консоли в тестовом режиме:
        /// кадр, переданный одним каналом, принимает другой.
        /// </summary>
        public bool Attach(ComChannel console)
        {
            console.TestPortTrnEvent += delegate(byte[] frame) { Channel.TestPortRec(frame); return null; };
            Channel.TestPortTrnEvent += delegate(byte[] frame) { console.TestPortRec(frame); return null; };
            return Channel.TestConnect() && console.TestConnect();
        }

        public void Detach(ComChannel console)
        {
            console.TestDisconnect();
            Channel.TestDisconnect();
        }
    }

    /// <summary>
    /// Задача устройства: отвечает на запросы консоли (порт 130 -> порт 131).
    /// </summary>
    public sealed class ConsoleDeviceTask : Task, ITarget
    {
        public const int Width = 16;
        public const int Height = 2;
        private const byte Space = 0x20;

        private readonly byte[] screen = new byte[Width * Height];
        private int cursor;

        public ConsoleDeviceTask()
            : base(new Filter[1])
        {
            FilterArray[0] = new Filter();
            FilterArray[0].UseNetProtocol = FTYPE.ONLY;
            FilterArray[0].UseTransportProtocol = FTYPE.ONLY;
            FilterArray[0].UseApplicationLevel = FTYPE.ONLY;
            FilterArray[0].ForOurAddress = FTYPE.ONLY;
            FilterArray[0].ForSelectedPort = FTYPE.ONLY;
            FilterArray[0].FromSelectedPort = FTYPE.ONLY;
            FilterArray[0].PortTo = (ushort)131;
            FilterArray[0].PortFrom = (ushort)130;
            Clear();
        }

        void ITarget.ChangeOurAddress(Address our_address)
        {
            FilterArray[0].OurAddress = our_address;
        }

        protected override void ReceivePacketHandler(Packet packet, int flt)
        {
            byte[] request = packet.Data;
            Command cmd = (Command)request[0];
            byte[] answer;

            if ((byte)cmd == (byte)Command.CHECK_CONNECT || (byte)cmd == (byte)ExtConsoleCommand.FACTORY_RIGHTS_ON)
            {
                answer = new byte[] { (byte)cmd.Answer, (byte)Result.OK };
            }
            else if ((byte)cmd == (byte)ExtConsoleCommand.KEY_SEND || (byte)cmd == (byte)ExtConsoleCommand.REFRESH_DISPLAY)
            {
                int count = ((byte)cmd == (byte)ExtConsoleCommand.KEY_SEND) ? request[1] : 0;
                for (int i = 0; i < count && 3 + i * 2 < request.Length; i++)
                {
                    PressKey(request[2 + i * 2], request[3 + i * 2]);
                }
                answer = ScreenAnswer(cmd);
            }
            else
            {
                return;
            }

            Packet reply = MakeAnswerPacket(packet);
            if (reply != null)
            {
                reply.Data = answer;
                SendPacket(reply);
            }
        }

        private void Clear()
        {
            for (int i = 0; i < screen.Length; i++)
                screen[i] = Space;
            cursor = 0;
        }

        private void PressKey(byte code, byte symbol)
        {
            switch (code)
            {
                case KEY.KEY_BACKSPACE:
                    if (cursor > 0)
                        screen[--cursor] = Space;
                    break;

                case KEY.KEY_CANCEL:
                    Clear();
                    break;

                case KEY.CHAR:
                case KEY.KEY_0: case KEY.KEY_1: case KEY.KEY_2: case KEY.KEY_3: case KEY.KEY_4:
                case KEY.KEY_5: case KEY.KEY_6: case KEY.KEY_7: case KEY.KEY_8: case KEY.KEY_9:
                case KEY.KEY_A: case KEY.KEY_B: case KEY.KEY_C: case KEY.KEY_D: case KEY.KEY_E: case KEY.KEY_F:
                case KEY.KEY_DOT: case KEY.KEY_COMMA: case KEY.KEY_PLUS: case KEY.KEY_MINUS:
                case KEY.KEY_PERCENT: case KEY.KEY_HASH: case KEY.KEY_AT: case KEY.KEY_ASTERISK:
                    if (cursor < screen.Length)
                        screen[cursor++] = symbol;
                    break;
            }
        }

        //код ответа, OK, число знаков, знаки, по биту атрибута на знак (курсор)
        private byte[] ScreenAnswer(Command cmd)
        {
            int attr_size = (screen.Length + 7) / 8;
            byte[] answer = new byte[3 + screen.Length + attr_size];
            answer[0] = (byte)cmd.Answer;
            answer[1] = (byte)Result.OK;
            answer[2] = (byte)screen.Length;
            screen.CopyTo(answer, 3);
            if (cursor < screen.Length)
                answer[3 + screen.Length + cursor / 8] = (byte)(1 << (cursor % 8));
            return answer;
        }
    }
}
