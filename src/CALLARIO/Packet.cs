using System;
using System.Collections;
using System.Collections.Generic;

namespace CALLARIO
{
    /// <summary>
    /// Формат пакета с поддержкой протокола сетевого уровня и протокола транспортного уровня.
    /// 
    /// Таким образом Packet обеспечивает передачу двух стеков протоколов:
    /// 
    ///                      Передача кадров канального уровня
    ///      -----------                      ------------
    /// Транспортный уровень <-> Сетевой уровень <-> Канальный уровень
    ///                      Протокол "Пакет"
    ///                      
    /// Описание полей пакета из документации:
    /// 
    /// Назначение: 
    ///   с самошим верхним уровнем стека - передача сообщений между задачами
    ///   с самошим нижним уровнем стека - передача кадров
    ///   
    /// Опции:
    ///   хэширование
    ///   
    /// Качество связи:
    ///   обратная связь
    ///   
    /// Оформление заголовка:
    ///   BitMap (для сетевого и транспортного уровней, минимальной длины)
    /// 
    /// Поля:
    ///  - идентификация протокола (установлена или нет)
    ///  - проверка целостности заголовка
    ///  - идентификация источника пакета (служебные данные)
    ///  - признак группового адреса (назначения или источника)
    ///  - кол-во и размер адресов, адреса (назначения и/или источника)
    ///  - кол-во и размер портов, порты (назначения и/или источника)
    ///  - служебные данные от сетевого и транспортного уровня
    ///  
    /// Служебные данные (от нижнего и верхнего уровней):
    ///  - идентификация протокола верхнего уровня
    ///  - идентификация протокола нижнего уровня
    ///  - обратная связь, шифровки, приоритеты
    /// </summary>
    public class Packet : ICloneable
    {
        /// <summary>
        /// Идентификатор получателя и отправителя пакета.
        /// </summary>
        public HandlerId Handler;

        /// <summary>
        /// Тип интерфейса отправителя пакета (канала P1).
        /// </summary>
        public Channel.Index ChannelFrom;

        /// <summary>
        /// Тип интерфейса получателя пакета (канала P1).
        /// </summary>
        public Channel.Index ChannelTo;

        /// <summary>
        /// Использование избыточного кодирования
        /// true - в пакете хамминговый код и размерность данных должна быть длее 3-х байт
        /// </summary>
        public bool UseHamming;
        
        /// <summary>
        /// Использование протокола сетевого уровня
        /// true - протокол сетевого уровня, адреса
        /// false - протокол канального уровня, адреса
        /// </summary>
        public bool UseNetProtocol;

        /// <summary>
        /// Количество адресов в заголовке пакета
        /// </summary>
        public byte AddressesCount;

        /// <summary>
        /// Размер байт адреса
        /// </summary>
        public byte AddressSize;

        /// <summary>
        /// Адрес является групповым
        /// true -  - адрес и источник групповые
        ///          Последний знак посылаемого адреса определяет приоритет передачи. 
        ///          Обычное сообщение - приоритетным не является (знак равен 0), 
        ///          а приоритетное - обладает приоритетом (знак равен 1).
        ///          Фокусирующий адрес не реализован в данной версии программы!!
        /// false - адрес и источник не групповой
        /// </summary>
        public bool UseGroupAddress;

        /// <summary>
        /// Адрес назначения
        /// </summary>
        public Address AddressTo;
        /// <summary>
        /// Адрес источника
        /// </summary>
        public Address AddressFrom;

        /// <summary>
        /// Использование протокола транспортного уровня
        /// true - протокол транспортного уровня, порты
        /// false - данные исходящие либо входящие непосредственно в сетевой уровень
        /// </summary>
        public bool UseTransportProtocol;

        /// <summary>
        /// Количество портов в заголовке пакета
        /// </summary>
        public byte PortsCount;
 
        /// <summary>
        /// Размер байт порта
        /// </summary>
        public byte PortSize;

        /// <summary>
        /// Порт назначения
        /// </summary>
        public Address PortTo;
        /// <summary>
        /// Порт источника
        /// </summary>
        public Address PortFrom;

        /// <summary>
        /// Служебные данные от транспортного уровня.
        /// Идентифицируются с помощью ключей.
        /// </summary>
        public SortedList<byte, byte[]> TransportServiceList;

