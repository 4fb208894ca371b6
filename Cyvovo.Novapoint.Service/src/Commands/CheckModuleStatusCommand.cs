/*
 * Asks about a module by name and major and minor version, and streams the reply after those
 * fields. Encode writes the base header, name, major, minor, then the result. Decode reads the
 * same sequence, so the two must stay in step.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class CheckModuleStatusCommand : NovapointCommandBase
	{
		public CheckModuleStatusCommand() : base()
		{
			ModuleName = "";
			MajorVersion = 0;
			MinorVersion = 0;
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
			get { return CommandIds.CHECK_MODULE_STATUS; }
		}

		public override void Encode(BinaryStream stream)
		{
			base.Encode(stream);
			stream.Write(this.ModuleName);
			stream.Write(this.MajorVersion);
			stream.Write(this.MinorVersion);
			m_result.Encode(stream);
		}
		public override void Decode(BinaryStream stream)
		{
			base.Decode(stream);

			stream.Read(out string s);
			this.ModuleName = s;
			stream.Read(out int i);
			this.MajorVersion = i;
			stream.Read(out i);
			this.MinorVersion = i;
			m_result.Decode(stream);
		}
		public string ModuleName { get; set; }
		public int MajorVersion { get; set; }
		public int MinorVersion { get; set; }

		/// <summary>
		/// The result instance is created with the command, so Encode and Decode always have it to
		/// write from and read into.
		/// </summary>
		private CheckModuleStatusCommandResult m_result = new CheckModuleStatusCommandResult();
	}
}
