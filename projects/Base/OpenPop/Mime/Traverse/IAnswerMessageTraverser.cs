namespace OpenPop.Mime.Traverse
{
    /// <summary>
    /// Interface that must be implemented when creating an message traverser instance that does not need a question to find
    /// an answer.
    /// Uses the generic parameter TAnswer to determine the return type of the traversal.
    /// </summary>
    public interface IAnswerMessageTraverser<TAnswer>
	{
        /// <summary>
        /// Method that visits the message root an determines an answer to the question or questions somehow.
        /// </summary>
        TAnswer VisitMessage(Message message);

        /// <summary>
        /// Method that visits an <see cref="MessagePart"/> similar to a message (see <see cref="VisitMessage"/>).
        /// </summary>
        TAnswer VisitMessagePart(MessagePart messagePart);
	}
}
