/*
 * Exception for API failures carrying an integer Code, set by either constructor, with an optional
 * inner exception as cause.
 */
using System;
namespace ProfQuizMobileXF
{
    public class ApiException : Exception
    {
        public int Code { get; private set; }

        public ApiException(int code, string message) : base(message)
        {
            Code = code;
        }
        public ApiException(int code, string message, Exception innerException) : base(message, innerException)
        {
            Code = code;
        }
    }
   
}
