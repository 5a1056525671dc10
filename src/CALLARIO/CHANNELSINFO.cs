using System;

namespace CALLARIO
{
	/// <summary>
	/// Класс предназначен для хранения информации о выбранных каналах и соответствующих им телефонных номерах
	/// </summary>
    public class CHANNELSINFO : System.ICloneable
    {
        /// <summary>
        /// Описывает комбинацию каналов, необходимых для дублирования.
        /// </summary>
        public struct CHANNELS_MASK
        {
            /// <summary>
            /// Значение выбранных каналов относительно allchannels.
            /// </summary>
            private byte m_value;

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="chnls_"> Комбинация каналов. </param>
            public CHANNELS_MASK(byte chnls_)
            {
                m_value = chnls_;
            }

            /// <summary>
            /// Конструктор.
            /// </summary>
            /// <param name="mask"> Комбинация каналов. </param>
            public CHANNELS_MASK(CHANNELS_MASK mask)
            {
                m_value = mask.m_value;
            }

            /// <summary>
            /// Создание экземпляра класса маски каналов на основе порядкового номера канала.
            /// </summary>
            /// <param name="i"> Порядковый номер канала. </param>
            public CHANNELS_MASK(int i)
            {
                // Indexes outside 0..7 give an empty mask instead of throwing.
                if (i < 0 || i >= 8)
                {
                    this.m_value = 0;
                    return;
                }

                this.m_value = (byte)(1 << i);
            }

            /// <summary>
            /// Неявное приведение от типа byte к типу CHANNELS_MASK.
            /// </summary>
            /// <param name="v"> Значение маски каналов. </param>
            /// <returns> Объект типа CHANNELS_MASK. </returns>
            public static implicit operator CHANNELS_MASK(byte v)
            {
                return new CHANNELS_MASK(v);
            }

            /// <summary>
            /// Неявное приведение к типу byte.
            /// </summary>
            /// <param name="c"> Маска каналов. </param>
            /// <returns> Приведенное к byte значение. </returns>
            public static implicit operator byte(CHANNELS_MASK c)
            {
                return c.m_value;
            }

            /// <summary>
            /// Заменяет текущую комбинацию новой.
            /// </summary>
            /// <param name="mask"> Комбинация каналов. </param>
            public void Set(CHANNELS_MASK mask)
            {
                m_value = mask.m_value;
            }

            /// <summary>
            /// Добавляет к текущей комбинации каналы из указанной.
            /// </summary>
            /// <param name="mask"> Комбинация каналов. </param>
            public void Add(CHANNELS_MASK mask)
            {
                m_value |= mask.m_value;
            }

            /// <summary>
            /// Вычитает из текущей комбинации каналы из указанной.
            /// </summary>
            /// <param name="mask"> Комбинация каналов. </param>
            public void Sub(CHANNELS_MASK mask)
            {
                // The complement is taken in int and cut back to byte, so only the low 8 bits
                // remain.
                m_value = (byte)(m_value & ~mask.m_value);
            }

            /// <summary>
            /// Проверяет, существует ли в комбинации канал по данному индексу.
            /// </summary>
            /// <param name="i"> Индекс канала.</param>
            /// <returns> true - канал есть, false - каналов нет. </returns>
            public bool IsContainIndex(int i)
            {
                if (i < 0 || i >= 8) return false;

                return (m_value & (1 << i)) != 0;
            }

            /// <summary>
            /// Пересекаются ли две маски.
            /// </summary>
            /// <param name="mask_"> Маска, пересечение с которой проверяется. </param>
            /// <returns> true - маски пересекаются, false - маски не пересекаются. </returns>
            public bool IsCorrelateWith(CHANNELS_MASK mask_)
            {
                return (m_value & mask_.m_value) != 0;
            }

            /// <summary>
            /// Включает ли данная маска указанную.
            /// </summary>
            /// <param name="mask_"> Маска, вхождение которой проверяется. </param>
            /// <returns> true - вложенная маска включена в рассматриваемую, false - невключена. </returns>
            public bool IsContainIt(CHANNELS_MASK mask_)
            {
                // An empty mask_ always counts as contained.
                return (m_value & mask_.m_value) == mask_.m_value;
            }

            /// <summary>
            /// Включена ли данная маска в указанную.
            /// </summary>
            /// <param name="mask_"> Маска, в которую проверяется вхождение. </param>
            /// <returns> true - рассматриваемая маска включена в указанную, false - невключена. </returns>
            public bool IsContainedIn(CHANNELS_MASK mask_)
            {
                // An empty mask is contained in any mask.
                return (m_value & mask_.m_value) == m_value;
            }

            /// <summary>
            /// Пустая маска каналов.
            /// </summary>
            public static readonly CHANNELS_MASK NONE = new CHANNELS_MASK();

            /// <summary>
            /// Маска 1-го канала Р1.
            /// </summary>
            public static readonly CHANNELS_MASK RADIO1 = new CHANNELS_MASK(0);

            /// <summary>
            /// Маска 2-го канала Р2.
            /// </summary>
            public static readonly CHANNELS_MASK RADIO2 = new CHANNELS_MASK(1);

