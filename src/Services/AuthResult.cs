namespace PhoneFlash.Services
{
    /// <summary>
    /// Result of a login: the token on success, otherwise the message to show.
    /// </summary>
    public class AuthResult
    {
        public bool Success { get; set; }
        public string Token { get; set; }
        public string Message { get; set; }
    }
}
