using System;
using Lib;

namespace CALLARIO
{
    /// <summary>
    /// Кодер канального кадра: заголовок ChannelPacketHeader (2 байта, младший вперед),
    /// данные и CRC16 по заголовку и данным (младший байт вперед).
    /// </summary>
    public class ChannelEncoder
    {
        /// <summary>
        /// Начальное значение CRC
        /// </summary>
        public ushort ConstCRC = CRC16_Pellaren.DefaultConst;

        /// <summary>
        /// Кодирует канальный пакет в кадр
        /// </summary>
        /// <param name="ch_packet">Канальный пакет</param>
        /// <returns>Октеты кадра или null, если пакета нет</returns>
        public byte[] SetPacket(ChannelPacket ch_packet)
        {
            if (ch_packet == null)
                return null;

            ChannelPacketHeader header = new ChannelPacketHeader(ref ch_packet);
            int len = header.Length;
            byte[] frame = new byte[2 + len + 2];
            Memory.SetUshort(header.Value, frame, 0);
            if (len > 0)
                Array.Copy(ch_packet.Data, 0, frame, 2, len);

            CRC16_Pellaren crc = new CRC16_Pellaren();
            crc.Set(ConstCRC);
            crc.AddBlock(frame, 0, 2 + len);
            crc.GetValue(frame, 2 + len);
            return frame;
        }
    }

    /// <summary>
    /// Декодер канальных кадров. Хранит неполный кадр между порциями и отбрасывает
    /// октеты, не прошедшие проверку CRC, до начала правильного кадра.
    /// </summary>
    public class ChannelDecoder
    {
        /// <summary>
        /// Начальное значение CRC
        /// </summary>
        public ushort ConstCRC = CRC16_Pellaren.DefaultConst;

        //накопленные октеты
        private byte[] buffer;

        /// <summary>
        /// Добавляет принятые октеты
        /// </summary>
        /// <param name="portion">Порция октетов</param>
        /// <returns>Канальный пакет, если кадр принят целиком, иначе null</returns>
        public ChannelPacket AddPortion(byte[] portion)
        {
            Memory.JoinArray(ref buffer, portion);
            if (buffer == null)
                return null;

            //первое смещение, кадр с которого еще не принят целиком
            int keep = buffer.Length;
            for (int start = 0; start < buffer.Length; start++)
            {
                ChannelPacketHeader header = new ChannelPacketHeader(
                    (start + 2 <= buffer.Length) ? Memory.GetUshort(buffer, start) : (ushort)0);
                int end = start + 2 + header.Length + 2;
                if (end > buffer.Length)
                {
                    keep = Math.Min(keep, start);
                    continue;
                }

                CRC16_Pellaren crc = new CRC16_Pellaren();
                crc.Set(ConstCRC);
                if (crc.AddBlock(buffer, start, end - start - 2) != Memory.GetUshort(buffer, end - 2))
                    continue;

                byte[] data = new byte[header.Length];
                Array.Copy(buffer, start + 2, data, 0, data.Length);
                Memory.RestrictArray(ref buffer, end, buffer.Length - end);
                return new ChannelPacket(data, header.UseOtherProtocol, header.UseHamming);
            }

            Memory.RestrictArray(ref buffer, keep, buffer.Length - keep);
            return null;
        }
    }
}
