namespace CALLARIO
{
    /// <summary>
    /// Менеджер, передающий пакеты между управляемыми объектами.
    /// </summary>
    public interface IManager
    {
        bool SendUp(Packet packet);
        bool SendDown(Packet packet);
        bool ContinueSendDown(ITarget target, Packet packet);
        Packet MakeAnswer(Packet packet);
        bool Remove(ITarget target);
    }
}
