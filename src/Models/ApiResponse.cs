/*
 * Carries a server reply's success flag, error text and untyped return value.
 */
namespace PhoneFlash.Models
{
    // ServerResponse (Success, ErrorMessage, ReturnValue)
    public class ApiResponse
    {
        public bool Success { get; set; }
        public string ErrorMessage { get; set; }
        public object ReturnValue { get; set; }
    }
}