            /// <summary>
            /// Маска 3-го канала Р3.
            /// </summary>
            public static readonly CHANNELS_MASK RADIO3 = new CHANNELS_MASK(2);

            /// <summary>
            /// Маска 4-го канала Р4.
            /// </summary>
            public static readonly CHANNELS_MASK RADIO4 = new CHANNELS_MASK(3);

            /// <summary>
            /// Маска телефонного канала 1 - "CH1".
            /// </summary>
            public static readonly CHANNELS_MASK MODEM = new CHANNELS_MASK(4);

            /// <summary>
            /// Маска телефонного канала 2 - "CH2".
            /// </summary>
            public static readonly CHANNELS_MASK SMS = new CHANNELS_MASK(5);

            /// <summary>
            /// Маска телефонного канала 3 - "CH3".
            /// </summary>
            public static readonly CHANNELS_MASK INTERNET = new CHANNELS_MASK(6);

            /// <summary>
            /// Маска телефонного канала 4 - "CH4".
            /// </summary>
            public static readonly CHANNELS_MASK RESERVE = new CHANNELS_MASK(7);

            #region Операторы оперирования с масками

            /// <summary>
            /// Операция объединения каналов.
            /// </summary>
            /// <param name="a"> Операнд 1. </param>
            /// <param name="b"> Операнд 2. </param>
            /// <returns> Объединенная маска. </returns>
            public static CHANNELS_MASK operator +(CHANNELS_MASK a, CHANNELS_MASK b)
            {
                return new CHANNELS_MASK((byte)(a.m_value | b.m_value));
            }

            /// <summary>
            /// Операция исключения каналов.
            /// </summary>
            /// <param name="a"> Операнд 1. </param>
            /// <param name="b"> Операнд 2. </param>
            /// <returns> Маска из 1-го операнда, из которой исключены значения 2-го. </returns>
            public static CHANNELS_MASK operator -(CHANNELS_MASK a, CHANNELS_MASK b)
            {
                return new CHANNELS_MASK((byte)(a.m_value & ~b.m_value));
            }

            /// <summary>
            /// Операция установки каналов.
            /// </summary>
            /// <param name="a"> Операнд 1. </param>
            /// <param name="b"> Операнд 2. </param>
            /// <returns> Маска каналов, в которой установлены все значения из первого и второго операнда. </returns>
            public static CHANNELS_MASK operator |(CHANNELS_MASK a, CHANNELS_MASK b)
            {
                return new CHANNELS_MASK((byte)(a.m_value | b.m_value));
            }

            /// <summary>
            /// Операция пересечения каналов.
            /// </summary>
            /// <param name="a"> Операнд 1. </param>
            /// <param name="b"> Операнд 2. </param>
            /// <returns> Маска каналов, в которой установлены те каналы из обоих операндов, которые были
            /// установлены в обоих. </returns>
            public static CHANNELS_MASK operator &(CHANNELS_MASK a, CHANNELS_MASK b)
            {
                return new CHANNELS_MASK((byte)(a.m_value & b.m_value));
            }

            /// <summary>
            /// Операция исключения общих значений.
            /// </summary>
            /// <param name="a"> Операнд 1. </param>
            /// <param name="b"> Операнд 2. </param>
            /// <returns> Маска каналов, в которой установлены только те каналы, которые были установлены
            /// только в одном из операндов. </returns>
            public static CHANNELS_MASK operator ^(CHANNELS_MASK a, CHANNELS_MASK b)
            {
                return new CHANNELS_MASK((byte)(a.m_value ^ b.m_value));
            }

            /// <summary>
            /// Операция сброса маски каналов.
            /// </summary>
            /// <param name="a"> Операнд 1. </param>
            /// <returns> Маска каналов, в которой установлены те значения, которые были сброшены
            /// в рассматриваемом операнде. </returns>
            public static CHANNELS_MASK operator ~(CHANNELS_MASK a)
            {
                // Flips all eight bits; for example, the RADIO1 mask 0x01 becomes 0xFE.
                return new CHANNELS_MASK((byte)(~a.m_value));
            }

            #endregion
        }

		/// <summary>
		/// Выбранные каналы радиосвязи.
		/// </summary>
		public CHANNELS_MASK ChannelsMask;

		/// <summary>
		/// Используемые телефонные номера.
		/// </summary>
		public string PhoneNumber;

		public CHANNELSINFO()
		{
			this.ChannelsMask = CHANNELS_MASK.NONE;
			this.PhoneNumber = "";
		}

		public CHANNELSINFO(CHANNELS_MASK _mask, string _phone)
		{
			this.ChannelsMask = _mask;
			this.PhoneNumber = _phone;
		}

		public CHANNELSINFO(CHANNELSINFO _ch)
		{
			this.ChannelsMask = _ch.ChannelsMask;
			this.PhoneNumber = _ch.PhoneNumber;
		}

		/// <summary>
		/// Создание копии объекта.
		/// </summary>
		/// <returns> Копия объекта. </returns>
		public object Clone()
		{
			// The mask is a value type and the phone number an immutable string, so a shallow copy
			// is independent.
			return this.MemberwiseClone();
		}
    }
}
