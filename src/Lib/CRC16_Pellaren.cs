/*
  CRC-16 телеграммы Россия - в программе на С#
 
  Например, при передаче в телеграмме FF0004 CRC-16 имеет вид 181B. 
  В телеграмме передается CRC-16 в младшим байтом вперед, 
  при передаче телеграммы с контрольной суммой получится FF0004 1B18.

 */

namespace Lib
{
    /// <summary>
    /// Контрольная сумма
    /// </summary>
    public class CRC16_Pellaren
    {
        //Значение при котором CRC 0x0000
        public const ushort DefaultConst = 0xFFFF;

        //Конструктор
        public CRC16_Pellaren()
        {
        }

        //Функция очистки контрольной суммы
        public void Clear()
        {
            // Same value as DefaultConst: starting from all ones is what makes an empty block give
            // 0x0000.
            regCRC = DefaultConst;
        }
        public void Set(ushort _value)
        {
            regCRC = _value;
        }

        //Функция подсчета контрольной суммы для байта
        public ushort AddByte(byte _byte)
        {
            ushort mix;
            // Only the low byte of this XOR matters, because the shifts below push the high byte
            // out of the 16-bit result.
            mix = (ushort)(regCRC ^ _byte);
            mix = (ushort)(mix << 8 ^ mix << 11 ^ mix << 12 ^ mix << 13);
            regCRC = (ushort)(regCRC >> 8 ^ mix ^ mix >> 2 ^ mix >> 5 ^ mix >> 6 ^ mix >> 8 ^ mix >> 10 ^ mix >> 11 ^ mix >> 12 ^ mix >> 13);
            // The register keeps the value before inversion; callers get the result XOR 0xFFFF.
            return (ushort)(regCRC ^ 0xFFFF);
        }

        //Функция подсчета контрольной суммы для блока
        public ushort AddBlock(byte[] _buffer, int offset, int len)
        {
            if (_buffer != null && _buffer.Length > 0)
            {
                if (offset < 0)
                {
                    offset = 0;
                }
                // len turns into an end index here; for example offset 2 and len 3 process bytes 2
                // to 4.
                len += offset;
                int size = len <= _buffer.Length ? len : _buffer.Length;
                for (int i = offset; i < size; i++)
                {
                    AddByte(_buffer[i]);
                }
            }
            //Эта функция изменяет значение контрольной суммы 
            //в инвертированном значении для корректного нулевого блока
            return (ushort)(regCRC ^ 0xFFFF);
        }
        public ushort GetValue()
        {
            return (ushort)(regCRC ^ 0xFFFF);
        }

        /// <summary>
        /// Запись CRC16 в буфер сообщения по смещению
        /// </summary>
        /// <param name="_buffer">Буфер сообщения</param>
        /// <param name="offset">Смещение записи</param>
        public void GetValue(byte[] _buffer, int offset)
        {
            ushort value = (ushort)(regCRC ^ 0xFFFF);
            // The low byte is written first, as the telegram needs; _buffer must hold offset+1.
            _buffer[offset] = (byte)value; //Младший байт
            _buffer[offset + 1] = (byte)(value >> 8);  //Старший байт
        }

        private ushort regCRC = DefaultConst;
    }
}
