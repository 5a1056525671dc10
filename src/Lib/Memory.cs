/*
 * Static byte-array helpers: little-endian integer reads and writes at an index, slicing and
 * appending arrays, element search, bit-field access within an int, and writing a decimal string
 * as bytes. The index arguments are not range-checked here, so the caller must keep them inside
 * the arrays.
 */
using System;

namespace Lib
{
	//Процедуры манипуляции с памятью
	public static class Memory
	{
		/// <summary>
		/// Little-endian: bytes 0x34, 0x12 at _index give 0x1234, and SetUshort writes them back in
		/// the same order.
		/// </summary>
		public static ushort GetUshort( byte[] buff, int _index)
		{
			ushort _ushort = 0;
			for (int i = 0;i < 2;i++)
				_ushort |= (ushort)( buff[_index + i] << i * 8);
			return _ushort;
		}
		public static void SetUshort( ushort value, byte[] buff, int _index)
		{
			for (int i = 0;i < 2;i++)
				buff[_index + i] = (byte)( value >> i * 8);
		}

		public static uint GetUint( byte[] buff, int _index)
		{
			uint _uint = 0;
			for (int i = 0;i < 4;i++)
				_uint |= (uint)buff[_index + i] << (i * 8);
			return _uint;
		}
		public static void SetUint( uint value, byte[] buff, int _index)
		{
			for (int i = 0;i < 4;i++)
				buff[_index + i] = (byte)( value >> i * 8);
		}

		/// <summary>
		/// Reads up to 8 bytes, low byte first, with count clamped to 8. Bytes 01 02 03 with count
		/// 3 give 0x030201, and a count of zero or less gives 0.
		/// </summary>
		public static ulong GetValue( byte[] buff, int _index, int count)
		{
			ulong _ulong = 0;
			if (count > 8)
				count = 8;
			for (int i = 0;i < count; i++)
				_ulong |= (ulong)buff[_index + i] << (i * 8);
			return _ulong;
		}
		public static void SetValue( ulong value, byte[] buff, int _index, int count)
		{
			if (count > 8)
				count = 8;
			for (int i = 0;i < count;i++)
				buff[_index + i] = (byte)( value >> i * 8);
		}


        //процедура вырезающая часть массива
        public static void RestrictArray( ref byte[] buff, int index, int len)
        {
            // An index at or past the end replaces buff with null. With len <= 0 the array is left
            // unchanged, not cut at index. For a 10-byte array, index 4 and len 3 keep bytes 4..6,
            // and len 20 keeps bytes 4..9.
            int len_ = buff.Length - index;
            if (len_ <= 0)
            {
                buff = null;
                return;
            }
            else if (len > 0)
            {
                if (len < len_)
                    len_ = len;

                byte[] _buff = new byte[len_];
                Array.Copy(buff, index, _buff, 0, len_);
                buff = _buff;
            }
        }

		//процедура расширяющая массив
		public static void JoinArray( ref byte[] buff, byte[] block)
		{
			//если добавлять нечего - выходим
			if (block == null || block.Length <= 0)
				return;
			// A null or empty buff is replaced by a fresh array; otherwise block is appended after
			// the existing bytes.
			int block_len = block.Length;
			int buff_len = 0;
			//если основной массив пустой
			if (buff == null || buff.Length == 0)
				//просто создаем его
				buff = new byte[block_len];
			else
			{
				buff_len = buff.Length;
				//увеличиваем размер
				Array.Resize( ref buff, buff_len + block_len );
			}
			//добавим блок
			Array.Copy( block, 0, buff, buff_len, block_len );
		}

        //процедура расширяющая массив
        public static void JoinPartArray(ref byte[] buff, byte[] block, int index, int len)
        {
            if (block == null || block.Length <= 0 || index < 0 || len <= 0) 
                return;

            // Clamps len so the copy stops at the end of block: block length 5, index 3, len 4
            // copies 2 bytes.
            if (index + len > block.Length)
                len = block.Length - index;

            int buff_len = 0;
            //если основной массив пустой
            if (buff == null || buff.Length == 0)
                //просто создаем его
                buff = new byte[len];
            else
            {
                buff_len = buff.Length;
                //увеличиваем размер
                Array.Resize(ref buff, buff_len + len );
            }
            //добавим блок
            Array.Copy( block, index, buff, buff_len, len);
        }

		//процедура поиска элемента в массиве
		public static bool FindElement<T>( T[] array, T element)
		{
			// Compares with Equals; a null or empty array gives false.
			if (array != null && array.Length > 0)
				for (int i = 0; i < array.Length; i++)
					if (array[i].Equals(element))
						return true;
			return false;
		}

		//процедура поиска неравного элемента элементу
		public static bool FindDifferentElement<T>( T[] array, T element)
		{
			if (array != null && array.Length > 0)
				for (int i = 0; i < array.Length; i++)
					if ( !array[i].Equals(element) )
						return true;
			return false;
		}


		//процедура получения бита из cell
		public static bool GetBit( int _int, int _index)
		{
			if ( ( _int >> _index & 1 ) != 1 ) return false;
			return true;
		}

		//процедура установки бита в cell
		public static int SetBit( int _int, int _index, bool _value)
		{
			// Clearing XORs the bit with all ones to get a mask of every other bit, so
			// SetBit(0b1010, 1, false) gives 0b1000.
			return (int)( _value ? _int  | 1 << _index : _int & ((1 << _index) ^ 0xFFFFFFFF) );
		}

		//процедура получения n бит из cell
		public static int GetBits( int _int, int _index, int _count)
		{
			// Copies _count bits starting at _index into the low bits, so GetBits(0xF0, 4, 4)
			// gives 0xF.
			int _tmpint = 0;
			for ( int i=0; i < _count; i++ )
				_tmpint = SetBit( _tmpint, i, GetBit( _int, _index+i ) );
			
			return _tmpint;
		}

		//процедура установки n бит в cell
		public static int SetBits( int _int, int _index, int _count, int _value)
		{
			// Writes the low _count bits of _value into _int starting at _index, leaving other
			// bits as they were.
			int _tmpint = _int;
			for ( int i=0; i < _count; i++ )
				_tmpint = SetBit( _tmpint, _index+i, GetBit(_value,i) );
			
			return _tmpint;
		}


		//процедура преобразующая строку в массив байт
		public static int StrToBytes( string str, ref byte[] des, int _index, int _size)
		{
			// Parses an unsigned decimal string and writes its low _size bytes little-endian:
			// "258" with _size 2 gives 0x02, 0x01. Returns _size, or 0 if parsing fails.
			ulong val = 0;
			if ( !ulong.TryParse( str, out val ) )
				return 0;

			for (int i=0;i<_size;i++)
			{	
				des[_index+i] = (byte)val;
				val >>= 8;
			}
			return _size;
		}

	}
}
