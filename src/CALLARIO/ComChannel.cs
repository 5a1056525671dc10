using System;
using System.IO.Ports;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;


namespace CALLARIO
{
	/// <summary>
	/// A serial channel. Outgoing packets are encoded and written under a mutex. A background
	/// thread, woken by DataReceived or by TestPortRec, decodes incoming bytes and passes them up.
	/// In test mode, a TestPortTrnEvent handler takes the place of the port.
	/// </summary>
	public sealed class ComChannel : Channel
	{
		//признак RS485 интерфейса
		private bool RS485_mode = false;

		//порт для обмена
		private SerialPort Port = new SerialPort();

		//декодер
        private ChannelDecoder decoder = new ChannelDecoder();
        //кодер
        private ChannelEncoder encoder = new ChannelEncoder();

		//блокировка интерфейса
		private Mutex mutex = new Mutex();

		//рабочий поток для обработки принимаемых пакетов
		Thread WorkThread = null;
		//событие закрытия программы
		private ManualResetEvent exit_flag = new ManualResetEvent(false);
		//событие готовности пакета для приема отправки
		private AutoResetEvent receive_flag = new AutoResetEvent(false);

		//говорит о том, что тестируется без подключения реального интерфейса
		private bool test_mode = false;

		//входнй буфер для эмуляции отсутствующего порта
		//и передачи данных в порт RECEPTOR согласно проходящих через него пакетов
		private byte[] test_rec_packet = null;

		public delegate byte[] TestPortTrnDelegate(byte[] to_port_packet);

        public int qnt_receives = 0;

        private void SerialDataReceivedProc(object sender, SerialDataReceivedEventArgs e)
        {
            // DataReceived runs on a thread-pool thread, so the counter increment is locked.
            lock (this)
            {
                qnt_receives++;
            }
            // The event only wakes the worker, which reads everything in BytesToRead at once.
            // Several notifications can merge into one read.
            receive_flag.Set();
        }

		//конструктор
		//portname_ - имя порта
		//baudrate_ - битовая скорость порта
		public ComChannel( Channel.Index Id_, string portName, int baudRate ) : base( Id_ )
		{
			#region инициализация порта
			//имя порта
			Port.PortName = portName;

			//битовая скорость
			Port.BaudRate = baudRate;
			//паритет
			Port.Parity = Parity.None;
			//разрядность
			Port.DataBits = 8;
			//стоп биты
			Port.StopBits = StopBits.One;

			//параметры буферов
			Port.ReadBufferSize = 4096;
			Port.WriteBufferSize = 4096;
				
			//настройки ожиданий
			Port.ReadTimeout = 1000;
			Port.WriteTimeout = 1000;
					
			//параметры кодировки
			Port.Encoding = System.Text.Encoding.ASCII;
					
			//настройки контроля передачи
			Port.Handshake = Handshake.None;

			//~во передачи
			Port.NewLine = "\r";

			Port.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(SerialDataReceivedProc);
			#endregion	
		}

		public ComChannel(Channel.Index Id_, string portName) : this(Id_, portName, 115200)
		{
			
		}

		//деструктор
		~ComChannel()
		{
			// The worker thread is stopped before the port and wait handles are released, because
			// it still waits on those handles.
			StopThread();
			Port.Dispose();
			exit_flag.Close();
			receive_flag.Close();
			mutex.Close();
		}

		//получение список имен всех доступных портов
		public static string[] GetPortNames()
		{
			return SerialPort.GetPortNames();
		}

		//интерфейс RS485
		public bool RS485Mode
		{
			get{ return RS485_mode; }			  
			set{ RS485_mode = value; }
		}
				
		//имя порта
		public string PortName
		{
			get{ return Port.PortName; }			  
			set{ Port.PortName = value; }
		}

		//скорость порта
		public int BaudRate
		{
			get{ return Port.BaudRate; }
			set{ Port.BaudRate = value; }
		}

		//время ожидания получения
		public int ReadTimeOut
		{
			get{ return Port.ReadTimeout; }
			set{ Port.ReadTimeout = value; }
		}
				
		//время ожидания передачи
		public int WriteTimeOut
		{
			get{ return Port.WriteTimeout; }
			set{ Port.WriteTimeout = value; }
		}

