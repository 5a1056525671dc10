namespace CALLARIO
{
	//Структура, описывающая код команды
	public struct Command									
	{
		private byte m_value;						//код команды
			
		//Конструктор
		public Command( byte v)							//код команды
		{
			m_value = v;
		}
			
			
		//Приведение (преобразование) объекта из byte к объекту Command
		public static implicit operator Command(byte v) { return new Command(v); }
		//Приведение (преобразование) объекта из Command к byte
		public static implicit operator byte(Command c) { return c.m_value; }
			
		//свойство value
		public byte Value
		{
			get{ return m_value; }
			set{ m_value = value; }
		}
			
		//команда коды

		public static readonly Command CHECK_CONNECT = 0x00;
		public static readonly Command STATE = 0x01;
		public static readonly Command RESET = 0x02;
		public static readonly Command RECEIPT = 0x03;
		public static readonly Command GET_IDENTIFIER = 0x04;
		
		//код команды без признака ответа
		public Command Code
		{
			// Bit 7 marks an answer. Code clears it and Answer sets it, so STATE (0x01) answers as
			// 0x81.
			get{ return new Command( (byte)(m_value & 0x7F) ); }
		}

		//процедура преобразовывающая код команды в код ответа на нее
		public Command Answer
		{
			get{ return new Command( (byte)(m_value | 0x80) ); }
		}
		
		//свойство признак обращения
		public bool IsAnswer
		{
			get{ return ( (m_value & 0x80) != 0 ); }
		}

	}
	/*-----------------------------------------*/

	//Структура описывающая тип результата по выполнению команды
	public struct Result												
	{
		public enum CATEGORY : byte			//категории ответов
		{
			SUCCESS = 0,
			NOTIFICATION = 1,
			WARNING = 2,
			ERROR = 3,
		}
		
		private byte m_value;								//код результата

		//Конструктор
		public Result( byte v)									//код результата
		{
			m_value = v;
		}

		//Приведение (преобразование) объекта из byte к объекту Result
		public static implicit operator Result( byte v) { return new Result( v ); }
		//Приведение (преобразование) объекта из Result к  byte
		public static implicit operator byte( Result r) { return r.m_value; }

		//свойство value
		public byte Value
		{
			get{ return m_value; }
			set{ m_value = value; }
		}

		//свойство категория результата
		public CATEGORY Category
		{
			// The category is read from the top 2 bits. ERROR<<6 gives 0xC0, which reads back as
			// ERROR.
			get{ return (CATEGORY)(byte)( (m_value >> 6) & 3 ); }
		}

		public static readonly Result OK = 0;														//операция выполнена
		public static readonly Result OPERATION_STARTED = 1;										//операция успешно начата
		public static readonly Result OPERATION_FINISHED = 2;										//операция успешно закончена

		public static readonly Result OPERATION_BLOCKED = (byte)(((byte)CATEGORY.WARNING<<6) | 0);	//операция заблокирована
		public static readonly Result OPERATION_WORKING = (byte)(((byte)CATEGORY.WARNING<<6) | 1);	//операция выполняется
		public static readonly Result RESOURCE_BUSY = (byte)(((byte)CATEGORY.WARNING<<6) | 2);		//ресурс занят
		public static readonly Result TASK_OFF = (byte)(((byte)CATEGORY.WARNING<<6) | 3);			//задача неактивна(выключена)

		public static readonly Result UNKNOWN_COMMAND = (byte)(((byte)CATEGORY.ERROR<<6) | 0);		//неизвестная команда
		public static readonly Result INCORRECT_COMMAND = (byte)(((byte)CATEGORY.ERROR<<6) | 1);	//команда не на своем месте
		public static readonly Result TIMEOUT = (byte)(((byte)CATEGORY.ERROR<<6) | 2);				//таймаут операции
		public static readonly Result UNKNOWN = 0xFF;												//неизвестная ошибка
	}
}
