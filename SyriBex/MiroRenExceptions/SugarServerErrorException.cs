using System.Text;

namespace SyriBex.MiroRenExceptions
{
    /// <summary>
    /// Raised when server returns content with error Last Modified error (OUTLOOK-669)
    /// </summary>
    public class SugarServerErrorException: SugarException
    {
        /// <summary>
        /// All three parts go into the message text and are not kept as separate properties, so
        /// callers cannot read them back individually.
        /// </summary>
        public SugarServerErrorException(
            string message, 
            string number, 
            string request) :
            base(FormatExceptionMessage(message, number, request))
        {
        }

        // Private functions
        /// <summary>
        /// Formats message given
        /// </summary>
        /// <param name="message">original message</param>
        /// <param name="number">number of original exception</param>
        /// <param name="req">failed request</param>
        /// <returns>formatted exception message</returns>
        private static string FormatExceptionMessage(string message, string number, string req)
        {
            // For example, ("Bad data", "40", "Get") gives "Sugar server error: Bad data (40) for
            // request Get".
            var builder = new StringBuilder("Sugar server error: ");
            
            // StringBuilder.Append with a null string appends nothing, so a null part leaves an
            // empty gap in the text and does not throw.
            builder.
                Append(message)
                    .Append(" (")
                    .Append(number)
                .Append(") for request ")
                    .Append(req);

            return builder.ToString();
        }
    }
}