		//константа для CRC
		public ushort ConstCRC
		{
			get
			{
				return decoder.ConstCRC;
			}
			set
			{
				// The encoder and decoder must use the same CRC constant, or frames sent out fail
				// the check on the way back.
				decoder.ConstCRC = value;
				encoder.ConstCRC = value;
			}
		}

		public bool IsConnected
		{
			get{ return Port.IsOpen; }
		}

		//установить физическое соединение
		public bool Connect()
		{
			try 
			{
				//открываем порт
				try
				{
					// If Open fails, the method returns false without starting the thread.
					Port.Open();
				}
				catch( Exception )
				{
					return false;					
				}

				//если порт открыт
				if (Port.IsOpen)
				{
					//запускаем рабочий поток приема
					if ( StartThread() )
						return true;

					//закрываем порт
					Port.Close();
				}
			}
			catch(Exception)
			{
			}
			
			return false;
		}

		//разорвать физическое соединение
		public void Disconnect()
		{
			try
			{
				//останавливаем рабочий поток приема
				StopThread();

				//закрываем порт
				Port.Close();
			}
			catch(Exception)
			{
			}
		}

        public event TestPortTrnDelegate TestPortTrnEvent;

		public bool IsTestConnected
		{
			get{ return test_mode; }
		}

		//установить виртуальное соединение
		public bool TestConnect()
		{
			try 
			{
				//если есть физический порт, то соединить без виртуального
				if (! IsConnected)
					//установим флаг виртуального режима
					test_mode = true;

				//если установлен флаг тестирования
				if ( test_mode )
					//запускаем рабочий поток приема
					return StartThread();

			}
			catch(Exception)
			{
			}

			return false;
		}

		//разорвать виртуальное соединение
		public void TestDisconnect()
		{
			try
			{
				//если установлен флаг тестирования
				if ( test_mode )
					//останавливаем рабочий поток приема
					StopThread();

				//сбрасываем флаг виртуального режима
				test_mode = false;
			}
			catch(Exception)
			{
			}
		}

		//процедура которая записывает входящий пакет из порта RECEPTOR
		//если канал находится в виртуальном режиме и ожидается этот пакет
		//если флаг тестирования не установлен она ничего не делает
		public void TestPortRec(byte[] from_port_packet)
		{
			if ( test_mode )
			{
				//занесем данные для входного буфера
				test_rec_packet = from_port_packet;
				//подадим семафор обработке входного буфера
				receive_flag.Set();
			}
		}

		//процедура возвращающая время задержки передачи октета 
		//для режима RS485 - 3.5 периода передачи килобитов
		private int SendingWaitTime()
		{
			if ( RS485_mode )
				return (35000 + ( (BaudRate) >>2 ) ) / BaudRate;

			return 0;
		}


		//Реализация методов класса TargetRingAround

		//обрабатывающая процедура пакетов направляющихся к каналу в физический уровень
		protected override void ReceivePacketHandler( Packet packet_ )
		{
			//затем кодируем его в октетный поток
			if ( !mutex.WaitOne() )
				return;
			try
			{
			long tbeg = System.DateTime.Now.Ticks/10000;

			//упаковщик
			ChannelPacket ch_packet = packet_.Pack();

			//кодер
			byte[] block = encoder.SetPacket( ch_packet );
			
			int wait_time = SendingWaitTime();
			int dt = (int)(System.DateTime.Now.Ticks/10000 - tbeg);

			// Only the part of the RS485 gap not already used by encoding is waited out.
			if ( wait_time > 0 && wait_time > dt )
				System.Threading.Thread.Sleep( wait_time - dt );
			//передаем его через интерфейс
			if ( block != null )
			{
				//проверка существования реального порта
				if ( ! test_mode )
				{
					int block_len = block.Length;
					int pos = 0;
					// Writes in pieces that fit the free space in the output buffer. If there is
					// no free space, the loop spins until there is.
					while ( pos < block_len )
					{
						//узнаем сколько октетов готово передать..
						int count = Port.WriteBufferSize - Port.BytesToWrite;
						//если есть готовность к передаче
						if ( count > 0 )
						{
							//если остаток пакета меньше доступного места
							if ( pos + count > block_len )
								count = block_len - pos;
						
							Port.Write( block, pos, count );
						
							//обновляем позицию
							pos += count;

						}
					}
				}
				//если это режим виртуального тестирования
				else if ( TestPortTrnEvent != null ) 
				{
					//вызываем приемник результата
					block = TestPortTrnEvent( block );

					//если результат существует
					if ( block != null )
						//кладем во входной буфер
						TestPortRec( block );
				}
			}

			}
			finally
			{
				mutex.ReleaseMutex();
			}
		}


