using System;

namespace CALLARIO
{
	//Базовый класс физического канала
	public abstract partial class Channel : TargetObject, ITarget
	{
		//последний идентификатор канала
		private static byte LastId;
		//идентификатор канала
		private Channel.Index channel_id;

		//обрабатывающая процедура пакетов направляющихся к каналу
		protected abstract void ReceivePacketHandler( Packet packet );

		//конструктор
		protected Channel( Channel.Index id_ ) : base( TARGET_OBJ_ID.CHANNEL, ++LastId )
		{
			channel_id = id_;
		}

		//деструктор
		~Channel()
		{
		}

		//идентификатор канала
		public Channel.Index ChannelID
		{
			// The channel is also its bit index in Mask: channel i maps to bit i-1.
			get{ return channel_id; }
		}

		//отправка пакета на сетевой уровень
		protected bool SendPacket( Packet packet )
		{
			//указываем откуда он поступил
			packet.ChannelFrom = ChannelID;
			IManager manager = ((ITarget)this).Manager;
			// Returns false when no manager is attached, so packets are dropped without an error.
			return manager != null && manager.SendUp( packet );
		}

		//обработчик нисходящих пакетов
		void ITarget.ReceiveDownHandler( ref Packet packet_ )
		{
			//если пакет предназначен этому каналу
			if ( packet_ != null && packet_.ChannelTo == ChannelID )
				ReceivePacketHandler( packet_ );
		}

		//Индекс канала
		public struct Index
		{
			/// <summary>
			/// Indexes start at 1. 0 means no channel and maps to an empty mask.
			/// </summary>
			public const byte None = 0;
			public const byte First = 1;
			public const byte COM1 = 1;
			public const byte COM2 = 2;
			public const byte INET1 = 3;
			public const byte INET2 = 4;
			public const byte Limit = 5;

			private byte m_value;

			//Конструктор
			public Index( byte v )
			{
				m_value = v;
			}

			//Конструктор
			public Index( Index idx )
			{
				m_value = idx.m_value;
			}

			//Приведение (преобразование) объекта из byte к объекту Index
			public static implicit operator Index( byte v ) { return new Index( v ); }
			//Приведение (преобразование) объекта из Index к byte
			public static implicit operator byte( Index c ) { return c.m_value; }
		}

		//Маска каналов
		public struct Mask
		{
			private byte m_value;

			//Конструктор
			public Mask( byte v )
			{
				m_value = v;
			}

			//Конструктор
			public Mask( Mask mask )
			{
				m_value = mask.m_value;
			}

			//Приведение (преобразование) объекта из byte к объекту Mask
			public static implicit operator Mask( byte v ) { return new Mask( v ); }
			//Приведение (преобразование) объекта из Mask к byte
			public static implicit operator byte( Mask c ) { return c.m_value; }

			//получение маски по индексу канала
			public static Mask GetFromIndex( Index i )
			{
				Mask mask = new Mask();
				// Only indexes 1 to 8 fit in a byte mask. Any other index gives NONE. COM2 (2)
				// gives 0x02.
				if ( i >= 1 && i < 9 )
					mask.m_value = (byte)( 1 << ( i - 1 ) );
				return mask;
			}

			//установить маску
			public void Set( Mask mask )
			{
				m_value = mask.m_value;
			}

			//добавить маску
			public void Add( Mask mask )
			{
				m_value |= mask.m_value;
			}

			//исключить маску
			public void Sub( Mask mask )
			{
				m_value = (byte)( m_value & ~mask.m_value );
			}

			//содержит ли маска канал с индексом
			public bool IsContainIndex( Index i )
			{
				return i >= 1 && i < 9 && ( m_value & 1 << ( i - 1 ) ) != 0;
			}

			//пересекается ли с маской
			public bool IsCorrelateWith( Mask mask_ )
			{
				return ( m_value & mask_.m_value ) != 0;
			}

			//содержит ли маску целиком
			public bool IsContainIt( Mask mask_ )
			{
				// True when every bit of mask_ is set here. An empty mask_ is always contained.
				return ( m_value & mask_.m_value ) == mask_.m_value;
			}

			//содержится ли в маске целиком
			public bool IsContainedIn( Mask mask_ )
			{
				// True when this mask has no bits outside mask_. An empty mask is contained in any
				// mask.
				return ( m_value & mask_.m_value ) == m_value;
			}

			/// <summary>
			/// The plus operator is a union and the minus operator a difference. COM1 + COM2 gives
			/// 0x03.
			/// </summary>
			public static Mask operator +( Mask a, Mask b ) { return new Mask( (byte)( a.m_value | b.m_value ) ); }
			public static Mask operator -( Mask a, Mask b ) { return new Mask( (byte)( a.m_value & ~b.m_value ) ); }
			public static Mask operator |( Mask a, Mask b ) { return new Mask( (byte)( a.m_value | b.m_value ) ); }
			public static Mask operator &( Mask a, Mask b ) { return new Mask( (byte)( a.m_value & b.m_value ) ); }
			public static Mask operator ^( Mask a, Mask b ) { return new Mask( (byte)( a.m_value ^ b.m_value ) ); }
			public static Mask operator ~( Mask a ) { return new Mask( (byte)~a.m_value ); }

			public static readonly Mask NONE = new Mask();
			public static readonly Mask COM1 = new Mask( (byte)1 );
			public static readonly Mask COM2 = new Mask( (byte)2 );
			public static readonly Mask INET1 = new Mask( (byte)4 );
			public static readonly Mask INET2 = new Mask( (byte)8 );
			public static readonly Mask ALL_COM = COM1 + COM2;
			public static readonly Mask ALL_INET = INET1 + INET2;
			/// <summary>
			/// ALL equals 0x0F and covers only the four defined channels. Filter.Filtration treats
			/// this value as "no channel restriction".
			/// </summary>
			public static readonly Mask ALL = ALL_COM + ALL_INET;
		}
	}
}
