namespace CALLARIO
{
    /// <summary>
    /// Дополнительные параметры драйвера консоли
    /// </summary>
    public struct ExtConsoleCommand
    {
        /// <summary>
        /// Ввдоль клавиши 
        /// </summary>
        public static readonly Command KEY_SEND = new Command(0x10);

        /// <summary>
        /// Обновить дисплей
        /// </summary>
        public static readonly Command REFRESH_DISPLAY = new Command(0x11);
        
        /// <summary>
        /// Включить режим производства (обработка в дополнительных обработчиках)
        /// </summary>
        public static readonly Command FACTORY_RIGHTS_ON = new Command(0x12);
        
        /// <summary>
        /// Выключить режим производства (обработка в текущих обработчиках)
        /// </summary>
        public static readonly Command FACTORY_RIGHTS_OFF = new Command(0x13);
    }
}
