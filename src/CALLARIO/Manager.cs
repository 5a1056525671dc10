using System;
using System.Collections.Generic;

namespace CALLARIO
{
	/// <summary>
	/// Класс менеджер выступает как связующее звено между различными объектами
	/// программы. Ему можно передать сообщение для улицезрения нижележащим
	/// объектам программы, либо вернуть сообщение вышележащему объекту. При
	/// необходимости можно ответить на пакет, кроме того, можно продолжить
	/// передачу пакета с любого объекта, либо завершить ее.
	/// </summary>
	public class Manager : IManager
	{
        /// <summary>
        /// Устанавливает самостоятельный адрес.
        /// </summary>
        public Address SelfAddress
        {
            // Each setter pushes the new value to every registered target, and Add pushes the
            // current values to a new target, so targets stay in step whatever the order of
            // setting and adding.
            get { return self_address; }
            set
            {
                self_address = value;
				foreach (ITarget tg in targetList)
				{
					tg.ChangeOurAddress(self_address);
				}
            }
        }

        /// <summary>
        /// Список адресов, по которым принимаются пакеты.
        /// </summary>
        public Address[] GroupAddresses
        {
            get { return group_addresses; }
            set
            {
                group_addresses = value;
				foreach (ITarget tg in targetList)
				{
					tg.ChangeRecGroups(group_addresses);
				}
            }
        }

        /// <summary>
        /// Адрес ретрансляции в случае использования фиксированного адреса
        /// группы.
        /// </summary>
        public Address RetransGroup
        {
            get { return retrans_group; }
            set
            {
                retrans_group = value;
				foreach (ITarget tg in targetList)
				{
					tg.ChangeTrnGroup(retrans_group);
				}
            }
        }

        /// <summary>
        /// Указывает, будет ли использоваться постоянный адрес ретрансляции.
        /// </summary>
        public bool FixGroup
        {
            get { return fix_group; }
            set
            {
                fix_group = value;
				foreach (ITarget tg in targetList)
				{
					tg.ChangeFixGroup(fix_group);
				}
            }
        }

        /// <summary>
        /// Список целевых объектов.
        /// </summary>
        private List<ITarget> targetList;

        /// <summary>
        /// Cортировщик целевых объектов.
        /// </summary>
        private TargetSorter sorter;

        /// <summary>
        /// Самостоятельный адрес.
        /// </summary>
        private Address self_address;

        /// <summary>
        /// Адреса, на которые отвечает терминал.
        /// </summary>
        private Address[] group_addresses;

        /// <summary>
        /// Одиночный адрес сети ретрансляции.
        /// </summary>
        private Address retrans_group;

        /// <summary>
        /// Фиксированный адрес ретрансляции.
        /// </summary>
        private bool fix_group;

        /// <summary>
        /// Конструктор.
        /// </summary>
        public Manager()
        {
            targetList = new List<ITarget>();
            sorter = new TargetSorter();
        }

        /// <summary>
        /// Деструктор.
        /// </summary>
        ~Manager()
        {
            // Targets are unlinked from this manager so they no longer hold a back reference once
            // it is finalized.
            for (int i = 0; i < targetList.Count; ++i)
            {
                targetList[i].Manager = null;
            }
            targetList.Clear();
            targetList = null;
            sorter = null;
        }

        /// <summary>
        /// Добавляет новый целевой объект в список управляемых объектов.
        /// </summary>
        /// <param name="target"> Объект, который добавляем в список. </param>
        /// <returns> true - удачная вставка, false - объект не был вставлен
        /// потому, что он уже присутствует в списке. </returns>
        public bool Add(ITarget target)
        {
            // A duplicate target is refused; the list is re-sorted by FullId after every
            // insertion, because routing order depends on ascending FullId.
            if (!this.targetList.Contains(target))
            {
                 this.targetList.Add(target);
                 this.targetList.Sort(this.sorter);
                 target.Manager = this;

                 // The new target gets the current address settings at once, since setters only
                 // reach targets already in the list.
                 target.ChangeOurAddress(self_address);
                 target.ChangeRecGroups(group_addresses);
                 target.ChangeTrnGroup(retrans_group);
                 target.ChangeFixGroup(fix_group);
                 return true;
            }
            return false;
        }

        /// <summary>
        /// Удаляет целевой объкт из списка управляемых объектов.
        /// </summary>
        /// <param name="target"> Объект, который удаляем из списка. </param>
        /// <returns> true - успешное удаление, false - объект не был удален,
        /// потому, что не был обнаружен в списке. </returns>
        public bool Remove(ITarget target)
        {
            // Remove needs no re-sort, because deleting an element keeps the remaining order
            // ascending.
            if (this.targetList.Contains(target))
            {
                target.Manager = null;
                 this.targetList.Remove(target);
                 return true;
            }
            return false;
        }

