using System;

namespace CALLARIO
{
    /// <summary>
	/// Аттрибуты доступа, фильтрации, обработки и буферизации
	/// по отношению к пакетам Packet.
	/// </summary>
	public class Filter : System.ICloneable
	{
		//каналы назначения
		public Channel.Mask ChannelTo = Channel.Mask.ALL;
		//каналы источника
		public Channel.Mask ChannelFrom = Channel.Mask.ALL;

		//использовать сетевой протокол
		public FTYPE UseNetProtocol;

		//Сетевой уровень
		//использовать адреса
		public FTYPE UseAddresses;
		//использовать групповой адрес
		public FTYPE UseGroupAddress;
		//для нашего адреса
		public FTYPE ForOurAddress;
		//от нашего адреса
		public FTYPE FromOurAddress;
		//для используемых групп
		public FTYPE ForUsedGroups;

		//маска числа адресов в пакете PacketAround.AddressesCount
		public byte AddressesCountMask = 0x02;
		//маска размера адреса в пакете PacketAround.AddressSize
		public byte AddressSizeMask = 0x02;
		//наш адрес
		public Address OurAddress = (ushort)0;
		//массив используемых групп
		public Address[] UsedGroups;


		//использовать протокол транспортного уровня
		public FTYPE UseSelectedNetService;
		//идентификатор протокола из службы которого необходимо защитить пакет
		public NET_SERVICE_ID NetService = NET_SERVICE_ID.ALL_ID;

		//Транспортный уровень
		//использовать порты
		public FTYPE UseTransportProtocol;
		//использовать наши порты
		public FTYPE UsePorts;
		//для нашего порта
		public FTYPE ForSelectedPort;
		//от нашего порта
		public FTYPE FromSelectedPort;

		//маска числа портов в пакете PacketAround.CountPorts
		public byte PortCountMask = 0x02;
		//маска размера порта в пакете PacketAround.SizePort
		public byte PortSizeMask = 0x01;
		//наши порты
		public Address PortTo = 0xFF;
		public Address PortFrom = 0xFF;

		//использовать протокол транспортного уровня
		public FTYPE UseSelectedTransportService;
		//идентификатор протокола из службы которого необходимо защитить пакет
		public TRANSPORT_SERVICE_ID TransportService = TRANSPORT_SERVICE_ID.ALL_ID;

		//Прикладной уровень
		//использовать данные прикладного уровня
		public FTYPE UseApplicationLevel;


		//атрибут, который должен содержать пакет
		public string ContainAttribute = "";

