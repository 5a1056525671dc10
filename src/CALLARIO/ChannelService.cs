/*
 * Converts between the CHANNELS net-service record in a packet's NetServiceList and a CHANNELSINFO
 * object in packet.Attributes under AttributeName. Upward packets get the record parsed into the
 * attribute, and the service entry is removed. Downward packets get the attribute serialized into
 * a service record, and the attribute is removed. The record is a zero code byte, the channels
 * mask byte, the phone number bytes and a closing zero.
 */
using System.Collections.Generic;
using System.Text;

namespace CALLARIO
{
    public sealed class ChannelService : NetService
    {
        public const string AttributeName = "ChannelsInfo";

        //конструктор
        public ChannelService()
            : base(false, new Filter[1], new Filter[1])
        {
            // Each array holds a single filter, so a handler receives flt 0 when this filter
            // matches. This one requires the net protocol and a CHANNELS entry in NetServiceList.
            UpFilterArray[0] = new Filter();
            //работает с этим протоколом
            UpFilterArray[0].UseNetProtocol = FTYPE.ONLY;
            //и этой службой
            UpFilterArray[0].UseSelectedNetService = FTYPE.ONLY;
            UpFilterArray[0].NetService = NET_SERVICE_ID.CHANNELS;

            // Because the filter requires the ChannelsInfo attribute, ReceiveDownPacketHandler can
            // index Attributes[AttributeName] directly for flt 0.
            DownFilterArray[0] = new Filter();
            //работает с этим протоколом
            DownFilterArray[0].UseNetProtocol = FTYPE.ONLY;
            //и этим атрибутом
            DownFilterArray[0].ContainAttribute = AttributeName;
        }
        //деструктор
        ~ChannelService()
        {

        }

        //обработчик восходящих пакетов
        protected override void ReceiveUpPacketHandler(ref Packet packet, int flt)
        {
            switch (flt)
            {
                // The record must start with a zero byte. The phone text runs from byte 2 up to,
                // but not including, the last byte: [0, mask, '1', '2', 0] yields "12". A 3-byte
                // record, or a zero at byte 2, yields "". Records that fail these checks stay in
                // the list untouched.
                case 0:
                    //получаем запись услуги
                    byte[] arr_ = packet.NetServiceList[ (byte)NET_SERVICE_ID.CHANNELS];
                    //если услуга есть
                    if (arr_ != null && arr_.Length >= 2 && arr_[0] == 0)
                    {
                        //заполняем структуру
                        CHANNELSINFO chNfo = new CHANNELSINFO((CHANNELSINFO.CHANNELS_MASK)arr_[1],
                            ( arr_.Length > 3 && arr_[2] != 0 )? Encoding.Default.GetString(arr_, 2, arr_.Length - 3) : "");

                        //добавляем атрибут к пакету
                        if (packet.Attributes.ContainsKey( AttributeName ))
                            packet.Attributes[AttributeName] = chNfo;
                        else
                            packet.Attributes.Add( AttributeName, chNfo );
                        //удаляем услугу
                        packet.NetServiceList.Remove( (byte)NET_SERVICE_ID.CHANNELS );
                    }
                    break;
 			}
       }
        //обработчик нисходящих пакетов
        protected override void ReceiveDownPacketHandler(ref Packet packet, int flt)
        {
            switch (flt)
            {
                case 0:
                    {
                        CHANNELSINFO chNfo = (CHANNELSINFO)packet.Attributes[AttributeName];
                        int index = 0;
                        int len = chNfo.PhoneNumber != null ? chNfo.PhoneNumber.Length : 0;
                        // The buffer is sized from the phone string's character count plus the
                        // code, mask and closing bytes. "12" gives [0, mask, '1', '2', 0], and a
                        // null phone gives [0, mask, 0].
                        byte[] arr_ = new byte[2 + len + 1];
                        //заносим код обращения
                        arr_[index++] = 0;
                        arr_[index++] = (byte)chNfo.ChannelsMask;
                        if (len > 0)
                        {
                            byte[] phone_bytes = Encoding.Default.GetBytes( chNfo.PhoneNumber );
                            foreach (byte bt in phone_bytes)
                                arr_[index++] = bt;
                        }
                        //конец
                        arr_[index] = 0;
                        //добавляем услугу к пакету
                        if (packet.NetServiceList.ContainsKey( (byte)NET_SERVICE_ID.CHANNELS ))
                            packet.NetServiceList[(byte)NET_SERVICE_ID.CHANNELS] = arr_;
                        else
                            packet.NetServiceList.Add( (byte)NET_SERVICE_ID.CHANNELS, arr_ );
                        //удаляем атрибут
                        packet.Attributes.Remove(AttributeName);
                    }
                    break;
            }
        }


    }
}
