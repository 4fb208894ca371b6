/*
 * Asks for an auto-save, with a flag for also making a backup, and carries an error-code result in
 * the same stream. Encode writes the base header, the flag, then the result; Decode reads them
 * back in that order.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class AutoSaveCommand : NovapointCommandBase
	{
		public AutoSaveCommand() : base()
		{
			SaveAndBackup = false;
		}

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
			get { return CommandIds.AUTO_SAVE; }
		}

		public override void Encode(Streaming.BinaryStream stream)
		{
			base.Encode(stream);
			stream.Write(this.SaveAndBackup);
			m_result.Encode(stream);
		}
		public override void Decode(Streaming.BinaryStream stream)
		{
			base.Decode(stream);
			stream.Read(out bool value);
			this.SaveAndBackup = value;
			m_result.Decode(stream);
		}
		public bool SaveAndBackup { get; set; }

		/// <summary>
		/// Created with the command, so Encode and Decode always have it to write and read; its
		/// error code starts at 0.
		/// </summary>
		private AutoSaveCommandResult m_result = new AutoSaveCommandResult();
	}
	
	public class AutoSaveCommandResult : ICommandResult
	{
		public AutoSaveCommandResult()
		{
			this.ErrorCode = 0;
		}

		public void Encode(Streaming.BinaryStream stream)
		{
			stream.Write(this.ErrorCode);
		}
		
		public void Decode(Streaming.BinaryStream stream)
		{
			stream.Read(out int i);
			this.ErrorCode = i;
		}
		public int ErrorCode { get; set; }
	}

}
