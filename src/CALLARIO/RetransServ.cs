using System;
using System.Collections.Generic;

namespace CALLARIO
{
    /// <summary>
    /// Заголовок сообщения ретрансляции
    /// </summary>
    public class RETRANSLATIONINFO : System.ICloneable
    {
        /// <summary>
        /// Использовать ли повторы при ретрансляции.
        /// </summary>
        public bool use_repeats = false;

        /// <summary>
        /// Способ ретрансляции.
        /// </summary>
        public RetranslationType Retranslation = RetranslationType.None;

        /// <summary>
        /// Список адресов, на которые нужно ретранслировать пакет. В случае
        /// групповой ретрансляции - добавляется только один адрес.
        /// </summary>
        public System.Collections.Generic.List<Address> RetranslatorsAddresses =
            new System.Collections.Generic.List<Address>();

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public RETRANSLATIONINFO()
        { }

        /// <summary>
        /// Конструктор с инициализацией типа ретрансляции.
        /// </summary>
        /// <param name="Type"> Тип ретрансляции. </param>
        public RETRANSLATIONINFO(RetranslationType Type)
        {
            // An unknown type leaves Retranslation at None, since the return value is ignored
            // here.
            this.SetRetrType(Type);
        }

        /// <summary>
        /// Очистить список адресов ретрансляции.
        /// </summary>
        public void ClearRetrAddrList()
        {
            this.Retranslation = RetranslationType.None;
            this.RetranslatorsAddresses.Clear();
        }

        /// <summary>
        /// Установка типа ретрансляции.
        /// </summary>
        /// <param name="Type"> Тип ретрансляции. </param>
        /// <returns> true - задание корректного типа ретрансляции (последовательная, по
        /// приоритету, по группе, общая), false - задание неизвестного типа.
        /// </returns>
        public bool SetRetrType(RetranslationType Type)
        {
            switch (Type)
            {
                case RetranslationType.Sequence:
                case RetranslationType.Priority:
                case RetranslationType.Group:
                case RetranslationType.Common:
                     this.Retranslation = Type;
                     return true;

                // Setting None also empties the address list, so a cleared type never keeps stale
                // addresses.
                case RetranslationType.None:
                     this.ClearRetrAddrList();
                     return true;

                default:
                     return false;
            }
        }

        /// <summary>
        /// Добавить новый адрес ретранслятора в список.
        /// </summary>
        /// <param name="Address"> Адрес ретранслятора. </param>
        /// <returns>
        /// true - адрес ретранслятора успешно добавлен в список, false - список
        /// адресов заполнен.
        /// </returns>
        public bool AddRetrAddr(Address Address)
        {
            // At most 7 addresses are kept, because the header field that counts them is 3 bits
            // wide (0..7).
            if (this.RetranslatorsAddresses.Count < 7)
            {
                 this.RetranslatorsAddresses.Add(Address);
                 return true;
            }
            else
            {
                return false;
            }
        }

		/// <summary>
		/// Создание копии объекта.
		/// </summary>
		/// <returns> Копия объекта. </returns>
		public object 	Clone ()
		{
            RETRANSLATIONINFO info = (RETRANSLATIONINFO)(this.MemberwiseClone());
            // The address list is copied so the clone and the original can be changed
            // independently; the Address items themselves are shared as they are.
            info.RetranslatorsAddresses = new List<Address>(this.RetranslatorsAddresses);
			return info;
		}
    }

    /// <summary>
    /// Сетевой сервис для осуществления ретрансляции.
    /// </summary>
    public sealed class RetransService : NetService, ITarget
    {
        /// <summary>
        /// Используется для хранения информации о передаваемой сети
        /// </summary>
        public const string AttributeName = "RetransInfo";

        /// <summary>
        /// Блокировщик для увеличения счетчика номера сообщения таким образом, чтобы
        /// ни одно сообщение в сети не получило такой же номер и
        /// служебные сообщения ретрансляции при приеме не посылались,
        /// а перенаправлялись дальше по сети.
        /// </summary>
        private object NumbLocker;

        /// <summary>
        /// Код, который может указывать на тип сообщения. Действительно только
        /// при заголовке протокола ретрансляции - 129.
        /// </summary>
        private byte Number;

        /// <summary>
        /// Текущий адрес данного ретранслятора.
        /// </summary>
        private Address SelfAddress;

        /// <summary>
        /// Группы адресов, на которые отвечает данный ретранслятор.
        /// </summary>
        private Address[] GroupAddresses;

