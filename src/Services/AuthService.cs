/*
 * Posts a username and password as JSON to a fixed token endpoint and turns the outcome into an
 * AuthResult. A network failure, a non-success status and a success body without a token each end
 * as Success false with a Message. Both failure bodies go through the same tag stripping and
 * credential-message mapping. Only a non-empty token or access_token field gives Success true.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PhoneFlash.Utilities;

namespace PhoneFlash.Services
{
    /// <summary>
    /// שירות אימות: מטפל בהתחברות מול שרת האימות.
    /// מחזיר טוקן ב-AuthResult בהצלחה, או הודעת שגיאה ב-Message בכישלון.
    /// </summary>
    public static class AuthService
    {
        /// <summary>
        /// The endpoint passes through ServerAddress.Apply once, during static initialization, so
        /// the value stays fixed for the process lifetime.
        /// </summary>
        private static readonly string loginEndpoint = ServerAddress.Apply("https://auth-server.example/wp-json/jwt-auth/v1/token");

        public static async Task<AuthResult> LoginAsync(string username, string password)
        {
            // A new client is created and disposed on each call, so no connection state carries
            // over between logins.
            using var client = new HttpClient();

            // The anonymous object serializes with property names taken from the parameter names,
            // giving username and password keys.
            var payload = new { username, password };
            var json = JsonConvert.SerializeObject(payload);
            var content = new StringContent(json, Encoding.UTF8, "application/json");

            HttpResponseMessage response;
            try
            {
                // PostAsync does not throw on error status codes, so only transport failures reach
                // the catch. The catch logs the exception and gives the caller a generic message.
                response = await client.PostAsync(loginEndpoint, content);
            }
            catch (Exception ex)
            {
                Logger.error($"Login Failed. Network error: {ex}");
                return new AuthResult { Success = false, Message = "Login Failed. Network error" };
            }

            if (!response.IsSuccessStatusCode)
            {
                var err = await response.Content.ReadAsStringAsync();
                Logger.error($"Login failed. Status: {response.StatusCode}. Response: {err}");
                // Attempt to produce a friendly error message from server response
                try
                {
                    string friendly = err ?? string.Empty;
                    // Leading BOM and zero-width space characters are trimmed so the parser
                    // accepts the body. A plain-text body throws here, and the catch returns it
                    // unchanged as the message.
                    var parsedErr = JsonConvert.DeserializeObject<dynamic>(err.TrimStart('\uFEFF', '\u200B'));
                    if (parsedErr != null && parsedErr.message != null)
                    {
                        friendly = parsedErr.message.ToString();
                    }
                    // strip HTML tags and map known credential errors
                    friendly = System.Net.WebUtility.HtmlDecode(Regex.Replace(friendly, "<.*?>", string.Empty)).Trim();
                    // Example: a message of <strong>Error:</strong> The username or password you
                    // entered is incorrect loses its tags, matches case-insensitively, and is
                    // replaced by the fixed Hebrew message.
                    if (friendly.IndexOf("incorrect_password", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        friendly.IndexOf("username or password", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        friendly.IndexOf("The username or password you entered is incorrect", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        friendly = "שם משתמש או סיסמה שגויים";
                    }
                    return new AuthResult { Success = false, Message = friendly };
                }
                catch (Exception parseEx)
                {
                    Logger.error($"Failed to parse login error response: {parseEx}");
                    return new AuthResult { Success = false, Message = err };
                }
            }

            var body = await response.Content.ReadAsStringAsync();

            try
            {
                // Remove any common BOM or zero-width characters that may be present
                body = body.TrimStart('\uFEFF', '\u200B');

                dynamic parsed = JsonConvert.DeserializeObject(body);
                // The token field wins over access_token, and a body that is not JSON throws
                // before this point and reaches the outer catch.
                string token = parsed?.token ?? parsed?.access_token ?? null;

                if (!string.IsNullOrEmpty(token))
                {
                    return new AuthResult { Success = true, Token = token };
                }

                // Try to detect a returned error message inside the JSON body
                try
                {
                    // An empty body parses to null, so friendly stays empty and the result is
                    // Success false with an empty Message.
                    string friendly = body.TrimStart('\uFEFF', '\u200B');
                    var parsedBody = JsonConvert.DeserializeObject<dynamic>(friendly);
                    if (parsedBody != null && parsedBody.message != null)
                    {
                        friendly = parsedBody.message.ToString();
                    }

                    friendly = System.Net.WebUtility.HtmlDecode(Regex.Replace(friendly, "<.*?>", string.Empty)).Trim();
                    // Matching is ordinal and case-insensitive, so INCORRECT_PASSWORD also maps to
                    // the fixed message.
                    if (friendly.IndexOf("incorrect_password", StringComparison.OrdinalIgnoreCase) >= 0 ||
                        friendly.IndexOf("username or password", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        friendly = "שם משתמש או סיסמה שגויים";
                    }
                    return new AuthResult { Success = false, Message = friendly };
                }
                catch
                {
                    return new AuthResult { Success = false, Message = body };
                }
            }
            catch (Exception ex)
            {
                Logger.error($"Failed parsing login response: {ex}");
                // The full exception goes only to the log, and the caller sees a generic text.
                return new AuthResult { Success = false, Message = "Invalid server response" };
            }
        }
    }
}
