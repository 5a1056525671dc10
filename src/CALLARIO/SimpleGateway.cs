/*
 * Holds a gateway status byte with accessors that read and write its separate bits, plus the
 * command and result codes used for gateway packet requests and sends. The status converts
 * implicitly to and from byte, so it can be stored as a raw byte.
 */
namespace CALLARIO
{
	public struct GatewayStatus
	{
		private byte m_value;

		public GatewayStatus(byte v)
		{
			m_value = v;
		}

		public static implicit operator GatewayStatus(byte v)
		{
			return new GatewayStatus(v);
		}
		
		public static implicit operator byte (GatewayStatus c)
		{
			return c.m_value;
		}
		
		public byte Value
		{
			get { return m_value; }
			set { m_value = value; }
		}
		
		public byte MasterValue
		{
			// This covers bits 5 to 7, the same bits as Mode, MasterCnt and SlaveCnt. For example,
			// 0xA4 reads as 0xA0, and the setter keeps the low five bits, so setting 0xE0 on 0x04
			// gives 0xE4.
			get { return (byte)(m_value & 0xE0); }
			set { m_value = (byte)((m_value & 0x1F) | (value & 0xE0)); }
		}
		
		public bool Reset
		{
			get { return ((m_value & 0x04) != 0); }
			set { m_value = (byte)(value ? m_value|0x04 : m_value&~0x04); }
		}

		public bool FullTrn
		{
			get { return ((m_value & 0x08) != 0); }
			set { m_value = (byte)(value ? m_value|0x08 : m_value&~0x08); }
		}
		
		public bool OverflowRec
		{
			get { return ((m_value & 0x10) != 0); }
			set { m_value = (byte)(value ? m_value|0x10 : m_value&~0x10); }
		}

		public byte Mode
		{
			get { return (byte)(((m_value & 0x20) != 0) ? 1 : 0); }
			// Only bit 0 of the input counts, so setting 2 clears bit 0x20 and setting 3 sets it;
			// the getter returns 0 or 1.
			set { m_value = (byte)(((value & 0x01) != 0) ? m_value|0x20 : m_value&~0x20); }
		}

		public byte MasterCnt
		{
			get { return (byte)(((m_value & 0x40) != 0) ? 1 : 0); }
			set { m_value = (byte)(((value & 0x01) != 0) ? m_value|0x40 : m_value&~0x40); }
		}

		public byte SlaveCnt
		{
			get { return (byte)(((m_value & 0x80) != 0) ? 1 : 0); }
			set { m_value = (byte)(((value & 0x01) != 0) ? m_value|0x80 : m_value&~0x80); }
		}
	}


	public struct GatewayCommand
	{
		public static readonly Command PACKET_REQUEST = new Command(0x10);
		public static readonly Command PACKET_SEND	  = new Command(0x11);
	}


	public struct GatewayResult
	{
		public static readonly Result REC_BUFFER_EMPTY	= new Result(0x10);
		public static readonly Result TRN_BUFFER_FULL		= new Result(0x50);
		public static readonly Result UNSUPPORTED_MODE	= new Result(0x51);
	}
}
