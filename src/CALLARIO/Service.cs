/*
 * Abstract base for a packet service that hangs off a manager reached through ITarget. Packets
 * arriving upward or downward are checked against the matching filter array, and only those with a
 * matching filter index reach the subclass handler, along with that index. Sending, continuing a
 * downward send and building an answer are all passed on to the manager.
 */
namespace CALLARIO
{
	public abstract class Service : TargetObject,ITarget
	{
		private Filter [] up_filters;
		private Filter [] down_filters;

		public Service (TARGET_OBJ_ID type_,byte id_,Filter [] up_filters_,Filter [] down_filters_)
			:base(type_,id_)
		{
			up_filters = up_filters_;
			down_filters = down_filters_;
		}

		public Filter [] UpFilterArray
		{
			get { return up_filters; }
			set { up_filters = value; }
		}

		public Filter [] DownFilterArray
		{
			get { return down_filters; }
			set { down_filters = value; }
		}

		protected bool SendPacket(Packet packet)
		{
			// With no manager attached, this returns false; the next two helpers return false and
			// null.
			IManager m = ((ITarget)this).Manager;
			
			return (m!=null ? m.SendDown(packet) : false);
		}

		protected bool ContinueSendDownPacket(Packet packet)
		{	
			IManager m = ((ITarget)this).Manager;
			
			return (m!=null ? m.ContinueSendDown(this,packet) : false);
		}

		protected Packet MakeAnswerPacket(Packet packet)
		{
			IManager m = ((ITarget)this).Manager;
			
			return (m!=null ? m.MakeAnswer(packet) : null);
		}

		void ITarget.ReceiveUpHandler(ref Packet packet)
		{
			// A result of -1 means no filter matched, so the packet is dropped without reaching
			// the subclass.
			int flt = Filter.Filtration(up_filters,packet);
			if(flt != -1)
				ReceiveUpPacketHandler(ref packet,flt);
		}

		void ITarget.ReceiveDownHandler(ref Packet packet)
		{
			int flt = Filter.Filtration(down_filters,packet);
			
			if(flt != -1)
			{
				ReceiveDownPacketHandler(ref packet,flt);
			}
		}

		protected abstract void ReceiveUpPacketHandler(ref Packet packet,int flt);
								
		protected abstract void ReceiveDownPacketHandler(ref Packet packet,int flt);
	}
}
