namespace CALLARIO
{
    /// <summary>
    /// Управляемый менеджером объект: канал, сервис или задача.
    /// </summary>
    public interface ITarget
    {
        /// <summary>
        /// Идентификатор объекта, по которому менеджер упорядочивает объекты.
        /// </summary>
        HandlerId Id { get; set; }

        /// <summary>
        /// Менеджер, которому принадлежит объект.
        /// </summary>
        IManager Manager { get; set; }

        void ReceiveUpHandler(ref Packet packet);
        void ReceiveDownHandler(ref Packet packet);
        void MakeAnswerHandler(ref Packet packet);

        void ChangeOurAddress(Address our_address);
        void ChangeRecGroups(Address[] groups);
        void ChangeTrnGroup(Address group);
        void ChangeFixGroup(bool fix_group);
    }
}