		//Пакет проходит фильтрацию, если его параметры подходят для обработки
		//фильтром или не запрещают этого
		//способствуя или препятствуя дальнейшему его прохождению
		public bool Filtration( Packet pack )
		{
			if (pack != null)
			{

				//если определенный канал IN не сопадает с каналом IN пакета
				if ( ChannelTo != Channel.Mask.ALL)
				{
					// IsContainIndex is false for index 0, so a restricted filter rejects packets
					// whose ChannelTo is unset.
					if ( ! ChannelTo.IsContainIndex( pack.ChannelTo ) )
						return false;
				}

				//если определенный канал OUT не сопадает с каналом OUT пакета
				if ( ChannelFrom != Channel.Mask.ALL)
				{
					if ( ! ChannelFrom.IsContainIndex( pack.ChannelFrom ) )
						return false;
				}

				//не использовать сетевой протокол
				if ( ! pack.UseNetProtocol )
				{
					//если фильтр очень уж хочет этот протокол, то выход
					if ( UseNetProtocol == FTYPE.ONLY )
						return false;
				}
				//если используемый сетевой ПРОТОКОЛ
				else
				{
					//если фильтр не хочет сетевой протокол, выходим
					if ( UseNetProtocol == FTYPE.EXCEPT )
						return false;

					//если в пакете нет адресной информации
					if ( pack.AddressesCount == 0 || pack.AddressSize == 0 )
					{
						//и фильтр очень этого хочет - выход
						if ( UseAddresses == FTYPE.ONLY )
							return false;
					}
					//если адрес и его размер в пакете соответствуют заявленным размерам
					else if ( ( (1 << (pack.AddressesCount - 1)) & AddressesCountMask ) != 0
						   && ( (1 << (pack.AddressSize - 1)) & AddressSizeMask ) != 0 )
					{
						//если фильтр не хочет такого формата адреса - выход
						if ( UseAddresses == FTYPE.EXCEPT )
							return false;

						//есть адрес отправителя
						if ( pack.AddressesCount == 2 )
						{
							//если адрес отправителя - широковещательный
							if ( pack.AddressFrom == Address.Multicast( pack.AddressSize ) )
							{
								//пакет это не устроило, выход
								return false;
							}
							//если задавался критерий анализа исх. адреса
							if ( FromOurAddress != FTYPE.DONT_CARE )
							{
								//если адрес пакета отправителя совпадает с нашим адресом
								if ( pack.AddressFrom == OurAddress )
								{
									//если от него пакеты не принимаются, то выход
									if ( FromOurAddress == FTYPE.EXCEPT )
										return false;
								}
								//если же адреса не совпадают, то..
								else
								{
									//если строго задано, что нужен только наш адрес
									if ( FromOurAddress == FTYPE.ONLY )
										return false;
								}
							}//если критерия не задано, то пришедший пакет пройдет фильтр
						}


						//если пакет содержит адрес получателя
						if ( pack.AddressesCount > 1 )
						{
							//этот пакет для нашего адреса
							if ( ! pack.UseGroupAddress )
							{
								//не предусматриваются
								if ( UseGroupAddress == FTYPE.ONLY )
									return false;
								//если адрес получателя - не широковещательный
								if ( pack.AddressTo != Address.Multicast( pack.AddressSize ) )
								{
									//и задано необходимость учета нашего адреса получателя
									if ( ForOurAddress != FTYPE.DONT_CARE )
									{
										//если пакет пришел для нашего адреса
										if ( pack.AddressTo == OurAddress )
										{
											//если его не нужно принимать - выход
											if ( ForOurAddress == FTYPE.EXCEPT )
												return false;
										}
										//а если это пришел пакет не для нас, то
										else
										{
											//если мы запрашивали только свои пакеты, то истерим
											if ( ForOurAddress == FTYPE.ONLY )
												return false;
										}
									}//если критерия не задано, то любой пакет не для нас - пройдет фильтр
								}
							}
							//пакет для группового адреса
							else
							{
								//если не предусматриваются
								if ( UseGroupAddress == FTYPE.EXCEPT )
									return false;
								//если адрес получателя - не широковещательный
								if ( pack.AddressTo != Address.Multicast( pack.AddressSize ) )
								{
									//и анализ номера используемых групп активен
									if ( ForUsedGroups != FTYPE.DONT_CARE )
									{
										//если номера используемых групп определены
										//и адрес получателя содержится среди групповых
										if ( UsedGroups != null && Lib.Memory.FindElement( UsedGroups, pack.AddressTo ) )
										{
											//если запрещается принимать пакеты этой группы
											if ( ForUsedGroups == FTYPE.EXCEPT )
												return false;
										}
										//иначе
										else
										{
											//если пакет этой группы строго необходим
											if ( ForUsedGroups == FTYPE.ONLY )
												//значит не судьба
												return false;
										}
									}//если критерия не задано - то любой пакет групп проходит
								}
							}
						}
					}
					//если формат адреса, заложенный в фильтре, и формат адресов в пакете не совпали
					else
					{
						//выход
						return false;
					}


					//если нам нужен определенный сетевой протокол
					if ( UseSelectedNetService != FTYPE.DONT_CARE && NetService != NET_SERVICE_ID.ALL_ID )
					{
						//если сетевой протокол необходим
						if ( UseSelectedNetService == FTYPE.ONLY )
						{
							//если его нет в наборе протоколов или устройство про него не знает
							if ( pack.NetServiceList == null || pack.NetServiceList.Count == 0
								|| !pack.NetServiceList.ContainsKey((byte)NetService) )
							{
								//пакет не прошел фильтр
								return false;
							}
						}
						//если сетевой протокол необходимо проигнорировать
						else if ( UseSelectedNetService == FTYPE.EXCEPT )
						{
							//если он есть в наборе протоколов и устройство про него знает
							if ( pack.NetServiceList != null && pack.NetServiceList.Count != 0
								&& pack.NetServiceList.ContainsKey((byte)NetService) )
							{
								//пакет не прошел фильтр
								return false;
							}
						}
					}


					//если этот пакет НЕ использует передачу с установлением соединения
					if ( ! pack.UseTransportProtocol )
					{
						//если он точно необходим, то некогда в фильтре ему быть
						if ( UseTransportProtocol == FTYPE.ONLY )
							return false;
					}
					//если этот пакет использует передачу с установлением соединения
					else
					{
						//если он очень не нужен, то никогда ему здесь побывать
						if ( UseTransportProtocol == FTYPE.EXCEPT )
							return false;


						//если в пакете нет указаны порты
						if ( pack.PortsCount == 0 || pack.PortSize == 0 )
						{
							//и фильтр очень хочет его принять, то выход
							if ( UsePorts == FTYPE.ONLY )
								return false;
						}
						//если порты и их размер в пакете соответствуют установленным
						else if ( ( (1 << (pack.PortsCount - 1)) & PortCountMask ) != 0
								&& ( (1 << (pack.PortSize - 1)) & PortSizeMask ) != 0 )
						{
							//и фильтр именно против таких пакетов
							if ( UsePorts == FTYPE.EXCEPT )
								//то выходим
								return false;

							//если в пакете есть исходный порт
							if ( pack.PortsCount == 2 )
							{
								//если порт источника - широковещательный
								if ( pack.PortFrom == 0xFF )
								{
									//не пройдет
									return false;
								}
								else
								{
									//если анализ порта источника команда
									if ( FromSelectedPort != FTYPE.DONT_CARE && PortFrom != 0xFF )
									{
										//если входящий порт совпадает с заданным
										if ( pack.PortFrom == PortFrom )
										{
											//и заданно запретить такие пакеты
											if ( FromSelectedPort == FTYPE.EXCEPT )
												//то пакет не пройдет
												return false;
										}
											//иначе, если порт источника отличный отзаданного
										else
										{
											//и пакеты только нужны с определенным портом
											if ( FromSelectedPort == FTYPE.ONLY )
												//то пакет не пройдет
												return false;
										}
									}//если критерий анализа порта источника не задан - то любой пакет содержащий порт источника проходит
								}
							}


							//если в пакете есть порт назначения
							if ( pack.PortsCount > 1 )
							{
								//если порт назначения нам не важен, значит любой пакет проходит
								if ( pack.PortTo != 0xFF )
								{
									//если задано анализировать порт назначения
									if ( ForSelectedPort != FTYPE.DONT_CARE && PortTo != 0xFF )
									{
										//если это пакет для нашего порта
										if ( pack.PortTo == PortTo )
										{
											//и пакеты запрещаются
											if ( ForSelectedPort == FTYPE.EXCEPT )
												//выход
												return false;
										}
										//если этот пакет не для нас
										else
										{
											//и порт назначения строго задан
											if ( ForSelectedPort == FTYPE.ONLY )
												//то прощай
												return false;
										}
									}//если критерия не задано то любой входящий пакет проходит
								}
							}
						}
						//если формат порта в пакете не соответвует используемому формату
						else
						{
							//мы такие не любим
							return false;
						}


						//если нам нужен определенный транспортный протокол
						if ( UseSelectedTransportService != FTYPE.DONT_CARE && TransportService != TRANSPORT_SERVICE_ID.ALL_ID )
						{
							//если транспортный протокол нам необходим
							if ( UseSelectedTransportService == FTYPE.ONLY )
							{
								//если его нет в наборе протоколов или устройство про него не знает
								if ( pack.TransportServiceList == null || pack.TransportServiceList.Count == 0
									|| !pack.TransportServiceList.ContainsKey( (byte)TransportService) )
								{
									//пакет не прошел фильтр
									return false;
								}
							}
							//если транспортный протокол необходимо проигнорировать
							else if ( UseSelectedTransportService == FTYPE.EXCEPT )
							{
								//если он есть в наборе протоколов и устройство про него знает
								if ( pack.TransportServiceList != null && pack.TransportServiceList.Count != 0
									&& pack.TransportServiceList.ContainsKey( (byte)TransportService) )
								{
									//пакет не прошел фильтр
									return false;
								}
							}
						}


					}
				}//use net protocol

				//пришедший пакет содержит какие-то данные в прикладном уровне
				if ( UseApplicationLevel != FTYPE.DONT_CARE )
				{
					//если в пакете есть какие-то данные
					if ( pack.Data != null && pack.Data.Length > 0)
					{
						//если нам таких не надо - выход 
						if ( UseApplicationLevel == FTYPE.EXCEPT )
							return false;
					}
					else //если данных нет
					{
						//если хотели эти данные - выход
						if ( UseApplicationLevel == FTYPE.ONLY )
							return false;
					}
				}


				//если надо чтобы пакет содержал какой-то атрибут
				if ( ContainAttribute != null && ContainAttribute != "" )
				{
					//но этого атрибута нет, то выход
					if ( pack.Attributes == null || pack.Attributes.Count == 0
						|| ! pack.Attributes.ContainsKey( ContainAttribute ) )
						return false;
				}


				// A non-null packet reaches this point only after passing every enabled check.
				return true;
			}

			//непонятный пакет не проходит фильтр
			return false;
		}

		//статическая функция фильтрует пакет массивом переданных фильтров
		public static int Filtration( Filter[] arr_filters, Packet pack )
		{
			//если пакет вообще определен
			if ( pack != null )
			{
				//если массив пустой, то любому пакету пройти его
				if ( arr_filters == null || arr_filters.Length == 0 )
					return 0;

				//просмотр массива
				for ( int i = 0; i < arr_filters.Length; i++ )
                {
					//если пакет прошел фильтр
					if ( arr_filters[i].Filtration( pack ) )
						//выдаем пакет на доработку для протокола
						return i;
                }
			}

			return -1;
		}

        #region Интерфейс ICloneable

        /// <summary>
        /// A shallow copy. The clone shares the UsedGroups array with the original.
        /// </summary>
        public object Clone()
		{
			return this.MemberwiseClone();
		}
		#endregion
	}
}