        /// <summary>
        /// Единственный групповой адрес для ретрансляции. Используется при
        /// FixGroup == true.
        /// </summary>
        private Address RetransGroup;

        /// <summary>
        /// Флаг определяет, как часто ретранслировать пакет с прослойкой
        /// ретрансляции. При false - ретранслируется каждый раз, а при true -
        /// ретрансляция только на вхождения в групповой адрес ретранслятора.
        /// </summary>
        private bool FixGroup;

        /// <summary>
        /// Частота посылок (в миллисекундах) при установке последовательного метода
        /// ретрансляции. При получении пакета, задержка, перед ретрансляцией,
        /// вычисляется как: PriorityPeriod * (Номер в списке)
        /// </summary>
        public byte PriorityPeriod;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public RetransService() :
            base (false, new CALLARIO.Filter[1], new CALLARIO.Filter[1])
        {
            // Messages are numbered from 0; GetAndIncNumMsg skips 0 after the first wrap.
            this.NumbLocker = new object();
            this.Number = 0;

            this.SelfAddress = (ushort)0;
            this.GroupAddresses = null;
            this.RetransGroup = (ushort)0;

            // Upward only packets of the retranslation network service pass; downward only packets
            // carrying the RetransInfo attribute pass.
            this.UpFilterArray[0] = new Filter();
            this.UpFilterArray[0].UseNetProtocol = FTYPE.ONLY;
            this.UpFilterArray[0].UseSelectedNetService = FTYPE.ONLY;
            this.UpFilterArray[0].NetService = NET_SERVICE_ID.RETRANSLATION;

            this.DownFilterArray[0] = new Filter();
            this.DownFilterArray[0].UseNetProtocol = FTYPE.ONLY;
            this.DownFilterArray[0].ContainAttribute = AttributeName;
        }

        /// <summary>
        /// Деструктор.
        /// </summary>
        ~RetransService()
        { }

        /// <summary>
        /// Создания пакета квитанции ретрансляции для оптправки обратно инициатору
        /// пересылки.
        /// </summary>
        /// <param name="packet"> Пакет, по которому делаем квитанцию. </param>
        /// <returns> Создаваемый пакет-квитанция ретрансляции. </returns>
        private Packet CreateReceiptPacket(Packet packet)
        {
            // The receipt goes back on the channel the packet came from, with the destination and
            // source addresses kept as they are.
            Packet new_packet = new Packet();

            // Некоторые заголовки копируем из исходного пакета.
            new_packet.ChannelTo = packet.ChannelFrom;
            new_packet.UseNetProtocol = packet.UseNetProtocol;
            new_packet.AddressesCount = packet.AddressesCount;
            new_packet.AddressSize = packet.AddressSize;
            new_packet.UseGroupAddress = packet.UseGroupAddress;
            new_packet.AddressTo = packet.AddressTo;
            new_packet.AddressFrom = packet.AddressFrom;

            // The receipt header is the Receipt flag plus the original message number from byte 1,
            // so the initiator can match it; the source packet must hold at least 2 bytes under
            // key 129.
            new_packet.NetServiceList.Add((byte)NET_SERVICE_ID.RETRANSLATION,
                                          new byte[2]{ (byte)RetransService.RetransHeader.Receipt,
                                                       packet.NetServiceList[(byte)NET_SERVICE_ID.RETRANSLATION][1] });

            return new_packet;
        }

        /// <summary>
        /// Пересылка пакета в нижние слои с учетом маски каналов.
        /// </summary>
        /// <param name="packet"> Пакет для пересылки. </param>
        /// <param name="send_mask_"> Маска канало для пересылки. </param>
        private void SendPacketByMask(Packet packet, Channel.Mask send_mask_)
        {
            // Only channel indexes 1 to 4 are tried, and each selected channel gets its own copy
            // of the packet.
            for (byte i = 1; i < 5; ++i)
			{
				if (send_mask_.IsContainIndex (i))
				{
					Packet clone = new Packet (packet);
					clone.ChannelTo = i;
					ContinueSendDownPacket (clone);
				}
			}
        }

        /// <summary>
        /// Получить значение номера сообщения и сразу увеличить его.
        /// </summary>
        /// <returns> Значение номера сообщения. </returns>
        private byte GetAndIncNumMsg()
        {
            // The number is read and advanced under one lock, so two threads never get the same
            // number.
            byte res = 0;

            lock(this.NumbLocker)
            {
                res = this.Number++;
                // After 255 the counter wraps to 1, so 0 is given out only once, before the first
                // wrap.
                if (this.Number == 0)
                     this.Number = 1;
            }

            return res;
        }

