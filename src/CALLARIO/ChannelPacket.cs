namespace CALLARIO
{
    /// <summary>
    /// Канальный пакет 
    /// </summary>
    public class ChannelPacket
    {	
        /// <summary>
        /// Флаг Включения хемминга 
        /// </summary>
        public bool  UseHamming;

        /// <summary>
        /// Флаг использования протоколов следующего уровня
        /// </summary>
        public bool UseOtherProtocol;
        
        /// <summary>
        /// Данные 
        /// </summary>
        public byte[] Data;
        
        /// <summary>
        /// Создает канальный пакет
        /// </summary>
        /// <param name="data">Массив данных</param>
        /// <param name="otherProt">Флаг использования протколов след. ур. </param>
        /// <param name="hamming">Флаг включения хемминга</param>
        public ChannelPacket(byte[] data, bool otherProt, bool hamming)
        {
            Data = data;
            UseOtherProtocol = otherProt;
            UseHamming = hamming;
        }

        /// <summary>
        /// Создает пустой канальный пакет
        /// </summary>
        public ChannelPacket() : this(null, false, false) { }
        
        /// <summary>
        /// возвращает копию канального пакета
        /// </summary>
        /// <returns>Копия пакета</returns>
        public object Clone()
        {
            // MemberwiseClone is shallow, so the copy shares the same Data array.
            return MemberwiseClone();
        }
    }
    
    /// <summary>
    /// Заголовок канального пакета
    /// </summary>
    public struct ChannelPacketHeader
    {
        ushort m_value;

        /// <summary>
        /// Простой конструктор.
        /// </summary>
        /// <param name="value">ushort значение</param>
        public ChannelPacketHeader(ushort value)
        {
            m_value = value;
        }

        /// <summary>
        /// Конструктор, создает заголовок из семантических данных
        /// </summary>
        /// <param name="len">Длинна пакета ( не менее 2 байт )</param>
        /// <param name="otherProt">Флаг включения протокола сл. ур. </param>
        /// <param name="hamming">Флаг включения хемминга</param>
        public ChannelPacketHeader(ushort len, bool otherProt, bool hamming)
        {
            m_value = 0;

            // Length has to be set first because its setter replaces the whole value and would
            // wipe the flags set after it.
            Length = len;
            UseOtherProtocol = otherProt;
            UseHamming = hamming;
        }
        
        /// <summary>
        ///  Конструктор, создает заголовок из пакета
        /// </summary>
        /// <param name="ch_pack">Канальный пакет</param>
        public ChannelPacketHeader(ref ChannelPacket ch_pack)
        {
            m_value = 0;

            // For a null packet, or a packet without data, the header stays all zero.
            if (ch_pack != null && ch_pack.Data != null)
            {
                // Lengths above 8191 lose their high bits, e.g. 8200 is stored as 8.
                Length = (ushort)ch_pack.Data.Length;
                UseOtherProtocol = ch_pack.UseOtherProtocol;
                UseHamming = ch_pack.UseHamming;
            }
        }

        /// <summary>
        /// Значение
        /// </summary>
        public ushort Value { get { return m_value; } set { m_value = value; } }

        /// <summary>
        /// Длина, максимальная длинна пакета 8191 байт
        /// </summary>
        public ushort Length { get { return (ushort)(m_value & 0x1FFF); }
                               // This assignment clears both flag bits as well, not only the
                               // length field.
                               set { m_value = (ushort)(value & 0x1FFF); }
                             }
        
        /// <summary>
        /// Флаг включения хемминга
        /// </summary>
        public bool UseHamming
        {
            get { return ((m_value & 0x2000) != 0); }
            set { m_value = (ushort)(value ? (ushort)(m_value | 0x2000) : (ushort)(m_value & ~0x2000)); }
        }

        /// <summary>
        /// Флаг использования протоколов следующего уровня
        /// </summary>
        public bool UseOtherProtocol
        {
            get { return ((m_value & 0x8000) != 0); }
            set { m_value = (ushort)(value ? (ushort)(m_value | 0x8000) : (ushort)(m_value & ~0x8000)); }
        }
    }
}
