namespace CALLARIO
{
    /// <summary>
    /// Сервис сетевого уровня. Номера идут по порядку создания.
    /// </summary>
    public abstract class NetService : Service
    {
        private static byte LastId;

        protected NetService(bool top_, Filter[] up_filters_, Filter[] down_filters_)
            : base(top_ ? TARGET_OBJ_ID.TOP_NET_SERVICE : TARGET_OBJ_ID.NET_SERVICE, ++LastId,
                   up_filters_, down_filters_)
        {
        }
    }
}
