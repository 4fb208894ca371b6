/*
 * Carries an analytics event, a name plus string key/value properties, and its error-code result
 * through a BinaryStream. Encode and Decode share one field order: base header, event name,
 * property count, each key then its value, then the result's error code. The two methods must
 * change together.
 */
using System.Collections.Generic;
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class AnalyticsCommand : NovapointCommandBase
	{
		public AnalyticsCommand() : base()
		{
			EventProperties = new Dictionary<string, string>();
			m_result = new AnalyticsCommandResult();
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
			get { return CommandIds.ANALYTICS_REPORT; }
		}

		public override void Encode(Streaming.BinaryStream stream)
		{
			base.Encode(stream);

			stream.Write(this.EventName);
			// The count goes first so Decode knows how many key/value pairs follow; an empty
			// dictionary writes just 0.
			stream.Write(this.EventProperties.Count);
			foreach (var property in this.EventProperties)
			{
				stream.Write(property.Key);
				stream.Write(property.Value);
			}
			m_result.Encode(stream);
		}
		public override void Decode(Streaming.BinaryStream stream)
		{
			base.Decode(stream);

			stream.Read(out string s);
			this.EventName = s;

			// Cleared first so decoding into a reused instance keeps no old entries;
			// Dictionary.Add throws if the stream holds a duplicate key.
			this.EventProperties.Clear();
			stream.Read(out int size);
			for (int i = 0; i < size; i++)
			{
				stream.Read(out string key);
				stream.Read(out string val);
				this.EventProperties.Add(key, val);
			}
			m_result.Decode(stream);
		}
		public string EventName { get; set; }
		public Dictionary<string, string> EventProperties { get; set; }

		private AnalyticsCommandResult m_result;
	}

	public class AnalyticsCommandResult : ICommandResult
	{
		public AnalyticsCommandResult()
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
