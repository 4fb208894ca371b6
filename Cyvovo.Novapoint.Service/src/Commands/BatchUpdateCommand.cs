/*
 * Marks the beginning or end of a batch of updates with one flag and streams its result after it.
 * The result writes its own begin flag before its error code. Command and result therefore each
 * carry an IsBegin value, and the two are set separately.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class BatchUpdateCommand : NovapointCommandBase
	{
		public override void Invoke(ICommandInvokerStrategy invokerStrategy)
		{
			invokerStrategy.Invoke(this);
		}

		public override ICommandResult Result
		{
			get { return m_result; }
		}

		public override CommandIds CommandId
		{
			get { return CommandIds.BATCH_UPDATE; }
		}

		public override void Encode(Streaming.BinaryStream stream)
		{
			base.Encode(stream);
			stream.Write(m_isBegin);
			m_result.Encode(stream);
		}
		public override void Decode(Streaming.BinaryStream stream)
		{
			base.Decode(stream);
			stream.Read(out m_isBegin);
			m_result.Decode(stream);
		}

		public bool IsBegin
		{
			get { return m_isBegin; }
			set { m_isBegin = value; }
		}

		private bool m_isBegin;
		private BatchUpdateCommandResult m_result = new BatchUpdateCommandResult();
	}
	
	public class BatchUpdateCommandResult : ICommandResult
	{
		public BatchUpdateCommandResult()
		{
			// Runs after the field initializer, so a new result starts with error code 0, not -1.
			m_ErrorCode = 0;
		}
		public void Encode(BinaryStream stream)
		{
			// Flag first, then error code; Decode reads them in the same order.
			stream.Write(m_isBegin);
			stream.Write(m_ErrorCode);
		}
		public void Decode(BinaryStream stream)
		{
			stream.Read(out m_isBegin);
			stream.Read(out m_ErrorCode);
		}
		/// <summary>
		/// System.Boolean
		/// </summary>
		public bool IsBegin 
		{
			get {return m_isBegin;}
			set {m_isBegin = value;}
		}
		/// <summary>
		/// System.Int32
		/// </summary>
		public int ErrorCode 
		{
			get {return m_ErrorCode;}
			set {m_ErrorCode = value;}
		}
		private bool	m_isBegin;
		private int		m_ErrorCode = -1;
	}

}
