using System;
using System.Threading;
using Lib;

namespace CALLARIO
{
    /// <summary>
    /// Cетевой сервис на основе шлюза
    /// </summary>
    public sealed class MultichannelGatewayService : NetService, ITarget
    {
        /// <summary>
        /// Тип сервиса
        /// </summary>
        public enum ServType
        {
            MASTER,  //Для внешнего рабочего устройства
            SLAVE    //Для устройства с нерегулярной передачей информации
        }

        /// <summary>
        /// Внутренний класс GateWayService
        /// </summary>
        private abstract class GatewayService
        {
            public abstract void Close();
            public abstract void ReceiveUpServiceHandler(Packet packet);
            public abstract void ReceiveUpPacketHandler();
            public abstract void ReceiveDownPacketHandler(Packet packet);
        }

        /// <summary>
        /// Идентификатор сетевого сервиса шлюза в списке сетевых сервисов пакета
        /// </summary>
        private const byte GatewayServiceId = (byte)NET_SERVICE_ID.GATEWAY;

        /// <summary>
        /// Маска каналов обрабатываемых сервисом
        /// </summary>
        private Channel.Mask channel_mask;

        /// <summary>
        /// Массив с объектами MasterGatewayService
        /// Объекты расположены в соотвествии с номером интерфейса
        /// </summary>
        private GatewayService[] Agent;

        /// <summary>
        /// Конструктор сетевого сервиса
        /// По умолчанию Work-time фильтр выключен
        /// Конфигурация фильтров разделителей в конструкторе
        /// </summary>
        public MultichannelGatewayService() : base(false, new Filter[2], new Filter[1])//Создаем 2 UP-фильтра, 1 DOWN-фильтр
        {
            // The mask starts empty, so until EnableChannels is called the filters match no
            // channel and no agents exist.
            channel_mask = Channel.Mask.NONE;
            // Slot k holds the agent for channel index k+1; channels 1 to 4 are the only ones ever
            // served.
            Agent = new GatewayService[4];

            //Inptut-фильтр
            //Выделение входящих пакетов со служебной информацией или сетевых сообщений из пакетов и их передача во внутренний объект
            //Введен для того, чтобы пакеты со служебной информацией или сетевыми сообщениями в сервис не попадали
            UpFilterArray[0] = new Filter();

            // Every filter reads channel_mask at assignment time, so each change to the mask must
            // be copied into all three filters again, as EnableChannels and DisableChannels do.
            UpFilterArray[0].ChannelFrom = channel_mask;				     //Обрабатываемые входные каналы

            UpFilterArray[0].UseNetProtocol = FTYPE.ONLY;					 //обязательное наличие сетевого протокола
            UpFilterArray[0].UseTransportProtocol = FTYPE.EXCEPT;			 //отсутствие транспортного протокола
            UpFilterArray[0].UseApplicationLevel = FTYPE.EXCEPT;			 //отсутствие прикладного уровня

            UpFilterArray[0].ForOurAddress = FTYPE.ONLY;					 //адрес назначения - собственный
            UpFilterArray[0].FromOurAddress = FTYPE.EXCEPT;					 //адрес источника не является собственным адресом
            UpFilterArray[0].ForUsedGroups = FTYPE.EXCEPT;					 //адрес назначения не из принадлежащих нам групп

            // Zero is only a placeholder; ChangeOurAddress replaces it, and until then packets
            // addressed to the station itself will not match this filter.
            UpFilterArray[0].OurAddress = (ushort)0;				 //собственный адрес, устанавливается впоследствии

            // Filter 0 takes only gateway service packets for this station, so they reach the
            // agent and are consumed instead of passing on as ordinary traffic.
            UpFilterArray[0].UseSelectedNetService = FTYPE.ONLY;			 //обязательное наличие выделенного сетевого сервиса
            UpFilterArray[0].NetService = NET_SERVICE_ID.GATEWAY;  //идентификаторам сетевых сервисов

            // Output-фильтр передачи пакета выбранного типа
            UpFilterArray[1] = new Filter();

            UpFilterArray[1].ChannelFrom = channel_mask;					 //обрабатываемые входные каналы

            UpFilterArray[1].UseNetProtocol = FTYPE.ONLY;					 //обязательное наличие сетевого протокола
            UpFilterArray[1].UseAddresses = FTYPE.ONLY;						 //обязательное наличие адресов

            // Filter 1 takes addressed packets that carry no gateway service; the packet itself is
            // left in the flow and the agent only receives a signal that it arrived.
            UpFilterArray[1].UseSelectedNetService = FTYPE.EXCEPT;			 //присутствие выделенной сетевой услуги
            UpFilterArray[1].NetService = NET_SERVICE_ID.GATEWAY;  //идентификаторам сетевых сервисов

            //Down-фильтр передачи пакета выбранного типа
            DownFilterArray[0] = new Filter();

            // The down filter picks any addressed outgoing packet bound for an enabled channel, so
            // every such packet is diverted to that channel's agent.
            DownFilterArray[0].ChannelTo = channel_mask;					 //обрабатываемые выходные каналы

            DownFilterArray[0].UseNetProtocol = FTYPE.ONLY;					 //обязательное наличие сетевого протокола
            DownFilterArray[0].UseAddresses = FTYPE.ONLY;					 //обязательное наличие адресов
        }