        /// <summary>
        /// Проверить попадает ли данный пакет в пакет для принятия при
        /// выбранной ретрансляции и если попадает, то подготовить
        /// запись для последующей ретрансляции.
        /// </summary>
        /// <param name="packet"> Пакет для ретрансляции. </param>
        /// <param name="first_time_delay"> Установить, если ретрансляция выполняется
        /// по приоритетам. </param>
        /// <returns> true - пакет проходит по фильтрам ретрансляции и записи обновлены, false - пакет
        /// не проходит под критерии. </returns>
        private bool TestAndModifyRecord(ref Packet packet, out int first_time_delay)
        {
            first_time_delay = 0;

            // Header layout: byte 0 type and count, byte 1 message number, bytes 2-3 previous
            // relay, from byte 4 the relay addresses, two bytes each.
            byte[] data = packet.NetServiceList[(byte)NET_SERVICE_ID.RETRANSLATION];
            // Забыли или не указали заголовок ретрансляции
            if (data != null && data.Length >= 4)
            {
                RetransService.RetransHeader rt_hder = (RetransService.RetransHeader)data[0];

                switch (rt_hder.Type)
                {
                    case RetranslationType.Sequence: // Последовательная
                    {
                        // Адрес предыдущего ретранслятора.
                        UInt16 AddrTemp = Lib.Memory.GetUshort(data, 2);
                        int i = 0; // Порядковый номер терминала в очереди.
                        // The count is capped by the bytes really present; for example, a count of
                        // 5 with 10 bytes gives (10-4)/2 = 3 entries.
                        int n = Math.Min(rt_hder.RetransNumber, (data.Length - 4) / 2); // Количество терминалов в очереди.

                        // Искать свою позицию в списке адресов ретрансляции.
                        for (i = 0; i < n; ++i)
                        {
                            if (Lib.Memory.GetUshort(data, 4+i*2) == (UInt16)this.SelfAddress)
                                break;
                        }

                        // Не нашли свою позицию в списке - пропустить.
                        if (i >= n)
                            return false;
                        else
                        {    // Если наша позиция в списке ретрансляции - первая,
                            // The first relay accepts only a packet coming straight from the
                            // source; each later relay accepts only one from the relay just before
                            // it in the list, which keeps the chain in order.
                            if (i == 0)
                            {    // проверить совпадает ли адрес того, кто в списке первый,
                                if (AddrTemp != (UInt16)packet.AddressFrom)
                                    return false; // это отправитель сообщения - не совпадает -
                                                  // пропустить
                            }
                            else // В противном случае,
                            {    // проверить совпадает ли адрес того, кто в списке перед
                                 // данным терминалом с адресом отправителя,
                                if (AddrTemp != Lib.Memory.GetUshort(data, 4 + (i - 1)*2))
                                    return false; // не совпадает - пропустить
                            }
                        }

                        // Указать наш адрес как адрес предыдущего ретранслятора.
                        Lib.Memory.SetUshort((UInt16)SelfAddress, data, 2);

                        return true;
                    }

                    //-----------------------------------------------------------------

                    case RetranslationType.Priority: // По приоритету
                    {
                        int i = 0; // Порядковый номер терминала в очереди.
                        int n = Math.Min(rt_hder.RetransNumber, (data.Length - 4) / 2); // Количество терминалов в очереди.

                        // Искать свою позицию в списке адресов ретрансляции.
                        for (i = 0; i < n; ++i)
                        {
                            if (Lib.Memory.GetUshort(data, 4+i*2) == (UInt16)this.SelfAddress)
                                break;
                        }

                        // Не нашли свою позицию в списке - пропустить.
                        if (i >= n)
                            return false;
                        else
                            first_time_delay = this.PriorityPeriod * i;

                        // Указать наш адрес как адрес предыдущего ретранслятора.
                        Lib.Memory.SetUshort((UInt16)SelfAddress, data, 2);

                        return true;
                    }

                    //-----------------------------------------------------------------

                    case RetranslationType.Group: // По группе
                    {
                        // A group packet needs 6 bytes, because the group address sits at bytes
                        // 4-5.
                        if (data.Length < 6)
                            return false;
                        UInt16 DestAddr = Lib.Memory.GetUshort(data, 4);
                        // Адрес назначения не входит в нашу группу.
                        if (DestAddr != (UInt16)Address.Multicast(2))
                        {
                            bool IsOk = false;
                            if (this.GroupAddresses != null)
                            {
                                for (int i = 0; !IsOk && i < this.GroupAddresses.Length; ++i)
                                {
                                    if (DestAddr == (UInt16)this.GroupAddresses[i])
                                        IsOk = true;
                                }
                            }
                            if (!IsOk)
                                return false;
                        }

                        // With FixGroup the group address is replaced by this relay's fixed
                        // retransmission group before it is sent on.
                        if (this.FixGroup)
                            Lib.Memory.SetUshort((UInt16)this.RetransGroup, data, 4);
                        // Указать наш адрес как адрес предыдущего ретранслятора.
                        Lib.Memory.SetUshort((UInt16)this.SelfAddress, data, 2);

                        return true;
                    }

                    //-----------------------------------------------------------------

                    case RetranslationType.Common: // Общая
                    {
                        // Указать наш адрес как адрес предыдущего ретранслятора.
                        Lib.Memory.SetUshort((UInt16)this.SelfAddress, data, 2);
                    } return true;
                } // switch (rt_hder.Type)
            }

            return false;
        }

