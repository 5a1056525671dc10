namespace CALLARIO
{
	/// <summary>
    /// Заголовок сетевого уровня пакета
    /// </summary>
    public struct NetPacketHeader
    {
        byte m_value;

        /// <summary>
        /// Простой конструктор.
        /// </summary>
        /// <param name="value">byte значение</param>
        public NetPacketHeader(byte value)
        {
            m_value = value;
        }

        /// <summary>
        /// Значение
        /// </summary>
        public byte Value { get { return m_value; } set { m_value = value; } }

        /// <summary>
        /// Размер байт адреса
        /// </summary>
        public byte AddressSize { get { return (byte)(m_value & 0x7); } set { m_value = (byte)((m_value & ~7) | (value & 7)); } }

        /// <summary>
        /// Кол-во адресов в заголовке
        /// </summary>
        public byte AddressCount { get { return (byte)((AddressSize == 0) ? 0 : ((m_value & 8) == 0) ? 2 : 1); } set { m_value = (byte)((value & 1) == 0 ? m_value & ~8 : m_value | 8); } }

        /// <summary>
        /// Признак использования группового адреса
        /// </summary>
        public bool UseGroupAddress
        {
            get { return ((m_value & 16) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 16) : (byte)(m_value & ~16)); }
        }

        /// <summary>
        /// Признак использования протокола транспортного уровня
        /// </summary>
        public bool UseTransportProtocol
        {
            get { return ((m_value & 32) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 32) : (byte)(m_value & ~32)); }
        }

        /// <summary>
        /// Признак наличия служебных данных
        /// </summary>
        public bool UseServices
        {
            get { return ((m_value & 64) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 64) : (byte)(m_value & ~64)); }
        }

        /// <summary>
        /// Признак конца заголовка сетевого уровня ( если служебные данные переходят в транспортный )
        /// </summary>
        public bool HeaderEnd
        {
            get { return ((m_value & 128) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 128) : (byte)(m_value & ~128)); }
        }
    }

    /// <summary>
    /// Заголовок транспортного уровня
    /// </summary>
    public struct TransportPacketHeader
    {
        byte m_value;

        /// <summary>
        /// Простой конструктор.
        /// </summary>
        /// <param name="value">byte значение</param>
        public TransportPacketHeader(byte value)
        {
            m_value = value;
        }

        /// <summary>
        /// Значение
        /// </summary>
        public byte Value { get { return m_value; } set { m_value = value; } }

        /// <summary>
        /// Размер байт порта
        /// </summary>
        public byte PortSize { get { return (byte)(m_value & 0x7); } set { m_value = (byte)((m_value & ~7) | (value & 7)); } }
        
        /// <summary>
        /// Кол-во портов в заголовке
        /// </summary>
        public byte PortsCount { get { return (byte)((PortSize == 0) ? 0 : ((m_value & 8) == 0) ? 2 : 1); } set { m_value = (byte)((value & 1) == 0 ? m_value & ~8 : m_value | 8); } }

        /// <summary>
        /// Признак наличия служебных данных
        /// </summary>
        public bool UseServices
        {
            get { return ((m_value & 64) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 64) : (byte)(m_value & ~64)); }
        }

        /// <summary>
        /// Признак конца заголовка транспортного уровня ( если служебные данные переходят в поле данных пакета )
        /// </summary>
        public bool HeaderEnd
        {
            get { return ((m_value & 128) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 128) : (byte)(m_value & ~128)); }
        }
    }

    /// <summary>
    /// Заголовок служебных данных 
    /// </summary>
    public struct ServiceHeader
    {
        byte m_value;

        /// <summary>
        /// Простой конструктор.
        /// </summary>
        /// <param name="value">byte значение</param>
        public ServiceHeader(byte value)
        {
            m_value = value;
        }

        /// <summary>
        /// Значение
        /// </summary>
        public byte Value { get { return m_value; } set { m_value = value; } }

        /// <summary>
        /// Длинна данных включая индексный байт
        /// </summary>
        public byte Length { get { return (byte)(m_value & 0x7F); } set { m_value = (byte)((m_value & 0x80) | (value & 0x7F)); } }

        /// <summary>
        /// Признак конца общего заголовка
        /// </summary>
        public bool HeaderEnd
        {
            get { return ((m_value & 128) != 0); }
            set { m_value = (byte)(value ? (byte)(m_value | 128) : (byte)(m_value & ~128)); }
        }
    }
}