        #region IManager

        /// <summary>
        /// Отправляет восходящий пакет в управляемый объект. Ориентация на
        /// объект определяется по специальному полю заголовка сообщения.
        /// </summary>
        /// <param name="packet"> Передаваемый пакет. </param>
        /// <returns>
        /// true - удачная отсылка, false - не удачная отсылка (например,
        /// такой объект не существует).
        /// </returns>
        bool IManager.SendUp(Packet packet)
        {
            if (packet != null)
            {
                // A copy is routed, so the caller's packet is never changed by the layers it
                // passes through.
                Packet new_packet = new Packet(packet);
                // Setting the sender to CHANNEL with number 0 makes its FullId the lowest of that
                // type, so every higher target with a larger FullId gets the packet.
                new_packet.Handler.Id = 0;
                new_packet.Handler.TargetId = TARGET_OBJ_ID.CHANNEL;

                _SendUp(ref new_packet);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Отправляет нисходящий пакет в управляемый объект. Ориентация на
        /// объект определяется по специальному полю заголовка сообщения.
        /// </summary>
        /// <param name="packet"> Передаваемый пакет. </param>
        /// <returns>
        /// true - удачная отсылка, false - не удачная отсылка (например,
        /// такой объект не существует).
        /// </returns>
        bool IManager.SendDown(Packet packet)
        {
            if (packet != null)
            {
                Packet new_packet = new Packet(packet);
                // Setting the sender to TASK with number 0 lets every lower layer whose FullId is
                // smaller than this value take the packet in turn.
                new_packet.Handler.Id = 0;
                new_packet.Handler.TargetId = TARGET_OBJ_ID.TASK;

                _SendDown(ref new_packet);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Отправляет пакет в управляемый объект, явно указанный в виде ссылки
        /// на интерфейс. В зависимости от положения объекта в списке,
        /// выбирается соответствующая функция перерассылки (вверх или вниз)
        /// </summary>
        /// <param name="target"> Объект, которому нужно передать пакет.
        /// </param>
        /// <param name="packet"> Передаваемый пакет. </param>
        /// <returns>
        /// true - удачная отсылка, false - неудачная отсылка (например, объект
        /// не найден в списке управляемых объектов).
        /// </returns>
        bool IManager.ContinueSendDown(ITarget target, Packet packet)
        {
            // Unlike SendDown, the packet goes on from the given target, so only targets below it
            // receive it.
            if (this.targetList.Contains(target) && packet != null)
            {
                Packet new_packet = new Packet(packet);
                new_packet.Handler = target.Id;
                _SendDown(ref new_packet);
                return true;
            }
            return false;
        }

        #endregion

        /// <summary>
        /// Формирует ответ на указанный пакет.
        /// </summary>
        /// <param name="packet"> Пакет, на который нужно ответить. </param>
        /// <returns> Пакет-ответ, либо null, если пакет не был передан. </returns>
        public Packet MakeAnswer(Packet packet)
        {
            if (packet != null)
            {
                Packet new_packet = new Packet(packet);
                _MakeAnswer(ref new_packet);
                return new_packet;
            }
            return null;
        }

        /// <summary>
        /// Отсылает данный пакет вверх по цепочке. На время передачи только
        /// члены коллекции managedObjects, которые расположены выше исходного
        /// объекта.
        /// </summary>
        /// <param name="packet"> Передаваемый пакет. </param>
        private void _SendUp(ref Packet packet)
        {
			// Начать проверку с начала коллекции.
			for (int i = 0; i < targetList.Count; ++i) // Используем цикл - на
                // ходу меняется количество элементов в коллекции.
            {
                // Если пакет "утеряли", выйти из функции.
                if (packet == null)
                {
                    // A handler may set the packet to null to consume it; routing then stops.
                    return;
                }

                // Получить очередной управляемый объект и его идентификатор.
				ITarget target = targetList[i];
                HandlerId id = target.Id;

				// Ориентация на тип объекта.
				switch (id.TargetId)
                {
                    case TARGET_OBJ_ID.CHANNEL:
                        break; // Ошибка.

                    case TARGET_OBJ_ID.NET_SERVICE:
                    case TARGET_OBJ_ID.TOP_NET_SERVICE:
                    case TARGET_OBJ_ID.TRANSPORT_SERVICE:
                    case TARGET_OBJ_ID.TOP_TRANSPORT_SERVICE:
                    case TARGET_OBJ_ID.TASK:
                        {
                            // Если объект расположен выше активного, отослать
                            // пакет.
                            if (packet.Handler.FullId < target.Id.FullId)
                            {
                                packet.Handler.FullId = target.Id.FullId;
                                target.ReceiveUpHandler(ref packet);
                            }
                            break;
                        }

                    default:
                        break; // Ошибка.
                } // switch (id.TargetID)
            }
        }

        /// <summary>
        /// Отсылает данный пакет вниз по цепочке. На время передачи только
        /// члены коллекции managedObjects, которые расположены ниже исходного
        /// объекта.
        /// </summary>
        /// <param name="packet"> Передаваемый пакет. </param>
        private void _SendDown(ref Packet packet)
        {
			// Начать проверку с конца коллекции.
			for (int i = targetList.Count - 1; i >= 0; --i) // Используем цикл -
                // на ходу меняется количество элементов в коллекции.
            {
                // Если пакет "утеряли", выйти из функции.
                if (packet == null)
                {
                    return;
                }

                // Получить очередной управляемый объект и его идентификатор.
				ITarget target = targetList[i];
                HandlerId id = target.Id;

				// Ориентация на тип объекта.
				switch (id.TargetId)
                {
                    case TARGET_OBJ_ID.CHANNEL:
                    case TARGET_OBJ_ID.NET_SERVICE:
                    case TARGET_OBJ_ID.TOP_NET_SERVICE:
                    case TARGET_OBJ_ID.TRANSPORT_SERVICE:
                    case TARGET_OBJ_ID.TOP_TRANSPORT_SERVICE:
                        {
                            if (packet.Handler.FullId > target.Id.FullId)
                            {
                                packet.Handler.FullId = target.Id.FullId;
                                target.ReceiveDownHandler(ref packet);
                            }
                            break;
                        }

                    // A TASK never receives a downward packet, as tasks sit at the top of the
                    // chain.
                    case TARGET_OBJ_ID.TASK:
                        break; // Ошибка.

                    default:
                        break; // Ошибка.
                } // switch (id.TargetId)
            }
        }

        /// <summary>
        /// Отсылает данный пакет в обратном направлении. На время отправки
        /// функция завершает свою работу - подбирая объект в зависимости
        /// от полученного поля.
        /// </summary>
        /// <param name="packet"> Передаваемый пакет. </param>
        private void _MakeAnswer(ref Packet packet)
        {
            // Ответить на текущий пакет.
            packet.ChannelTo = packet.ChannelFrom;
            // Destination and source are swapped so the answer goes back to the sender; with a
            // group address the destination is kept and only the source becomes the old
            // destination.
            Address temp_addr = packet.AddressTo;
            if (!packet.UseGroupAddress)
			{
				packet.AddressTo = packet.AddressFrom;
			}
			packet.AddressFrom = temp_addr;
            temp_addr = packet.PortTo;
            packet.PortTo = packet.PortFrom;
            packet.PortFrom = temp_addr;

			// Every service layer, lowest first, may rewrite the answer before it is sent.
			for (int i = 0; i < targetList.Count; ++i) // Используем цикл - на
                // ходу может меняться количество элементов в коллекции.
            {
                // Получить очередной управляемый объект и его идентификатор.
				ITarget target = targetList[i];
                HandlerId id = target.Id;

				// Ориентация на тип объекта.
				switch (id.TargetId)
                {
					case TARGET_OBJ_ID.CHANNEL:
						break; // Не выполняем, так как объект не вышел на
                        // канальный уровень и не может отвечать на сообщения.

                    case TARGET_OBJ_ID.NET_SERVICE:
                    case TARGET_OBJ_ID.TOP_NET_SERVICE:
                    case TARGET_OBJ_ID.TRANSPORT_SERVICE:
                    case TARGET_OBJ_ID.TOP_TRANSPORT_SERVICE:
                        target.MakeAnswerHandler(ref packet); break;

                    case TARGET_OBJ_ID.TASK:
                        break;

                    default:
                        break; // Ошибка - не может существовать объекта без
							// идентификатора.
                } // switch (id.TargetID)
            } // for
        }

        /// <summary>
        /// Сортировщик управляемых объектов по указанному полю их идентификаторов.
        /// </summary>
        public class TargetSorter : System.Collections.Generic.IComparer<ITarget>
        {
			/// <summary>
			/// Применяет собственный способ сравнения объектов.
			/// </summary>
			/// <param name="x"> Первый управляемый объект. </param>
			/// <param name="y"> Второй управляемый объект. </param>
			/// <returns>
			/// 0 - объекты равны, меньше 0 - первый объект меньше второго, больше
			/// 0 - первый объект больше второго.
			/// </returns>
			public int Compare(ITarget x, ITarget y)
            {
                // FullId values are ushort, so the difference fits in int without overflow; a
                // negative result sorts x before y.
                return x.Id.FullId - y.Id.FullId;
            }
        }
    }
}
