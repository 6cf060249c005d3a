/*
 * An exception that carries a string error number alongside its description, which becomes
 * Message.
 */
using System;

namespace SuiteCRMClient
{
    public class clsMyExceptions: Exception
    {
        public string ErrorNumber { get; private set; }

        public clsMyExceptions(string errorNumber, string description) : base(description)
        {
            ErrorNumber = errorNumber;
        }
    }
}