        /// <summary>
        /// Служебные данные от сетевого уровня.
        /// Идентифицируются с помощью ключей.
        /// </summary>
        public SortedList<byte, byte[]> NetServiceList;

        /// <summary>
        /// Данные протокола верхнего уровня (транспортного уровня или он не определен).
        /// </summary>
        public byte[] Data;

        /// <summary>
        /// Атрибуты пакета.
        /// Атрибуты позволяют добавлять данные пакета как локально так и глобально,
        /// не обрамля их служебными данными.
        /// Поддерживает два вида данных: ParamAttr и DataAttr.
        /// ParamAttr - параметр, хранится Value.
        /// DataAttr - данные, длинна хранится в DataLength, данные в Data. 
        /// </summary>
        public Hashtable Attributes;

        /// <summary>
        /// Пакет
        /// </summary>
        public Packet()
        {
            // Fresh empty lists and attribute table, so Pack and UnPack never meet a null
            // collection on a new packet.
            TransportServiceList = new SortedList<byte, byte[]>();
            NetServiceList = new SortedList<byte, byte[]>();

            Attributes = new Hashtable();
        }

        /// <summary>
        /// Пакет копия
        /// </summary>
        /// <param name="pack_"></param>
        public Packet(Packet pack_)
        {
            // Handler and both channel indexes are rebuilt through their own copy constructors.
            // The address and port fields below are assigned directly.
            Handler = new HandlerId(pack_.Handler);
            ChannelFrom = new Channel.Index(pack_.ChannelFrom);
            ChannelTo = new Channel.Index(pack_.ChannelTo);
            
            UseHamming = pack_.UseHamming;
            
            UseNetProtocol = pack_.UseNetProtocol;
            
            AddressesCount = pack_.AddressesCount;
            AddressSize = pack_.AddressSize;
            UseGroupAddress = pack_.UseGroupAddress;
            AddressTo = pack_.AddressTo;
            AddressFrom = pack_.AddressFrom;

            UseTransportProtocol = pack_.UseTransportProtocol;
            
            PortsCount = pack_.PortsCount;
            PortSize = pack_.PortSize;
            PortTo = pack_.PortTo;
            PortFrom = pack_.PortFrom;
            
            // The lists are new, so adding or removing keys does not affect the source packet. The
            // byte[] values in them stay shared with the source.
            TransportServiceList = new SortedList<byte, byte[]>(pack_.TransportServiceList);
            NetServiceList = new SortedList<byte, byte[]>(pack_.NetServiceList);
            
            // Data is copied so the two packets can change their payloads independently. A null
            // payload stays null.
            Data = ( pack_.Data == null ) ? null : (byte[])pack_.Data.Clone();

            // Hashtable.Clone is shallow, so the attribute objects themselves are still shared
            // with the source packet.
            Attributes = (Hashtable)pack_.Attributes.Clone();
        }

        /// <summary>
        /// Возвращает копию пакета
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new Packet(this);
        }
        
