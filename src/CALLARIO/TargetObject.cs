namespace CALLARIO
{
    /// <summary>
    /// Обьект для связи манагеров с тегетами
    /// </summary>
    public class TargetObject : ITarget
    {
        private IManager m_manager;
        private HandlerId m_id;

        /// <summary>
        /// Конструктор обьекта
        /// </summary>
        /// <param name="type_">Тип тега</param>
        /// <param name="id_">Идентификатор тега</param>
        public TargetObject(TARGET_OBJ_ID type_, byte id_)
        {
            m_manager = null;

            // The whole identifier is cleared first so that no bits beyond the target type and id
            // carry over.
            m_id.Value = 0;
            m_id.TargetId = type_;
            m_id.Id = id_;
        }

        ~TargetObject()
        {
            // The finalizer takes the object out of its manager's list, if one was ever assigned.
            if ( m_manager != null ) m_manager.Remove(this);
        }
        
        #region "ITarget members"
        HandlerId ITarget.Id { get { return m_id; } set { m_id = value; } }
        IManager ITarget.Manager { get { return m_manager; } set { m_manager = value; } }

        /// <summary>
        /// These handlers do nothing here. Task supplies its own receive handling.
        /// </summary>
        void ITarget.ReceiveUpHandler(ref Packet packet)
        {
            // Обработка события приема пакета с нижнего уровня
        }
        
        void ITarget.ReceiveDownHandler(ref Packet packet)
        {
            // Обработка события приема пакета с верхнего уровня
        }
        
        void ITarget.MakeAnswerHandler(ref Packet packet)
        {
            // Обработка события создания пакета на оснвании полученого 
        }

        void ITarget.ChangeOurAddress(Address our_address)
        {
            // Обработка события смены адреса
        }
        
        void ITarget.ChangeRecGroups(Address[] groups)
        {
            // Обработка события хождения в группы
        }
        
        void ITarget.ChangeTrnGroup(Address group)
        {
            // Обработка события смены группы
        } 
        
        void ITarget.ChangeFixGroup(bool fix_group)
        {
            // Обработка события смены режима синхронизации
        }
        #endregion
    }
}
