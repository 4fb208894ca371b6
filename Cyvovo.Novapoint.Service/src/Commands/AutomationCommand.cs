/*
 * Streams a task GUID and a numeric mode after the base header. The result object is exposed
 * through Result but is not written or read in this stream.
 */
using System;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class AutomationCommand : NovapointCommandBase
	{
		public AutomationCommand() : base()
		{
		}

		public override ICommandResult Result
		{
			get { return m_result; }
		}

		public override CommandIds CommandId
		{
			get { return CommandIds.AUTOMATION_COMMAND; }
		}

		public override void Invoke(ICommandInvokerStrategy invokerStrategy)
		{
			invokerStrategy.Invoke(this);
		}

		public override void Encode(BinaryStream stream)
		{
			base.Encode(stream);
			stream.Write(m_taskGuid);
			stream.Write(m_mode);
		}

		public override void Decode(BinaryStream stream)
		{
			base.Decode(stream);
			stream.Read(out m_taskGuid);
			// A stream that ends right after the GUID still decodes; the mode then defaults to
			// Execute.
			if (stream.EndOfStream)
			{
				Mode = AutomationCommandMode.Execute;
			}
			else
			{
				stream.Read(out m_mode);
			}
		}

		public Guid TaskGuid
		{
			get { return m_taskGuid; }
			set { m_taskGuid = value; }
		}
		public AutomationCommandMode Mode
		{
			// Mode is held as a uint and cast both ways, so a number with no enum name is kept
			// unchanged.
			get { return (AutomationCommandMode)m_mode; }
			set { m_mode = (uint)value; }
		}
		private AutomationCommandResult	m_result = new AutomationCommandResult();
		private Guid					m_taskGuid;
		private uint					m_mode;
	} // class AutomationCommand
}
