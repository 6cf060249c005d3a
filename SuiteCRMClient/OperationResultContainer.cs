/*
 * Carries an operation's result text together with an error message.
 */
namespace SuiteCRMClient
{
    public class OperationResultContainer
    {
        public string ResultString { get; set; }
        public string Error { get; set; }
    }
}
