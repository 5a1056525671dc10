namespace CALLARIO
{
	/// <summary>
	/// Идентификатор управляемого объекта.
	/// </summary>
	public struct HandlerId
    {
        /// <summary>
        /// Значение идентификатора.
        /// </summary>
        private ushort m_value;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public HandlerId(ushort value_)
        {
            m_value = value_;
        }

        /// <summary>
        /// Конструктор.
        /// </summary>
        public HandlerId(HandlerId header_)
        {
            m_value = header_.m_value;
        }

        /// <summary>
        /// High byte holds the target type and low byte the object number; for example, type 2 with
        /// number 5 gives 0x0205, so every object of a type sorts between that type's 0x??00 and
        /// 0x??FF.
        /// </summary>
        public HandlerId(TARGET_OBJ_ID target_id_, byte id_)
        {
            m_value = (ushort)( ((ushort)target_id_ << 8) & 0xff00 |
                                (ushort)(id_ & 0xff) );
        }

        /// <summary>
        /// Производит доступ к храимому значению.
        /// </summary>
        public ushort Value
        {
            get { return m_value; }
            // Masking with 0xffff keeps the value unchanged, as it already fits a ushort.
            set { m_value = (ushort)(value & 0xffff); }
        }

        /// <summary>
        /// Производит доступ к храимому значению.
        /// </summary>
        public ushort FullId
        {
            get { return m_value; }
            set { m_value = (ushort)(value & 0xffff); }
        }

        /// <summary>
        /// Производит доступ к номеру объекта.
        /// </summary>
        public byte Id
        {
            get { return (byte)(m_value & 0xff); }
            // Replaces only the low byte, keeping the target type.
            set { m_value = (ushort)( (m_value & 0xff00) | (value & 0xff) ); }
        }

        /// <summary>
        /// Производит доступ к типу объекта.
        /// </summary>
        public TARGET_OBJ_ID TargetId
        {
            get { return (TARGET_OBJ_ID)(byte)( (m_value >> 8) & 0xff ); }
            set
            {
                // Replaces only the high byte, keeping the object number.
                m_value = (ushort)( (m_value & 0xff) |
                                    (((byte)value << 8) & 0xff00) );
            }
        }
    }
}
