using Cyvovo.Novapoint.Service.Streaming;

namespace Cyvovo.Novapoint.Service.Commands
{
    /// <summary>
    /// Summary description for ICommand.
    /// </summary>
    public interface ICommand : IStreaming
    {
        /// <summary>
        /// The the invocation of the command is hadle by a command invoker.
        /// </summary>
        void Invoke(ICommandInvokerStrategy invokerStrategy);

        /// <summary>
        /// The invocation of the comand is done on the peer side by the
        /// receiving command terminal that pass the request on the the 
        /// implementing command handler. This should be used to handle versioning issues. 
        /// </summary>
		bool DecodeVersion(BinaryStream stream, out string msg);

        /// <summary>
        /// Result instance the peer fills in; the command owns it.
        /// </summary>
        ICommandResult Result { get; }
        /// <summary>
        /// Id written in the stream header so the receiver can choose the matching command type.
        /// </summary>
        CommandIds CommandId { get; }
    }
    public interface ICommandInvokerStrategy
    {
        /// <summary>
        /// Returns whether the invocation was handled; the command passes itself as the argument.
        /// </summary>
        bool Invoke(ICommand commandToInvoke);

    }
    /// <summary>
    /// Result of a command, streamable like the command itself; an error code of 0 means success in
    /// this code.
    /// </summary>
    public interface ICommandResult : IStreaming
    {
        //Error code for this command
        int ErrorCode { get; set; }

    }
}