        /// <summary>
        /// Деструктор сетевого сервиса
        /// </summary>
        ~MultichannelGatewayService()
        {
        }

        //Включает праметры каналов
        /// <summary>
        /// Включает указанные в маске каналы обрабатываемые сервисом в режиме MASTER или изменяет параметры ранее включенных каналов указаных в маске
        /// Режим работы каналов определяется значением ch_mask
        /// </summary>
        /// <param name="ch_mask">Включаемы каналы</param>
        public void EnableChannels(Channel.Mask ch_mask)
        {
            //Все ранее включеные каналы останутся работать в тех режимах в которых ранее были включены
            EnableChannels(ch_mask, ServType.MASTER);
        }

        /// <summary>
        /// Включает указанные в маске каналы обрабатываемые сервисом в указанном режиме или 
        /// изменяет параметры ранее включенных каналов указаных в маске
        /// </summary>
        /// <param name="ch_mask">Включаемы каналы</param>
        /// <param name="serv_type">Режим работы включаемых каналов</param>
        public void EnableChannels(Channel.Mask ch_mask, ServType serv_type)
        {
            // Channels are only added, never replaced, so previously enabled channels keep
            // working.
            channel_mask.Add(ch_mask);

            UpFilterArray[0].ChannelFrom = channel_mask;	//обрабатываемые входные каналы
            UpFilterArray[1].ChannelFrom = channel_mask;	//обрабатываемые входные каналы
            DownFilterArray[0].ChannelTo = channel_mask;	//обрабатываемые выходные каналы

            //Создаем объекты GatewayService для включаемых каналов
            for (byte i = 1; i < 5; i++)
            {
                int index = i - 1;
                // An existing agent is kept as is, so calling again with a different serv_type
                // does not change the mode of a channel that is already enabled.
                if (ch_mask.IsContainIndex(i) && Agent[index] == null)
                {
                    if (serv_type == ServType.MASTER)
                    {
                        Agent[index] = new MasterGatewayService(this, i);
                    }
                    else
                    {
                        Agent[index] = new SlaveGatewayService(this, i);
                    }
                }
            }
        }

        /// <summary>
        /// Выключает указанные в маске каналы обрабатываемые сервисом
        /// </summary>
        /// <param name="ch_mask">Отключаемые каналы</param>
        public void DisableChannels(Channel.Mask ch_mask)
        {
            // The mask is narrowed before the agents are closed, so the filters stop routing to a
            // channel before its agent goes away.
            channel_mask.Sub(ch_mask);

            UpFilterArray[0].ChannelFrom = channel_mask;	//обрабатываемые входные каналы
            UpFilterArray[1].ChannelFrom = channel_mask;	//обрабатываемые входные каналы
            DownFilterArray[0].ChannelTo = channel_mask;	//обрабатываемые выходные каналы

            //Удаляем объекты GatewayService для отключаемых каналов
            for (byte i = 1; i < 5; i++)
            {
                int index = i - 1;
                if (ch_mask.IsContainIndex(i) && Agent[index] != null)
                {
                    // Close on a master agent stops its worker thread, which may block for up to
                    // three seconds.
                    Agent[index].Close();
                    Agent[index] = null;
                }
            }
        }

        /// <summary>
        /// Возвращает маску включенных каналов
        /// </summary>
        /// <returns>Маска включенных каналов</returns>
        public Channel.Mask GetChannels()
        {
            return channel_mask;
        }

        /// <summary>
        /// Обработчик пакетов посылаемых сервисом
        /// </summary>
        /// <param name="packet">Указатель на пакет</param>
        /// <param name="flt">Значение флага сработавшего фильтра</param>
        protected override void ReceiveUpPacketHandler(ref Packet packet, int flt)
        {
            // The flt value is the index of the filter that matched inside UpFilterArray.
            switch (flt)
            {
                //Фильтр входных пакетов
                case 0:
                    //Получены пакеты со служебной информацией
                    //Определяем какие каналы сработали
                    byte channel_index = packet.ChannelFrom;
                    // Channel index 0 or anything above 4 gives no valid slot; the range check on
                    // the next line keeps the array access in bounds.
                    int agent = channel_index - 1;
                    if (channel_index >= 1 && channel_index < 5 && Agent[agent] != null)
                    {
                        Agent[agent].ReceiveUpServiceHandler(packet);
                    }
                    // Setting the packet to null consumes service packets even when no agent
                    // exists, so they never travel further up.
                    packet = null;
                    break;

                //Пустой Output-фильтр
                case 1:
                    //Получены пакеты для внешних объектов
                    //Определяем какие каналы сработали
                    byte channel_index2 = packet.ChannelFrom;
                    // Unlike case 0, the packet is not cleared here, so it still goes on to the
                    // station after the agent is signalled.
                    int agent2 = channel_index2 - 1;
                    if ((channel_index2 >= 1) && (channel_index2 < 5) && (Agent[agent2] != null))
                    {
                        //Передаем команду во внутренний объект
                        Agent[agent2].ReceiveUpPacketHandler();
                    }
                    break;
            }
        }

