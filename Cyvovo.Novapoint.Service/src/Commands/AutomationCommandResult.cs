/*
 * Carries an automation outcome as a single int that Encode and Decode stream unchanged;
 * TypedErrorCode views it as ErrorCodeType.
 */
using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
	public class AutomationCommandResult:ICommandResult
	{
		public enum ErrorCodeType 
		{
			Ok = 0,
			NoBinder = -3,
			NoModel = -4,
			InvalidTaskGuid = -5,
			TaskHasNoResult = -6,
			TaskHasNoAutomation = -7,
			QuadriException = -8,
			UnknowCommandMode = -9,
			UnknowException = -100
		};
		public int ErrorCode {
			get { return m_ErrorCode;}
			set { m_ErrorCode = value;}
		}
		public ErrorCodeType TypedErrorCode
		{
			// The cast does not validate, so a code outside the enum, such as -2, comes back as an
			// unnamed ErrorCodeType value.
			get { return (ErrorCodeType)this.ErrorCode; }
			set { this.ErrorCode = (int)value; }
		}
		public void Decode(BinaryStream stream)
		{
			stream.Read(out m_ErrorCode);
		}

		public void Encode(BinaryStream stream)
		{
			stream.Write(m_ErrorCode);
		}

		private int m_ErrorCode;
	} // class AutomationCommandResult
}