        /// <summary>
        /// Упаковывает пакет для последующей обработки в каналах P1.
        /// Работает только на хоссте, на приемник пакеты принимаються уже упакованными,
        /// здесь только прием пакетов с операционного модуля
        /// </summary>
        /// <returns>ChannelPacket - упакованный пакет для передачи по P1</returns>
        public ChannelPacket Pack()
        {
            try
            {
                ChannelPacket ch_pack = new ChannelPacket();
                ch_pack.UseHamming = UseHamming;
                // When the network protocol is off, only Data is placed in the channel packet.
                ch_pack.UseOtherProtocol = !UseNetProtocol;

                int pos = 0;

                if (UseNetProtocol)
                {
                    // One header byte plus the address bytes, e.g. AddressesCount 2 and
                    // AddressSize 2 give 5 bytes.
                    byte[] buf = new byte[1 + AddressesCount * AddressSize];
                    pos = 0;

                    NetPacketHeader net_head = new NetPacketHeader();
                    net_head.AddressCount = AddressesCount;
                    net_head.AddressSize = AddressSize;
                    net_head.UseGroupAddress = UseGroupAddress;
                    net_head.UseTransportProtocol = UseTransportProtocol;
                    net_head.UseServices = (NetServiceList.Count > 0);
                    // The header bit is always set here, because UnPack rejects a header without
                    // it.
                    net_head.HeaderEnd = true;

                    buf[pos++] = net_head.Value;

                    // AddressSize 0 means no address bytes follow, whatever the count is. The
                    // header getter also reports the count as 0 in that case.
                    if (AddressSize > 0)
                    {
                        if (AddressesCount >= 1)
                        {
                            Lib.Memory.SetValue( (ulong)AddressTo, buf, pos, AddressSize );
                            pos += AddressSize;
                        }
                        // The second address is the source. It follows the destination and is
                        // written only when the count is exactly 2.
                        if (AddressesCount == 2) 
                        {
                            Lib.Memory.SetValue( (ulong)AddressFrom, buf, pos, AddressSize );
                            pos += AddressSize;
                        }
                    }

                    Lib.Memory.JoinArray(ref ch_pack.Data, buf);

                    if (NetServiceList.Count > 0)
                    {
                        ServiceHeader sh = new ServiceHeader();
                        // SortedList yields its entries in key order, so services go out sorted by
                        // key.
                        for (int i = 0; i < NetServiceList.Count; ++i )
                        {
                            // Each entry takes one header byte, one key byte and the value bytes;
                            // a null value, as UnPack stores for a key alone, has none.
                            byte[] value = NetServiceList.Values[i] ?? new byte[0];
                            buf = new byte[2 + value.Length];
                            pos = 0;
                               
                            // Length counts the key byte plus the value, e.g. a 3-byte value gives
                            // Length 4 and a 5-byte entry. Only 7 bits are kept, so a value longer
                            // than 126 bytes does not fit.
                            sh.Length = (byte)(buf.Length - 1);
                            // Only the last entry is marked with HeaderEnd, and UnPack stops at that
                            // mark.
                            sh.HeaderEnd = (i == (NetServiceList.Count-1));

                            buf[pos++] = sh.Value;
                            buf[pos++] = NetServiceList.Keys[i];
                             
                            Array.Copy(value, 0, buf, pos, value.Length);
                            Lib.Memory.JoinArray(ref ch_pack.Data, buf);
                        }
                    }
                    
                    if (UseTransportProtocol)
                    {
                        // The transport part uses the same layout as the network part, with ports
                        // in place of addresses.
                        buf = new byte[1 + PortsCount * PortSize];
                        pos = 0;

                        TransportPacketHeader trn_head = new TransportPacketHeader();
                        trn_head.PortsCount = PortsCount;
                        trn_head.PortSize = PortSize;
                        trn_head.UseServices = (TransportServiceList.Count > 0);
                        trn_head.HeaderEnd = true;

                        buf[pos++] = trn_head.Value;

                        if (PortSize > 0)
                        {
                            if (PortsCount >= 1)
                            {
                                Lib.Memory.SetValue((ulong)PortTo, buf, pos, PortSize );
                                pos += PortSize;
                            }
                            if (PortsCount == 2) 
                            {
                                Lib.Memory.SetValue((ulong)PortFrom, buf, pos, PortSize);
                                pos += PortSize;
                            }
                        }

                        Lib.Memory.JoinArray(ref ch_pack.Data, buf);

                        if (TransportServiceList.Count > 0)
                        {
                            ServiceHeader sh = new ServiceHeader();
                            for (int i = 0; i < TransportServiceList.Count; ++i )
                            {
                                byte[] value = TransportServiceList.Values[i] ?? new byte[0];
                                buf = new byte[2 + value.Length];
                                pos = 0;
                               
                                sh.Length = (byte)(buf.Length - 1);
                                sh.HeaderEnd = (i == (TransportServiceList.Count-1));

                                buf[pos++] = sh.Value;
                                buf[pos++] = TransportServiceList.Keys[i];
                             
                                Array.Copy(value, 0, buf, pos, value.Length);
                                Lib.Memory.JoinArray(ref ch_pack.Data, buf);
                            }
                        }
                    }
                }
              
                // The payload always goes last, so UnPack can treat every byte after the headers
                // as Data.
                Lib.Memory.JoinArray(ref ch_pack.Data, Data);

                return ch_pack;
            }
            catch(Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Заполняет пакет после приема из канала P1.
        /// Работает только на приемнике, на хост пакеты передаються уже распакованными,
        /// здесь только выдача пакетов в операционный модуль
        /// </summary>
        /// <param name="ch_pack"></param>
        /// <returns></returns>
        public bool UnPack(ChannelPacket ch_pack)
        {
            try
            {
                if ( ch_pack == null ) return false;

                UseHamming = ch_pack.UseHamming;
                UseNetProtocol = !ch_pack.UseOtherProtocol;

                // Every field is reset first, so nothing from an earlier packet survives when the
                // new one carries fewer parts.
                AddressesCount = 0;
                AddressSize = 0;
                UseGroupAddress = false;
                AddressTo = 0;
                AddressFrom = 0;

                UseTransportProtocol = false;

                PortsCount = 0;
                PortSize = 0;
                PortTo = 0;
                PortFrom = 0;

                TransportServiceList = new SortedList<byte, byte[]>();
                NetServiceList = new SortedList<byte, byte[]>();
                
                Data = null;

                int index = 0;

                bool loop = false;
                
                if (UseNetProtocol)
                {
                    // Принимаем пакет сетевого уровня
                    NetPacketHeader net_head = new NetPacketHeader(ch_pack.Data[index++]);
                    // A network header without the end bit is treated as invalid, and the whole
                    // packet is rejected.
                    if (!net_head.HeaderEnd) return false;

                    AddressesCount = net_head.AddressCount;
                    AddressSize = net_head.AddressSize;
                    UseGroupAddress = net_head.UseGroupAddress;
                    UseTransportProtocol = net_head.UseTransportProtocol;
                    loop = net_head.UseServices;

                    if (AddressSize > 0)
                    {
                        if (AddressesCount >= 1)
                        {
                            AddressTo = (Address)Lib.Memory.GetValue(ch_pack.Data, index, AddressSize);
                            index += AddressSize;
                        }
                        if (AddressesCount == 2)
                        {
                            AddressFrom = (Address)Lib.Memory.GetValue(ch_pack.Data, index, AddressSize);
                            index += AddressSize;
                        }
                    }

                    while (loop)
                    {
                        // A service Length of 0 ends the list without adding an entry.
                        ServiceHeader sh = new ServiceHeader(ch_pack.Data[index++]);
                        if (sh.Length > 0)
                        {
                            byte index_service = ch_pack.Data[index++];

                            byte[] service = null;
                            // A Length of 1 means a key with no value, and the entry is stored
                            // with a null value.
                            if (sh.Length > 1)
                            {
                                int len = sh.Length - 1;

                                service = new byte[len];
                                Array.Copy(ch_pack.Data, index, service, 0, len);
                                index += len;
                            }

                            NetServiceList.Add(index_service, service);
                            // The loop goes on until an entry carries HeaderEnd, so a list missing
                            // that bit runs on into the following bytes.
                            loop = (!sh.HeaderEnd);
                        }
                        else
                        {
                            loop = false;
                        }
                    }
                    
                    if (UseTransportProtocol)
                    {
                        TransportPacketHeader trn_head = new TransportPacketHeader(ch_pack.Data[index++]);
                        if (!trn_head.HeaderEnd) return false;

                        PortsCount = trn_head.PortsCount;
                        PortSize = trn_head.PortSize;
                        loop = trn_head.UseServices;

                        if (PortSize > 0)
                        {
                            if (PortsCount >= 1)
                            {
                                PortTo = (Address)Lib.Memory.GetValue(ch_pack.Data, index, PortSize);
                                index += PortSize;
                            }
                            if (PortsCount == 2)
                            {
                                PortFrom = (Address)Lib.Memory.GetValue(ch_pack.Data, index, PortSize);
                                index += PortSize;
                            }
                        }

                        while (loop)
                        {
                            ServiceHeader sh = new ServiceHeader(ch_pack.Data[index++]);
                            if (sh.Length > 0)
                            {
                                byte index_service = ch_pack.Data[index++];

                                byte[] service = null;
                                if (sh.Length > 1)
                                {
                                    int len = sh.Length - 1;

                                    service = new byte[len];
                                    Array.Copy(ch_pack.Data, index, service, 0, len);
                                    index += len;
                                }

                                TransportServiceList.Add(index_service, service);
                                loop = (!sh.HeaderEnd);
                            }
                            else
                            {
                                loop = false;
                            }
                        }
                    }
                }
              
                // Whatever follows the headers is the payload. If nothing remains, Data stays
                // null.
                int len_packet = ch_pack.Data.Length - index;
                if ( len_packet > 0 )
                {
                    Lib.Memory.JoinPartArray(ref Data, ch_pack.Data, index, len_packet);
                }
                
                return true;
            }
            catch(Exception)
            {
                return false;
            }
        }
    }
}
