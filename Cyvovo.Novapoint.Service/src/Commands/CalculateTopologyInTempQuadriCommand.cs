using System;
using Cyvovo.Novapoint.Service.Streaming;
using Cyvovo.Novapoint.Service;

namespace Cyvovo.Novapoint.Service.Commands
{
	/// <summary>
	/// Novapoint - Synchronous
	/// Client sends a request to calculate topology for the given GUID to the server.
	/// Server sends back the command result.
	/// </summary>
	public class CalculateTopologyInTempQuadriCommand : NovapointCommandBase
	{
		private string m_GUID = string.Empty;
		
		/// <summary>
		/// Kept as a plain string, not a Guid, and sent without parsing. It defaults to empty
		/// rather than null.
		/// </summary>
		public string GUID
		{
			get { return m_GUID; }
			set { m_GUID = value;}
		}

		private CalculateTopologyInTempQuadriCommandResult m_result = new CalculateTopologyInTempQuadriCommandResult();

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
			get { return CommandIds.CALCULATE_TOPOLOGY_TEMP_QUADRI; }
		}
		/// <summary>
		/// Wire order is base header, the GUID string, then the result. Decode reads the same.
		/// </summary>
		public override void Encode(BinaryStream stream)
		{
			// Encode this instance
			base.Encode(stream);

			stream.Write(m_GUID);

			// Encode command result
			m_result.Encode(stream);
		}

		public override void Decode(BinaryStream stream)
		{
			// Decode this instance
			base.Decode(stream);

			String tmpStr;
			stream.Read(out tmpStr);
			m_GUID = tmpStr;
			// Decode command result
			m_result.Decode(stream);
		}
	}
}
