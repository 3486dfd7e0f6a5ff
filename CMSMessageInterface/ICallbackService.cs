namespace CMSMessageInterface
{
    /// <summary>
    /// Receives a message to show to the user.
    /// </summary>
    public interface ICallbackService
    {
        void SendCallbackMessage(string message);
    }
}
