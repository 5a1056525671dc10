using System;

namespace Console
{
	/// <summary>
	/// Структура, в которой хранятся настройки программы.
	/// </summary>
	public class ConfigStruct
	{
		/// <summary>
		/// Конструктор - выставляет настройки по умолчанию.
		/// </summary>
		public ConfigStruct()
		{
			// Defaults give a serial link on the first port at 19200 baud in half duplex;
			// use_TCPIP_connection is left at false, so the COM link is used unless it is set.
			port_name = "COM1";
			baudrate = 19200;
			half_duplex = true;
			ip_port = 30000;
			period = 100;
			remote_exchange = false;
			local_address = 0;
			remote_address = 0;
			serv_channels = false;
			channel = 0x00;
			serv_retrans = false;
			type_retrans = 0x00;
			// Only the first num_addresses entries of retr_address are meant as active relays; the
			// array holds eight defaults whatever the count.
			num_addresses = 1;
			retr_address = new ushort[] { 0x1, 0x2, 0x3, 0x4, 0x5, 0x6, 0x7, 0x8 };
			// 0xffff is the all-ones 16-bit value taken as the incoming group address by default.
			group_address = 0xffff;
			screen_encoding = "Windows-1251";
			// The screen defaults to 16 characters by 2 lines, both stored as bytes, so neither
			// can exceed 255.
			x_symb_cnt = 16;
			y_symb_cnt = 2;
		}

		/// <summary>
		/// Имя последовательного порта.
		/// </summary>
		public string port_name;

		/// <summary>
		/// Скорость работы порта.
		/// </summary>
		public uint baudrate;

		/// <summary>
		/// Режим полудуплекса.
		/// </summary>
		public bool half_duplex;

		/// <summary>
		/// Номер IP порта для работы сокета.
		/// </summary>
		public ushort ip_port;

		/// <summary>
		/// Используемое соединение - true - TCP/IP, false - COM.
		/// </summary>
		public bool use_TCPIP_connection;

		/// <summary>
		/// Период для работы в транзакциях.
		/// </summary>
		public uint period;

		/// <summary>
		/// Работа в режиме обмена по удаленному адресу - true, по локальному -
		/// false.
		/// </summary>
		public bool remote_exchange;

		/// <summary>
		/// Локальный адрес.
		/// </summary>
		public ushort local_address;

		/// <summary>
		/// Удаленный адрес.
		/// </summary>
		public ushort remote_address;

		/// <summary>
		/// Использовать сервис каналов - обмен между дочерними и родительскими
		/// терминалами.
		/// </summary>
		public bool serv_channels;

		/// <summary>
		/// Маска каналов обмена - различные каналы обмена - группа из 8 бит.
		/// </summary>
		public byte channel;

		/// <summary>
		/// Использовать дополнительный сервис ретрансляции.
		/// </summary>
		public bool serv_retrans;

		/// <summary>
		/// Тип ретрансляции.
		/// 0 - последовательная.
		/// 1 - по приоритету.
		/// 2 - по группе.
		/// 3 - общая.
		/// </summary>
		public byte type_retrans;

		/// <summary>
		/// Количество адресов для ретрансляции.
		/// </summary>
		public byte num_addresses;

		/// <summary>
		/// Адреса ретрансляторов.
		/// </summary>
		public ushort[] retr_address;

		/// <summary>
		/// Входная групповая адресация.
		/// </summary>
		public ushort group_address;

		/// <summary>
		/// Кодировка экрана.
		/// </summary>
		public string screen_encoding;

		/// <summary>
		/// Количество символов на строку.
		/// </summary>
		public byte x_symb_cnt;

		/// <summary>
		/// Количество строк.
		/// </summary>
		public byte y_symb_cnt;
	}
}
