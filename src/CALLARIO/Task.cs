namespace CALLARIO
{
    /// <summary>
    /// Класс для определения задачи.
    /// </summary>
    public abstract class Task : TargetObject, ITarget
    {
        static byte LastId;
        Filter[] filters;
        
        /// <summary>
        /// Массив фильтраций
        /// </summary>
        public Filter[] FilterArray { get { return filters; } set { filters = value; } }

        /// <summary>
        /// Конструктор задачи
        /// </summary>
        /// <param name="filters_">Массив фильтраций</param>
        protected Task(Filter[] filters_)
            : base(TARGET_OBJ_ID.TASK, ++LastId)
        {
            filters = filters_;
        }

        /// <summary>
        /// Метод отсылки пакета
        /// </summary>
        /// <param name="packet">Посылаемый пакет</param>
        /// <returns>Результат отсылки true - все нормально</returns>
        protected bool SendPacket(Packet packet)
        {
            IManager m = ((ITarget)this).Manager;
            // Without a manager nothing is sent, and the call reports false.
            return ( m != null ) ? ( m.SendDown(packet) ) : ( false );
        }

        /// <summary>
        /// Делает пакет ответ на определенный пакет
        /// </summary>
        /// <param name="packet">Пакет запрос</param>
        /// <returns>Пакет ответ</returns>
        protected Packet MakeAnswerPacket(Packet packet)
        {
            IManager m = ((ITarget)this).Manager;

            if (m != null)
                return m.MakeAnswer(packet);

            return null;
        }

        void ITarget.ReceiveUpHandler(ref Packet packet)
        {
            // A result of -1 means no filter accepted the packet, so it is dropped. Any other
            // value is the index of the matching filter, which is passed on.
            int flt = Filter.Filtration(filters, packet);
            if (flt != -1)
            {
                ReceivePacketHandler(packet, flt);
            }
        }

        /// <summary>
        /// Обработчик приема задачи.
        /// </summary>
        /// <param name="packet">Принятый пакет</param>
        /// <param name="flt">Номер фильтра в массиве фильтров, установленный для данной задачи</param>
        protected abstract void ReceivePacketHandler(Packet packet, int flt);
    }
}