        /// <summary>
        /// Обработчик пакетов возвращаемых сервисом
        /// Пришел пакет подлежащий передачи через шлюз
        /// 
        /// Формат пакета возвращаемого сервисом после получения и обработки конфигурационных пакетов
        /// Если сервис используется на территории завода, то иди адрес получателя в протоколе сетевого уровня не должен совпадать с нашим
        /// В противном случае сервис примет у шлюза пакет с конфигурационной информацией и может попытаться выполнить поступившие конфигурационные команды
        /// Сетевой сервис не перехватывает такие пакеты по адресам
        /// </summary>
        /// <param name="packet">Указатель на пакет</param>
        /// <param name="flt">Значение флага сработавшего фильтра</param>
        protected override void ReceiveDownPacketHandler(ref Packet packet, int flt)
        {
            //Просто разделяем пакеты по каналам для передачи внутреннему объекту
            switch (flt)
            {
                //Down-фильтр
                case 0:
                    //Проверяем все наши каналы
                    for (byte i = 1; i < 5; i++)
                    {
                        // Channel i maps to slot i-1, the same mapping used when agents are
                        // created.
                        int channel_index = i - 1;
                        if (packet.ChannelTo == i && Agent[channel_index] != null)
                        {
                            Packet packet_copy;
                            // The agent receives its own copy while the caller's reference is
                            // cleared, so the original packet is taken out of the normal down flow
                            // and only the gateway sends it.
                            packet_copy = new Packet(packet);
                            packet_copy.ChannelTo = i;
                            packet = null;
                            Agent[channel_index].ReceiveDownPacketHandler(packet_copy);
                            break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Функция реализующая интерфейс ITarget
        /// Собственный адрес станции
        /// </summary>
        /// <param name="our_address">Адрес станции</param>
        void ITarget.ChangeOurAddress(Address our_address)
        {
            // Only the input filter needs the station address, because only that filter uses
            // ForOurAddress.
            UpFilterArray[0].OurAddress = our_address;
        }

        /// <summary>
        /// Внутренний класс MasterGatewayService
        /// Реализует логику поведения сервиса внутри шлюза для одного интерфейса к внешнему рабочему устройству
        /// </summary>
        private class MasterGatewayService : GatewayService
        {
            //Период опроса в миллисекундах
            public const int Period = 0;
            //Таймаут на ожидание ответной команды от УСО в миллисекундах
            public const int WorkTimeout = 300;
            //Таймаут на ожидание ответной команды от УСО при проверке наличия связи в миллисекундах
            public const int ConnectTimeout = 500;

            //Константы вычисления времени сна
            private const int MaxTime = 60 * 60 * 1000;
            /// <summary>
            /// A value of -1 marks that no request has been sent yet; CurrentTime is never
            /// negative, so it cannot clash with a real timestamp.
            /// </summary>
            private const int FirstTime = -1;

            //Сетевой сервис к которому привязан GatewayService
            private MultichannelGatewayService owner;
            //Канал шлюза
            private Channel.Index channel;
            //Рабочий поток
            private Thread WorkThread;
            //Сигнальный объект завершения работы потока
            private ManualResetEvent exit_flag;
            //Сигнальный объект приема пакетов со служебной информацией для сервиса
            private AutoResetEvent serv_rec_flag;
            //Сигнальный объект приема зарегистрированных пакетов для внешнего объекта
            private AutoResetEvent pack_rec_flag;
            //Объект приема зарегистрированных пакетов для внешнего объекта
            private Packet answer_packet;
            //Очередь передаваемых пакетов
            private QueueHandle<Packet> trn_pack_queue;
            //Флаг необходимости сброса GateWay
            private bool reset;
            //Объект состояния GateWay
            private GatewayStatus status;
            //Размер приемного буфера GateWay в пакетах
            private byte rec_buff_cnt;
            //Размер передающего буфера GateWay в пакетах
            private byte trn_buff_cnt;

            //Для определения интервала сна
            private int LastTime = FirstTime;

            /// <summary>
            /// Конструктор объекта MasterGatewayService
            /// </summary>
            /// <param name="owner_">Сетевой сервис на основе шлюза</param>
            /// <param name="channel_">Канал интерфейса</param>
            public MasterGatewayService(MultichannelGatewayService owner_, Channel.Index channel_)
            {
                // The constructor starts the worker thread, so every field the thread reads must
                // be set before StartThread runs.
                owner = owner_;
                channel = channel_;

                exit_flag = new ManualResetEvent(false);
                serv_rec_flag = new AutoResetEvent(false);
                pack_rec_flag = new AutoResetEvent(false);

                // Packets for the device wait in this queue and are removed only after the device
                // confirms them with PACKET_SEND.Answer OK.
                trn_pack_queue = new QueueHandle<Packet>(1, false);

                //После создания все буфера GateWay могут быть не пусты и нужно сделать сброс
                reset = true;

                // The status starts at its default value; it is cleared again on a successful
                // RESET and replaced by the reply to STATE.
                status = new GatewayStatus();
                rec_buff_cnt = 0;
                trn_buff_cnt = 0;

                //Запускаем внутренний поток
                if (!StartThread())
                {
                    // If the thread fails to start, construction fails, and EnableChannels leaves
                    // the slot empty because the assignment never completes.
                    throw new ThreadStateException("Не запустился внутренний поток GateWayService");
                }
            }
            /// <summary>
            /// Деструктор объекта MasterGatewayService
            /// Останавливает внутренний поток объекта
            /// Удаляет объекты синхронизации потоков
            /// </summary>
            ~MasterGatewayService()
            {
                // The finalizer repeats what Close does, so a master agent that was never closed
                // still stops its thread.
                StopThread();
                exit_flag.Close();
                serv_rec_flag.Close();
                pack_rec_flag.Close();
            }

            /// <summary>
            /// Завершает работу объекта MasterGatewayService
            /// </summary>
            public override void Close()
            {
                StopThread();
                exit_flag.Close();
                serv_rec_flag.Close();
                pack_rec_flag.Close();
            }

//=================================методы синхронной работы с основным потоком=============================================

            /// <summary>
            /// Прием зарегистрированных пакетов для сервиса
            /// </summary>
            /// <param name="packet">Получаемый пакет</param>
            public override void ReceiveUpServiceHandler(Packet packet)
            {
                //Проверка входного пакета осуществляется во внутреннем потоке
                answer_packet = packet;
                // The flag is set after answer_packet is stored, so the worker thread reads the
                // new packet when it wakes.
                serv_rec_flag.Set();
            }

 

            /// <summary>
            /// Прием зарегистрированных пакетов для внешнего объекта
            /// </summary>
            public override void ReceiveUpPacketHandler()
            {
                // Only a signal is passed; the worker thread counts the arrival as a reply to
                // PACKET_REQUEST.
                pack_rec_flag.Set();
            }

            /// <summary>
            /// Прием пакетов для передачи в удаленное рабочее устройство
            /// </summary>
            /// <param name="packet">Получаемый пакет</param>
            public override void ReceiveDownPacketHandler(Packet packet)
            {
                // Called from the network side; the worker thread sends from the head of this
                // queue.
                trn_pack_queue.Enqueue(packet);
            }

//==============Создание пакетов для работы с удаленным рабочим устройством===============================
            private Packet CreateServPacket(byte[] arr)
            {
                // Master requests carry the command bytes inside the gateway service entry, and
                // the packet has no addresses and no data block.
                Packet packet = new Packet();

                packet.UseNetProtocol = true;		//обязательное наличие сетевого протокола
                packet.AddressesCount = 0;			//количество адресов назначения
                packet.AddressSize = 0;				//размер одного адреса

                packet.NetServiceList.Add(GatewayServiceId, arr);
                packet.UseTransportProtocol = false;	//наличие транспортного протокола
                packet.Data = null;					//указатель на блок данных

                packet.ChannelTo = channel;			//канал назначения в шлюзе

                return packet;
            }
 //=================================================Функции организации работы в реальном масштабе времени===========================================
            /// <summary>
            /// Текущее время с начала часа
            /// </summary>
            private int CurrentTime
            {
                get
                {
                    DateTime time = DateTime.Now;
                    // Milliseconds within the current hour, in the range 0 to 3 599 999; for
                    // example 12:05:07.250 gives 250 + 7000 + 300000 = 307250.
                    return (time.Millisecond + time.Second * 1000 + time.Minute * 60000);
                }
            }

            /// <summary>
            /// Обнуление маркера временного интервала
            /// </summary>
            private void ClearTimeMarker()
            {
                LastTime = FirstTime;
            }

            /// <summary>
            /// Запоминание маркера временного интервала
            /// </summary>
            private void SaveTimeMarker()
            {
                // Marks the moment the last request was sent; GetSleepTime measures the next pause
                // from this point.
                LastTime = CurrentTime;
            }

            /// <summary>
            /// Функция определяет время сна потока
            /// </summary>
            /// <param name="period">Заданный период</param>
            /// <returns>Оставшееся время сна</returns>
            private int GetSleepTime(int period)
            {
                if (LastTime == FirstTime)
                {
                    // No earlier request has been sent, so there is nothing to wait for.
                    return 0;
                }
                int ct = CurrentTime;
                // The clock restarts at each hour. For example LastTime 3599900 and ct 100 give
                // 3600000 - 3599900 + 100 = 200 ms.
                int dt = ct >= LastTime ? (ct - LastTime) : (MaxTime - LastTime + ct);
                if (period <= dt)
                {
                    return 0;
                }
                // With Period 0, period <= dt always holds, so in practice this method returns 0.
                return (period - dt);
            }

//=========================Функции выполняемые внутренним потоком===============================
            /// <summary>
            /// Операция ожидания сигнала завершения потока
            /// </summary>
            /// <param name="timeout">Время ожидания сигнала</param>
            private bool Op_Sleep(int timeout)
            {
                // Returns false once exit_flag is set, so every operation that checks it stops as
                // soon as shutdown is requested.
                return !exit_flag.WaitOne(timeout, true);
            }

            /// <summary>
            /// Операция проверки связи с удаленным устройством.
            /// Ответом должен быть пакет с признаком CHECK_CONNECT.
            /// </summary>
            /// <returns>Есть связь</returns>
            private bool Op_CheckConnect()
            {
                // Every operation waits out the rest of the poll period first and gives up without
                // sending if shutdown is signalled.
                if (Op_Sleep(GetSleepTime(Period)))
                {
                    //Создаем пакет для отправки
                    byte[] arr = new byte[1];
                    arr[0] = (byte)Command.CHECK_CONNECT;
                    if (owner.SendPacket(CreateServPacket(arr)))
                    {
                        //Запоминаем время
                        SaveTimeMarker();

                        //Ждем реакции
                        WaitHandle[] wh = new WaitHandle[2];
                        wh[0] = exit_flag;
                        wh[1] = serv_rec_flag;
                        // The link check waits longer (ConnectTimeout, 500 ms) than normal work
                        // requests (WorkTimeout, 300 ms).
                        switch (WaitHandle.WaitAny(wh, ConnectTimeout, true))
                        {
                            //Завершение потока или таймаут
                            case 0:
                            case WaitHandle.WaitTimeout:
                                break;
                            
                            default:
                                // answer_packet is the last service packet received; a late reply
                                // to an earlier request can be seen here in place of the one
                                // expected.
                                Packet packet = answer_packet;
                                if (packet != null)
                                {
                                    byte[] p = packet.NetServiceList[GatewayServiceId];
                                    //Проверяем пришедший пакет
                                    if (p != null && p.Length == 2)
                                    {
                                        Command comm = (Command)p[0];
                                        Result res = (Result)p[1];
                                        // The reply must be exactly two bytes, the answer code
                                        // followed by OK; anything else counts as no link.
                                        if (((byte)comm == (byte)Command.CHECK_CONNECT.Answer) && ((byte)res == (byte)Result.OK))
                                        {
                                            return true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Операция сброса буфера передачи GateWay в соответствии с протоколом обмена
            /// </summary>
            private bool Op_Reset()
            {
                if (Op_Sleep(GetSleepTime(Period)))
                {
                    //Создаем пакет для отправки
                    byte[] arr = new byte[1];
                    arr[0] = (byte)Command.RESET;
                    if (owner.SendPacket(CreateServPacket(arr)))
                    {
                        //Запоминаем время
                        SaveTimeMarker();

                        //Ждем реакции
                        WaitHandle[] wh = new WaitHandle[2];
                        wh[0] = exit_flag;
                        wh[1] = serv_rec_flag;
                        // A failed reset leaves the reset flag set, so Op_Synchronize will try
                        // RESET again on the next pass.
                        switch (WaitHandle.WaitAny(wh, WorkTimeout, true))
                        {
                            //Завершение потока или таймаут
                            case 0:
                            case WaitHandle.WaitTimeout:
                                break;

                            default:
                                Packet packet = answer_packet;
                                if (packet != null)
                                {
                                    byte[] p = packet.NetServiceList[GatewayServiceId];
                                    //Проверяем пришедший пакет
                                    if (p != null && p.Length == 2)
                                    {
                                        Command comm = (Command)p[0];
                                        Result res = (Result)p[1];
                                        if (((byte)comm == (byte)Command.RESET.Answer) && ((byte)res == (byte)Result.OK))
                                        {
                                            // A confirmed reset clears the status and both buffer
                                            // counters, and the flag is cleared only after the
                                            // device says OK.
                                            reset = false;
                                            status = 0;
                                            rec_buff_cnt = 0;
                                            trn_buff_cnt = 0;
                                            return true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Операция проверки состояния GateWay в соответствии с протоколом обмена
            /// </summary>
            private bool Op_State()
            {
                if (Op_Sleep(GetSleepTime(Period)))
                {
                    //Создаем пакет для отправки
                    byte[] arr = new byte[2];
                    arr[0] = (byte)Command.STATE;
                    // The request carries the master's own view of the status.
                    arr[1] = status.MasterValue;
                    if (owner.SendPacket(CreateServPacket(arr)))
                    {
                        //Запоминаем время
                        SaveTimeMarker();

                        //Ждем реакции
                        WaitHandle[] wh = new WaitHandle[2];
                        wh[0] = exit_flag;
                        wh[1] = serv_rec_flag;
                        switch (WaitHandle.WaitAny(wh, WorkTimeout, true))
                        {
                            //Завершение потока или таймаут
                            case 0:
                            case WaitHandle.WaitTimeout:
                                break;

                            default:
                                Packet packet = answer_packet;
                                if (packet != null)
                                {
                                    byte[] p = packet.NetServiceList[GatewayServiceId];
                                    //Проверяем пришедший пакет
                                    if (p != null && p.Length == 5)
                                    {
                                        Command comm = (Command)p[0];
                                        Result res = (Result)p[1];
                                        if ((byte)comm == (byte)Command.STATE.Answer)
                                        {
                                            if ((byte)res == (byte)Result.OK)
                                            {
                                                // An OK reply, five bytes long, carries the device
                                                // status, then the receive count, then the transmit
                                                // count.
                                                status = (GatewayStatus)p[2];
                                                rec_buff_cnt = p[3];
                                                trn_buff_cnt = p[4];
                                                return true;
                                            }
                                            // UNSUPPORTED_MODE also returns false, exactly like
                                            // any other failure; it is tested separately but leads
                                            // to the same result.
                                            if ((byte)res == (byte)GatewayResult.UNSUPPORTED_MODE)
                                            {
                                                return false;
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

            /// <summary>
            /// Операця синхронизации работы в соответствии с протоколом обмена Get-Pack
            /// </summary>
            private bool Op_Synchronize()
            {
                if (reset)
                {
                    return Op_Reset();
                }
                return Op_State();
            }

            /// <summary>
            /// Операция запроса пакетов от УСО в соответствии с протоколом обмена Get-Pack
            /// </summary>
            /// <returns>Обмен выполнен</returns>
            private bool Op_RequestPacket()
            {
                if (Op_Sleep(GetSleepTime(Period)))
                {
                    //Состояние, передаваемое в запросе
                    GatewayStatus request_status = (GatewayStatus)status.MasterValue;
                    // SlaveCnt is a bit field inside the status byte, so it wraps within that
                    // field.
                    request_status.SlaveCnt++;

                    //Создаем пакет для отправки
                    byte[] arr = new byte[2];
                    arr[0] = (byte)GatewayCommand.PACKET_REQUEST;
                    arr[1] = (byte)request_status;
                    if (owner.SendPacket(CreateServPacket(arr)))
                    {
                        //Запоминаем время
                        SaveTimeMarker();

                        //Ждем реакции
                        WaitHandle[] wh = new WaitHandle[3];
                        wh[0] = exit_flag;
                        wh[1] = serv_rec_flag;
                        wh[2] = pack_rec_flag;
                        switch (WaitHandle.WaitAny(wh, WorkTimeout, true))
                        {
                            //Завершение потока или таймаут
                            case 0:
                            case WaitHandle.WaitTimeout:
                                break;

                            //Пришел пакет со служебной информацией
                            case 1:
                                Packet packet = answer_packet;
                                if (packet != null)
                                {
                                    byte[] p = packet.NetServiceList[GatewayServiceId];
                                    //Проверяем пришедший пакет
                                    if (p != null && p.Length == 3)
                                    {
                                        Command comm = (Command)p[0];
                                        Result res = (Result)p[1];
                                        if ((byte)comm == (byte)GatewayCommand.PACKET_REQUEST.Answer)
                                        {
                                            // Both OK and REC_BUFFER_EMPTY count as a completed
                                            // exchange, so an idle device does not break the work
                                            // loop.
                                            if ((byte)res == (byte)Result.OK || (byte)res == (byte)GatewayResult.REC_BUFFER_EMPTY)
                                            {
                                                return true;
                                            }
                                        }
                                    }
                                }
                                break;

                            //Пришел пакет для внешнего объекта
                            case 2:
                                // A data packet arriving is the reply to the request, so the local
                                // slave counter moves forward to confirm it.
                                status.SlaveCnt++;
                                return true;
                        }
                    }
                }
                return false;
            }

            /// <summary>
            /// Операция передачи пакетов Down-панели в удаленное устройство 
            /// в соответствии с протоколом обмена Get-Pack
            /// </summary>
            private bool Op_SendPacket()
            {
                // An empty queue counts as success, so the loop continues straight to the next
                // request.
                if (trn_pack_queue.Count > 0)
                {
                    Packet packet;
                    // Peek leaves the packet at the head of the queue, so it is sent again until
                    // the device acknowledges it.
                    if (Op_Sleep(GetSleepTime(Period)) && owner.ContinueSendDownPacket(trn_pack_queue.Peek()))
                    {
                        //Запоминаем время
                        SaveTimeMarker();

                        //Ждем реакции
                        WaitHandle[] wh = new WaitHandle[2];
                        wh[0] = exit_flag;
                        wh[1] = serv_rec_flag;
                        switch (WaitHandle.WaitAny(wh, WorkTimeout, true))
                        {
                            //Таймаут
                            case WaitHandle.WaitTimeout:
                                break;

                            //Завершение потока
                            case 0:
                                // On shutdown this returns true, unlike the other operations; the
                                // outer loop still ends because Op_Sleep then returns false.
                                return true;

                            case 1:
                                packet = answer_packet;
                                if (packet != null)
                                {
                                    byte[] p = packet.NetServiceList[GatewayServiceId];
                                    //Проверяем пришедший пакет
                                    if (p != null && p.Length == 3)
                                    {
                                        Command comm = (Command)p[0];
                                        Result res = (Result)p[1];
                                        if ((byte)comm == (byte)GatewayCommand.PACKET_SEND.Answer)
                                        {
                                            if ((byte)res == (byte)Result.OK)
                                            {
                                                // The master counter moves forward and the packet is
                                                // removed only on OK; any other matching answer
                                                // keeps the packet for another attempt.
                                                status.MasterCnt++;
                                                trn_pack_queue.Dequeue(0);
                                            }
                                            // A non-OK answer still returns true, so the loop does
                                            // not resynchronize and the packet is simply retried.
                                            return true;
                                        }
                                    }
                                }
                                break;
                        }
                    }
                    return false;
                }
                return true;	//Пакетов к передаче нет
            }

            /// <summary>
            /// The outer loop checks the link and resynchronizes; the inner loop runs request/send
            /// cycles until one fails, then control returns to the link check.
            /// </summary>
            private void ThreadProcedure()
            {
                try
                {
                    // Clearing the marker makes the first request go out at once.
                    ClearTimeMarker();	//Начало цикла работы

                    while (Op_Sleep(Period))
                    {
                        if (Op_CheckConnect() && Op_Synchronize())
                        {
                            while (Op_Sleep(Period))
                            {
                                // When sending fails, a resynchronization (RESET or STATE) is
                                // tried before the inner loop is left.
                                if (Op_RequestPacket() && (Op_SendPacket() || Op_Synchronize()))
                                {
                                    continue;
                                }
                                break;
                            }
                        }
                    }
                }

                //Потоковые исключения
                catch (ThreadAbortException)
                {
                }
                catch (ThreadStateException)
                {
                }
                //System
                catch (Exception)
                {
                }
            }
            /// <summary>
            /// Запуск потока обработки GateWayService
            /// </summary>
            /// <returns>Поток запущен</returns>
            private bool StartThread()
            {
                //Сбрасываем сигнал останова потока
                exit_flag.Reset();

                //Создаем поток
                //Запускаем поток
                try
                {
                    // The thread is a foreground thread, so it keeps the process alive until Close
                    // or the finalizer stops it.
                    WorkThread = new Thread(new ThreadStart(ThreadProcedure));
                    WorkThread.Start();
                }
                catch (Exception)
                {
                    StopThread();
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Останов потока обработки GateWayService
            /// </summary>
            private void StopThread()
            {
                if (WorkThread != null)
                {
                    try
                    {
                        //Устанавливаем сигнал останова потока
                        //Ждем завершения потока в течении указанного интервала времени
                        exit_flag.Set();
                        // The thread gets three seconds to see exit_flag; Abort is the last
                        // resort, after which the unbounded Join waits for it to finish.
                        WorkThread.Join(3000);
                        //Если поток не завершился, то убиваем дорого и неэстетично
                        if (WorkThread.IsAlive)
                        {
                            WorkThread.Abort();
                            WorkThread.Join();
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Cleared in every case, so a second call does nothing.
                        WorkThread = null;
                    }
                }
            }

            /// <summary>
            /// Проверка состояния потока обработки GateWayService
            /// </summary>
            private bool CheckThread()
            {
                return (WorkThread != null);
            }
        }

        /// <summary>
        /// Внутренний класс SlaveGatewayService
        /// Реализует логику поведения сервиса внутри шлюза для одного интерфейса к внешнему рабочему устройству
        /// </summary>
        private class SlaveGatewayService : GatewayService
        {
            //Сетевой сервис к которому привязан GatewayService
            private MultichannelGatewayService owner;
            //Канал шлюза
            private Channel.Index channel;
            //Очередь передаваемых пакетов
            private QueueHandle<Packet> trn_pack_queue;
            //Флаг передачи пакета
            private bool trn_flag;
            //Объект состояния GateWay
            private GatewayStatus status;
            //Мутекс для предотвращения одновременного доступа к объекту GatewayStatus
            private Mutex status_mutex;

            /// <summary>
            /// Конструктор объекта SlaveGatewayService
            /// </summary>
            /// <param name="owner_">Сетевой сервис на основе шлюза</param>
            /// <param name="channel_">Канал интерфейса</param>
            public SlaveGatewayService(MultichannelGatewayService owner_, Channel.Index channel_)
            {
                owner = owner_;
                channel = channel_;

                // The slave only keeps outgoing packets here; the master pulls them with
                // PACKET_REQUEST.
                trn_pack_queue = new QueueHandle<Packet>(1, false);
                trn_flag = false;

                //Состояние объекта
                status = new GatewayStatus();
                //Если УСО опроможет, то обобщеннное состояние GateWay не в порядке 
                //Сброс всех принятых пакетов в состоянии блокировки
                status.Reset = true;

                // The mutex guards updates to status, because the handlers can run on different
                // network threads.
                status_mutex = new Mutex();
            }

            /// <summary>
            /// Деструктор объекта SlaveGatewayService
            /// </summary>
            ~SlaveGatewayService()
            {
            }

            /// <summary>
            /// Завершает работу объекта SlaveGatewayService
            /// </summary>
            public override void Close()
            {
            }

//=================================методы непосредственной работы с основным потоком=============================================

            /// <summary>
            /// Обработчик пакетов со служебной информацией
            /// </summary>
            /// <param name="packet">Получаемый пакет</param>
            public override void ReceiveUpServiceHandler(Packet packet)
            {
                if (packet != null)
                {
                    byte[] p = packet.NetServiceList[GatewayServiceId];
                    //Проверяем пришедший пакет
                    if (p != null && p.Length >= 1)
                    {
                        Command comm = (Command)p[0];
                        GatewayStatus packet_status;
        //=====================================
                        if ((byte)comm == (byte)Command.CHECK_CONNECT)
                        {
                            byte[] arr = new byte[2];
                            arr[0] = (byte)comm.Answer;
                            arr[1] = (byte)Result.OK;
                            owner.SendPacket(CreateServPacket(arr));
                            return;
                        }
                        if ((byte)comm == (byte)Command.STATE && p.Length == 2)
                        {
                            packet_status = (GatewayStatus)p[1];

                            //Отправляем ответный пакет
                            byte[] arr = new byte[5];
                            arr[0] = (byte)comm.Answer;
                            // Only mode 0 is supported; the reply is sent either way, and a
                            // non-zero mode only changes the result code.
                            arr[1] = (packet_status.Mode == 0) ? (byte)Result.OK : (byte)GatewayResult.UNSUPPORTED_MODE;
                            // The status snapshot is sent before the Reset and OverflowRec flags
                            // are cleared, so the master sees them once.
                            arr[2] = (byte)status;
                            arr[3] = (byte)trn_pack_queue.Count;
                            // The receive buffer size is always reported as 0.
                            arr[4] = 0;	//Размер приемного буфера в пакетах-заглушка
                            owner.SendPacket(CreateServPacket(arr));

                            if (status_mutex.WaitOne())
                            {
                                status.Reset = false;
                                status.OverflowRec = false;
                                status_mutex.ReleaseMutex();
                            }
                            return;
                        }
                        if ((byte)comm == (byte)Command.RESET)
                        {
                            //Сброс буфера передачi
                            if (status_mutex.WaitOne())
                            {
                                // A RESET sets the status back to its default; here, unlike the
                                // constructor, the Reset bit stays clear.
                                status = new GatewayStatus();
                                status_mutex.ReleaseMutex();
                            }
                            trn_pack_queue.Clear();
                            trn_flag = false;

                            //Отправляем ответный пакет
                            byte[] arr = new byte[2];
                            arr[0] = (byte)comm.Answer;
                            arr[1] = (byte)Result.OK;
                            owner.SendPacket(CreateServPacket(arr));
                            return;
                        }
                        if ((byte)comm == (byte)GatewayCommand.PACKET_REQUEST && p.Length == 2)
                        {
                            packet_status = (GatewayStatus)p[1];

                            //Защита от сбоев и рассинхронизации со стороны внешнего устройства
                            if (trn_flag)
                            {
                                // The counters still match, so the master did not get the last
                                // packet; the same head packet is sent again.
                                if (status.SlaveCnt == packet_status.SlaveCnt)
                                {
                                    //Повторная передача
                                    owner.ContinueSendDownPacket(trn_pack_queue.Peek());
                                    return;
                                }
                                else
                                {
                                    //Отказываемся от подтверждения
                                    trn_pack_queue.Dequeue();
                                    trn_flag = false;
                                }
                            }

                            //Принимаем подтверждение
                            if (status_mutex.WaitOne())
                            {
                                status.SlaveCnt = packet_status.SlaveCnt;
                                status_mutex.ReleaseMutex();
                            }

                            //Если передающий буфер не пуст, то передаем из него пакет
                            if (trn_pack_queue.Count > 0)
                            {
                                // trn_flag marks a packet as sent but not yet confirmed; it stays
                                // in the queue until the next request confirms it.
                                trn_flag = true;
                                owner.ContinueSendDownPacket(trn_pack_queue.Peek());
                                return;
                            }

                            //Отправляем ответный пакет с пустым буфером
                            byte[] arr = new byte[3];
                            arr[0] = (byte)comm.Answer;
                            // The empty answer is three bytes long, which matches the length the
                            // master expects for a PACKET_REQUEST answer.
                            arr[1] = (byte)GatewayResult.REC_BUFFER_EMPTY;
                            arr[2] = (byte)status;
                            owner.SendPacket(CreateServPacket(arr));
                            return;
                        }
                        //Не известная команда

                        //Отправляем ответный пакет
                        byte[] arrr = new byte[2];
                        arrr[0] = (byte)comm.Answer;
                        arrr[1] = (byte)Result.UNKNOWN_COMMAND;
                        owner.SendPacket(CreateServPacket(arrr));
                    }
                }
            }

            /// <summary>
            /// Прием зарегистрированных пакетов для внешнего объекта
            /// </summary>
            public override void ReceiveUpPacketHandler()
            {
                if (status_mutex.WaitOne())
                {
                    // Each packet from the master moves MasterCnt forward before the
                    // acknowledgement is sent, so the acknowledgement carries the new count.
                    status.MasterCnt++;
                    status_mutex.ReleaseMutex();
                }

                //Отправляем ответный пакет
                byte[] arr = new byte[3];
                arr[0] = (byte)GatewayCommand.PACKET_SEND.Answer;
                arr[1] = (byte)Result.OK;
                arr[2] = (byte)status;
                owner.SendPacket(CreateServPacket(arr));
            }

            /// <summary>
            /// Прием пакетов для передачи в удаленное рабочее устройство
            /// </summary>
            /// <param name="packet">Получаемый пакет</param>
            public override void ReceiveDownPacketHandler(Packet packet)
            {
                trn_pack_queue.Enqueue(packet);
            }

            //==============Создание пакетов для работы с удаленным рабочим устройством===============================
            private Packet CreateServPacket(byte[] arr)
            {
                Packet packet = new Packet();

                packet.UseNetProtocol = true;		//обязательное наличие сетевого протокола
                packet.AddressesCount = 0;			//количество адресов назначения
                packet.AddressSize = 0;				//размер одного адреса

                // The answer bytes travel in the gateway service entry, as in the master's requests.
                packet.NetServiceList.Add(GatewayServiceId, arr);
                packet.UseTransportProtocol = false;	//наличие транспортного протокола
                packet.Data = null;					//указатель на блок данных

                packet.ChannelTo = channel;			//канал назначения в шлюзе

                return packet;
            }

        }
    }
}