        /// <summary>
        /// Обработчик восходящего пакета.
        /// </summary>
        /// <param name="packet"> Пакет, полученный с сетевого уровня. </param>
        /// <param name="flt"> Номер пройденного фильтра. </param>
        protected override void ReceiveUpPacketHandler(ref Packet packet, int flt)
        {
            // Проходят сообщения только 0-ым фильтром.
            switch (flt)
            {
                case 0:
                    byte[] data = packet.NetServiceList[(byte)NET_SERVICE_ID.RETRANSLATION];
                    // Забыли или не указали заголовок ретрансляции
                    if (data != null && data.Length >= 2)
                    {
                        RetransService.RetransHeader rt_hder =
                            (RetransService.RetransHeader)data[0];

                        // Если пришла квитанция ретрансляции.
                        if (rt_hder.IsReceipt)
                        {
                            // Если местом назначения является данный ретранслятор -
                            // снять пакет с рассмотрения.
                            if ((UInt16)packet.AddressTo == (UInt16)this.SelfAddress)
                            {
                                packet = null;
                                return;
                            }
                            else
                                // Если отправителем является данный ретранслятор -
                                // пакет дальше не обрабатывать.
                                if ((UInt16)packet.AddressFrom == (UInt16)this.SelfAddress)
                                    return;
                        }
                        else
                        {
                            // Если местом назначения является данный ретранслятор -
                            // пора делать квитанцию ретрансляции и начинать
                            // ретрансляцию.
                            if ((UInt16)packet.AddressTo == (UInt16)this.SelfAddress)
                            {
                                // The final addressee answers with a receipt on the channel the
                                // packet came from, then turns the header into an attribute so
                                // upper layers see plain data.
                                SendPacketByMask(CreateReceiptPacket(packet),
                                    Channel.Mask.GetFromIndex(packet.ChannelFrom));

                                RETRANSLATIONINFO rt_info = new RETRANSLATIONINFO(rt_hder.Type);
                                // At most 7 addresses fit, as AddRetrAddr stops at 7.
                                for (int i = 0, n = Math.Min(rt_hder.RetransNumber, (data.Length - 4) / 2); i < n; ++i)
                                    rt_info.AddRetrAddr((Address)Lib.Memory.GetUshort(data, 4 + i*2));

                                if (packet.Attributes.ContainsKey(RetransService.AttributeName))
                                    packet.Attributes[RetransService.AttributeName] = rt_info;
                                else
                                    packet.Attributes.Add(RetransService.AttributeName, rt_info);

                                // Удалим данные сетевого уровня
                                packet.NetServiceList.Remove((byte)NET_SERVICE_ID.RETRANSLATION);
                            }
                            else // Ретранслируется другим ретранслятором.
                                // Если отправителем является данный ретранслятор,
                            if ((UInt16)packet.AddressFrom == (UInt16)this.SelfAddress)
                                // пакет обратно не принимать во избежание
                                // накопления пакетов ретрансляции сети.
                                packet = null;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Обработчик нисходящего пакета.
        /// </summary>
        /// <param name="packet"> Пакет, полученный с канального уровня. </param>
        /// <param name="flt"> Номер пройденного фильтра. </param>
        protected override void ReceiveDownPacketHandler(ref Packet packet, int flt)
        {
            // Проходят сообщения только 0-ым фильтром.
            switch (flt)
            {
                case 0:
                        // Информация для ретрансляции.
                        RETRANSLATIONINFO rt_info = (RETRANSLATIONINFO)(packet.Attributes[RetransService.AttributeName]);
                        // Используем ретрансляцию.
                        if (rt_info.Retranslation != RetranslationType.None)
                        {
                            // Сформировать заголовок ретрансляции.
                            RetransService.RetransHeader rt_hder = new
                                RetransService.RetransHeader(0);
                            rt_hder.Type = rt_info.Retranslation;

                            // Сформировать данные пакета
                            byte[] data = null;

                            // Последовательная и по приоритетам ретрансляция - дополнительно добавить
                            // данные в пакет.
                            if (rt_info.Retranslation == RetranslationType.Sequence ||
                                rt_info.Retranslation == RetranslationType.Priority)
                            {
                                int n = rt_info.RetranslatorsAddresses.Count;
                                // The size is 4 header bytes plus two bytes per relay; for
                                // example, 3 relays give 10 bytes, with the count in the low 3
                                // bits of byte 0.
                                data = new byte[4 + n * 2];
                                rt_hder.RetransNumber = n;
                                for (int i = 0; i < n; ++i)
                                    Lib.Memory.SetUshort((UInt16)
                                        rt_info.RetranslatorsAddresses[i], data, 4 + i * 2);
                            }
                            else
                                // Групповая ретрансляция - дополнительно добавить групповой адрес.
                                if (rt_info.Retranslation == RetranslationType.Group)
                                {
                                    // A group packet carries one group address after the 4 header
                                    // bytes, taken from the first list entry, so the list must not
                                    // be empty.
                                    data = new byte[6];
                                    Lib.Memory.SetUshort((UInt16)
                                        rt_info.RetranslatorsAddresses[0], data, 4);
                                }
                                else
                                    // Общая ретрансляция - дополнительные данные не нужны.
                                    data = new byte[4];

                            // Удалим данные заголовка ретрансляции из пакета.
                            packet.Attributes.Remove(RetransService.AttributeName);

                            // Поставить данные заголовка ретрансляции.
                            if (data != null)
                            {
                                // Byte 0 is written last, after Type and RetransNumber are set;
                                // byte 1 gets a fresh message number and bytes 2-3 this relay's
                                // address as the sender.
                                data[0] = (byte)rt_hder;
                                data[1] = this.GetAndIncNumMsg();
                                Lib.Memory.SetUshort((UInt16)this.SelfAddress, data, 2);

                                if (packet.NetServiceList.ContainsKey((byte)NET_SERVICE_ID.RETRANSLATION))
                                    packet.NetServiceList[(byte)NET_SERVICE_ID.RETRANSLATION] = data;
                                else
                                    packet.NetServiceList.Add((byte)NET_SERVICE_ID.RETRANSLATION, data);
                            }
                        }
                    break;
            }
        }

        /// <summary>
        /// Обработчик для отвечающего пакета.
        /// </summary>
        /// <param name="packet"> Пакет, являющийся ответом на предыдущий запрос. </param>
        void ITarget.MakeAnswerHandler(ref Packet packet)
        {
            RETRANSLATIONINFO rt_info = (RETRANSLATIONINFO)(packet.Attributes[RetransService.AttributeName]);
            byte[] data;
            packet.NetServiceList.TryGetValue((byte)NET_SERVICE_ID.RETRANSLATION, out data);

            // Перевернуть последовательность адресов ретрансляции.
            if (rt_info != null)
                if (rt_info.Retranslation == RetranslationType.Sequence ||
                    rt_info.Retranslation == RetranslationType.Priority)
                {
                    int n = rt_info.RetranslatorsAddresses.Count;
                    int n_2 = n / 2;
                    for (int i = 0, j = n - 1; i < n_2; ++i, --j)
                    {
                        Address temp = rt_info.RetranslatorsAddresses[i];
                        rt_info.RetranslatorsAddresses[i] = rt_info.RetranslatorsAddresses[j];
                        rt_info.RetranslatorsAddresses[j] = temp;
                    }
                }
            // A receipt is left as it is; other answers get a new number and this relay as the
            // previous relay.
            if (data != null && data.Length >= 4)
            {
                RetransService.RetransHeader rt_hder = (RetransService.RetransHeader)data[0];
                if (!rt_hder.IsReceipt)
                {
                    // Обновить номер сообщения и адрес ретранслятора.
                    data[1] = GetAndIncNumMsg();
                    Lib.Memory.SetUshort((UInt16)this.SelfAddress, data, 2);

                    // Перевернуть последовательность адресов ретрансляции.
                    if (rt_hder.Type == RetranslationType.Sequence ||
                        rt_hder.Type == RetranslationType.Priority)
                    {
                        // The stored addresses are reversed in place, with the count capped by the
                        // real data length as on receipt.
                        int n = Math.Min(rt_hder.RetransNumber, (data.Length - 4) / 2);
                        int n_2 = n / 2;
                        for (int i = 0, j = n - 1; i < n_2; ++i, --j)
                        {
                            UInt16 temp = Lib.Memory.GetUshort(data, 4 + i * 2);
                            Lib.Memory.SetUshort(Lib.Memory.GetUshort(data, 4 + j * 2),
                                                 data, 4 + i * 2);
                            Lib.Memory.SetUshort(temp, data, 4 + j * 2);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Change OurAddress to our_address.
        /// </summary>
        /// <param name="our_address"> New OurAddress. </param>
        void ITarget.ChangeOurAddress(Address our_address)
        {
            SelfAddress = our_address;
        }

        /// <summary>
        /// Change RecGroups to groups.
        /// </summary>
        /// <param name="groups"> New RecGroups. </param>
        void ITarget.ChangeRecGroups(Address[] groups)
        {
            GroupAddresses = groups;
        }

        /// <summary>
        /// Change TrnGroup to _group.
        /// </summary>
        /// <param name="group"> New TrnGroup. </param>
        void ITarget.ChangeTrnGroup(Address group)
        {
            RetransGroup = group;
        }

        /// <summary>
        /// Change FixGroup to fix_group.
        /// </summary>
        /// <param name="fix_group"> New FixGroup. </param>
        void ITarget.ChangeFixGroup(bool fix_group)
        {
            FixGroup = fix_group;
        }

        /// <summary>
        /// Header byte: bits 0-2 relay count, bits 3-4 retransmission type, bit 6 receipt, bit 7
        /// answer.
        /// </summary>
        private struct RetransHeader
        {
            /// <summary>
            /// Значения заголовок сообщения ретрансляции. Байт.
            /// </summary>
            private byte m_value;

            /// <summary>
            /// Конструктор с инициализацией значения заголовка
            /// сообщения ретрансляции.
            /// </summary>
            public RetransHeader(byte v)
            {
                m_value = v;
            }

            /// <summary>
            /// Неявное приведение от типа byte к заголовку ретрансляции.
            /// </summary>
            /// <param name="v"> Значение заголовка. </param>
            /// <returns> Заголовок ретрансляции. </returns>
            public static implicit operator RetransHeader(byte v)
            {
                return new RetransHeader(v);
            }

            /// <summary>
            /// Неявное приведение заголовка ретрансляции к типу byte.
            /// </summary>
            /// <param name="c"> Заголовок ретрансляции. </param>
            /// <returns> Значение заголовка. </returns>
            public static implicit operator byte(RetransHeader c)
            {
                return c.m_value;
            }

            /// <summary>
            /// Производит доступ к храимому значению заголовка ретрансляции
            /// как к байтовому значению.
            /// </summary>
            public byte Value
            {
                get { return m_value; }
                set { m_value = value; }
            }

            /// <summary>
            /// Производит доступ к номеру заголовка.
            /// </summary>
            public int RetransNumber
            {
                get { return m_value & 7; }
                // Only the low 3 bits are written, so counts above 7 wrap; for example, 9 is
                // stored as 1.
                set { m_value = (byte)(((int)m_value & ~7) | value & 7); }
            }

            /// <summary>
            /// Производит доступ к типу ретрансляции.
            /// </summary>
            public RetranslationType Type
            {
                get { return (RetranslationType)(byte)((m_value >> 3) & 3); }
                set
                {
                    // 0xE7 clears bits 3-4 only; None leaves them zero, while any other type
                    // writes its low two bits.
                    m_value &= 0xE7;
                    if (value != RetranslationType.None)
                        m_value |= (byte)(((byte)value & 3) << 3);
                }
            }

            /// <summary>
            /// Квитанция ли данный заголовок.
            /// </summary>
            public bool IsReceipt { get { return ((m_value & 0x40) != 0); } }

            /// <summary>
            /// Ответ ли это на запрос квитанции.
            /// </summary>
            public bool IsAnswer { get { return ((m_value & 0x80) != 0); } }

            /// <summary>
            /// Квитанция ретрансляции.
            /// 0x40.
            /// </summary>
            public static readonly RetransHeader Receipt = (RetransHeader)0x40;
        }
    }
}
