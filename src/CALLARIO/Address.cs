namespace CALLARIO
{
	//Структура, описывающая адрес
	public struct Address										
	{
		/// <summary>
		/// Holds up to 8 bytes. The ushort conversion keeps only the low 2 bytes.
		/// </summary>
		private ulong m_value;						//значение адреса
			
		//Конструктор
		public Address( ushort v)							//значение адреса
		{
			m_value = v;
		}

		//Конструктор
		public Address( ulong v)							//значение адреса
		{
			m_value = v;
		}

		//Конструктор
		public Address( Address idx)							//исходный адрес
		{
			m_value = idx.m_value;
		}
			

		//Приведение (преобразование) объекта из ushort к объекту Address
		public static implicit operator Address(ushort v) { return new Address(v); }
		//Приведение (преобразование) объекта из Address к ushort
		public static implicit operator ushort(Address c) { return (ushort)c.m_value; }
		//Приведение (преобразование) объекта из ulong к объекту Address
		public static implicit operator Address(ulong v) { return new Address(v); }
		//Приведение (преобразование) объекта из Address к ulong
		public static implicit operator ulong(Address c) { return c.m_value; }

		//выдает широковещательный адрес стандартной (необходимой) длинны
		public static Address Multicast( byte addr_size )
		{
			if (addr_size > 7)
				addr_size = 7;
			// The broadcast address is all ones over addr_size bytes, with a maximum of 7. Size 2
			// gives 0xFFFF and size 0 gives 0.
			return new Address( ( (ulong)0xFFFFFFFFFFFFFF ) >>  ( ( 7 - addr_size ) * 8 ) );
		}
	}
}
