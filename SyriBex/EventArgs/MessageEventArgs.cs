/*
 * Event data holding one text, as the direction start and end handlers receive it.
 */
namespace SyriBex.EventArgs
{
    public class MessageEventArgs : System.EventArgs
    {
        public string Message { get; set; }
    }
}
