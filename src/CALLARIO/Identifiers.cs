namespace CALLARIO
{
    /// <summary>
    /// Тип управляемого объекта. Каналы лежат ниже всех, задачи выше всех.
    /// </summary>
    public enum TARGET_OBJ_ID : byte
    {
        CHANNEL = 1,
        NET_SERVICE,
        TOP_NET_SERVICE,
        TRANSPORT_SERVICE,
        TOP_TRANSPORT_SERVICE,
        TASK
    }

    /// <summary>
    /// Критерий фильтра: не важно, только, кроме.
    /// </summary>
    public enum FTYPE
    {
        DONT_CARE = 0,
        ONLY,
        EXCEPT
    }

    /// <summary>
    /// Ключи служебных данных сетевого уровня.
    /// </summary>
    public enum NET_SERVICE_ID : byte
    {
        RETRANSLATION = 129,
        CHANNELS = 130,
        GATEWAY = 131,
        ALL_ID = 0xFF
    }

    /// <summary>
    /// Ключи служебных данных транспортного уровня.
    /// </summary>
    public enum TRANSPORT_SERVICE_ID : byte
    {
        ALL_ID = 0xFF
    }

    /// <summary>
    /// Тип ретрансляции; в заголовке ретрансляции занимает 2 бита.
    /// </summary>
    public enum RetranslationType : byte
    {
        Sequence = 0,
        Priority = 1,
        Group = 2,
        Common = 3,
        Old = Sequence,
        None = 4
    }
}