		//Рабочие процедуры


		//рабочая процедура потока
		private void ThreadProcedure()
		{
			try
			{
				//массив событий для WaitHandle
				WaitHandle[] wait = new WaitHandle[2];
				wait[0] = exit_flag;
				wait[1] = receive_flag;
				
				//рабочий цикл потока
				while ( true )
				{

					//ожидание события
					switch ( WaitHandle.WaitAny( wait, -1, true ) )
					{
						//если время ожидания истекло
						case WaitHandle.WaitTimeout:
							return;

						//если событие конец работы
						case 0:
							return;

						//если событие получения пакета
						case 1:
							//временный буфер
							byte[] arr_ = null;

							//получаем из порта или входного буфера в зависимости от флагов
							if ( !test_mode )
							{
								//узнаем сколько октетов готово принять..
								int cnt = Port.BytesToRead;
								//если есть готовность к приему
								if ( cnt > 0)
								{
									arr_ = new byte[ cnt ];
									//получаем их
									Array.Resize( ref arr_, Port.Read( arr_, 0, cnt ) );
								}
							}
							else
							{
								// In test mode the last buffer given to TestPortRec is decoded
								// again on each signal.
								arr_ = test_rec_packet;

							}

							//проверяем буфер на NULL
							if ( arr_ != null )
							{
								//на случай если данные нулевой длины
								//наличие данных
								if ( arr_.Length > 0 )
								{
									//декодируем его
									ChannelPacket ch_packet = decoder.AddPortion( arr_ ) ;

									if ( ch_packet != null)
									{
										//создадим пакет
										Packet packet = new Packet();
										//воспользуемся упаковщиком
										if ( packet.UnPack( ch_packet ) )
										{
											//указываем откуда он поступил
											packet.ChannelFrom = ChannelID;
											//пробуем отправить его на сетевой уровне
											SendPacket( packet );
										}
									}
								}
							}
							break;
					}
				}
			}
			catch (System.Threading.ThreadAbortException)
			{
				//аварийное завершение потока извне - ничего не делаем
			}
			catch(ThreadStateException)
			{
			}
			catch (System.Exception exc)
			{
				// Any other exception ends the thread after showing a message box, and receiving
				// stops until the next StartThread.
				MessageBox.Show(	"Исключение блин: \n" + 
					exc.Source + "\n" +
					exc.Message + "\n" +
					exc.StackTrace + "\n" +
					exc.TargetSite.Name + "\n" );
			}
		}

		//стартовать поток приема 
		private bool StartThread()
		{
			//сбрасываем семафор завершения работы
			exit_flag.Reset();
			
			try
			{
				WorkThread = new Thread( new ThreadStart( ThreadProcedure ) );
				WorkThread.Start();
			}
			catch(Exception)
			{
				//аварийно завершаем поток
				StopThread();
				return false;
			}
			return true;
		}

		//остановить поток приема
		private void StopThread()
		{
			//если есть рабочий поток
			if ( WorkThread != null )
			{
				//посылем семафор об окончании работы
				try
				{
					// The thread gets 3 s to leave by itself before it is aborted.
					exit_flag.Set();

					//ждем не более 3 сек.
					WorkThread.Join(3000);
                  
					//если не дождались, то убиваем
					if (WorkThread.IsAlive)
					{
						WorkThread.Abort();
						WorkThread.Join();
					}
				}
                catch (Exception)
                {
					//не ругаемся
                }
				finally
				{
					//удаляем связь с потоком
					WorkThread = null;
				}
			}
		}

		//проверить запущена ли нить приема
		private bool CheckThread()
		{
			return (WorkThread != null);
		}
	}
}
