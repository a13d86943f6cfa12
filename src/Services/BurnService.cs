/*
 * Three static async calls each fetch or post to one server endpoint and turn the JSON reply into
 * a BurnCountResult. GetUserBurnAsync and SuccessBurnAsync send the caller's token as a Bearer
 * header and read flash_count and credits. GetTotalBurnsAsync sends no header and reads
 * total_flash. All three strip a leading BOM or zero-width space before parsing the body with
 * Newtonsoft into a dynamic object. Bad status codes, network errors and other exceptions are
 * logged and come back as a result with Success false, and only GetUserBurnAsync reacts to an
 * expired token by opening the login window.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PhoneFlash.Utilities;

namespace PhoneFlash.Services
{
    public static class BurnService
    {
        // URL עבור שליפת ספירת ה-"שריפות" האישיות של המשתמש
        private static readonly string currentEndpoint = ServerAddress.Apply("https://acme.example/wp-json/phoneflash/v1/me");

        // URL עבור רישום הצלחת FLASH (מעדכן את סה"כ)
        private static readonly string successEndpoint = ServerAddress.Apply("https://acme.example/wp-json/phoneflash/v1/flash-success");

        // URL לספירה הגלובלית, עם פרמטר cb=GUID כדי לעקוף מטמון
        private static string totalEndpoint =>
            ServerAddress.Apply("https://acme.example/wp-json/phoneflash/v1/summary?cb=" + Guid.NewGuid().ToString());

        /// <summary>
        /// GetUserBurnAsync - שולף burn_count המקומי (personal flash_count + credits)
        /// </summary>
        public static async Task<BurnCountResult> GetUserBurnAsync(string token)
        {
            // A new client is made for each call and disposed when the using block ends, so the
            // Authorization header set below applies to this request only.
            using (var client = new HttpClient())
            {
                // הוספת Bearer Token
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                // The Dispatcher call is inside this try, so an exception while opening the login
                // window is also caught and comes back as a failure result.
                try
                {
                    var resp = await client.GetAsync(currentEndpoint);
                    // The body is read before the status check so that an error result can carry
                    // the server's own text.
                    var body = await resp.Content.ReadAsStringAsync();

                    // הסרת BOM ותווים מוסתרים אם צריך
                    dynamic parsed = JsonConvert.DeserializeObject(body.TrimStart('\uFEFF', '\u200B'));

                    // Parsing runs before this check, so an error page that is not valid JSON
                    // throws in DeserializeObject. The generic catch then returns the parser's
                    // message instead of the status code.
                    if (!resp.IsSuccessStatusCode)
                    {
                        // When parsing yields null, the raw body text is used as the error detail.
                        string errorDetail = (parsed != null) ? parsed.ToString() : body;

                        // בדיקה ספציפית לטוקן פג תוקף
                        if (resp.StatusCode == System.Net.HttpStatusCode.Forbidden && errorDetail.Contains("Expired token"))
                        {
                            // Only a 403 whose detail contains "Expired token" takes this path;
                            // any other 403 falls through to the generic server error below.
                            // Invoke runs the delegate on the UI thread and waits for it to
                            // return, because the await continuation may resume off the UI thread.
                            Logger.error("Token expired, showing login window.");
                            // קריאה לפתיחת המסך
                            System.Windows.Application.Current.Dispatcher.Invoke(() =>
                            {
                                // הודעה ידידותית למשתמש
                                AppHelper.ShowLoginWindow("החיבור שלך פג תוקף. אנא התחבר מחדש.");
                            });

                            // The caller gets a failure result; any retry after the login window
                            // closes is left to the caller.
                            return new BurnCountResult
                            {
                                Success = false,
                                Message = "Session expired. User must log in again."
                            };
                        }

                        // Here the detail is both logged and put into Message, so the caller can
                        // show the server's reply.
                        Logger.error($"GetUserBurnAsync failed. Status: {resp.StatusCode}. Response: {errorDetail}");
                        return new BurnCountResult
                        {
                            Success = false,
                            Message = $"Server error {resp.StatusCode}: {errorDetail}"
                        };
                    }

                    // פירוש ה-JSON
                    var result = new BurnCountResult();
                    // Success comes from the JSON success field, not from the HTTP status. A 200
                    // reply without success true gives Success false, yet Message is still "OK"
                    // and the counts are filled in. A missing field is null, and null == true is
                    // false.
                    result.Success = parsed?.success == true;
                    // flash_count + credits
                    result.NewTotal = parsed?.flash_count ?? 0;
                    // The ?? 0 gives zero when the field or the whole parsed object is null. For
                    // example, {"success":true,"flash_count":5} gives NewTotal 5 and Credits 0.
                    result.Credits = parsed?.credits ?? 0;
                    result.Message = "OK";
                    return result;
                }
                catch (HttpRequestException exHttp)
                {
                    // Connection-level failures arrive as HttpRequestException. This catch has to
                    // come before the general Exception catch, or it would never be reached.
                    Logger.error("GetUserBurnAsync: לא ניתן להתחבר לרשת. בדוק את חיבור האינטרנט ונסה שוב");
                    return new BurnCountResult
                    {
                        Success = false,
                        Message = exHttp.Message
                    };
                }
                catch (Exception ex)
                {
                    // The whole exception, stack trace included, goes to the log, while only its
                    // message goes to the caller.
                    Logger.error($"Exception in GetUserBurnAsync: {ex}");
                    return new BurnCountResult
                    {
                        Success = false,
                        Message = ex.Message
                    };
                }
            }
        }

        /// <summary>
        /// SuccessBurnAsync - קריאה לשרת בכל פעם שהפלאש מסתיים בהצלחה ("שריפה" מוצלחת).
        /// </summary>
        public static async Task<BurnCountResult> SuccessBurnAsync(string token, string transactionId, string deviceId)
        {
            // The pattern is the same as in GetUserBurnAsync: one client per call and a Bearer
            // header for this request.
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization =
                    new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);

                try
                {
                    // payload
                    var payload = new
                    {
                        transaction_id = transactionId,
                        device_id = deviceId
                    };
                    // The body carries exactly two keys, transaction_id and device_id. With
                    // default Newtonsoft settings a null argument is written as a JSON null, not
                    // left out.
                    var json = JsonConvert.SerializeObject(payload);
                    var content = new StringContent(json, Encoding.UTF8, "application/json");

                    // There is no expired-token branch here, so a 403 for an expired token comes
                    // back as a generic server error result.
                    var resp = await client.PostAsync(successEndpoint, content);
                    var body = await resp.Content.ReadAsStringAsync();
                    dynamic parsed = JsonConvert.DeserializeObject(body.TrimStart('\uFEFF', '\u200B'));

                    if (!resp.IsSuccessStatusCode)
                    {
                        string errorDetail = (parsed != null) ? parsed.ToString() : body;
                        Logger.error($"SuccessBurnAsync failed. Status: {resp.StatusCode}. Response: {errorDetail}");
                        return new BurnCountResult
                        {
                            Success = false,
                            Message = $"Server error {resp.StatusCode}: {errorDetail}"
                        };
                    }

                    // פירוש ה-JSON
                    var result = new BurnCountResult();
                    // The reply is mapped the same way as in GetUserBurnAsync: the success field
                    // sets Success, and missing counts become zero.
                    result.Success = parsed?.success == true;
                    // flash_count + credits
                    result.NewTotal = parsed?.flash_count ?? 0; 
                    result.Credits = parsed?.credits ?? 0;
                    result.Message = "OK";
                    return result;
                }
                catch (HttpRequestException exHttp)
                {
                    Logger.error("SuccessBurnAsync: לא ניתן להתחבר לרשת. בדוק את חיבור האינטרנט ונסה שוב");
                    return new BurnCountResult
                    {
                        Success = false,
                        Message = exHttp.Message
                    };
                }
                catch (Exception ex)
                {
                    Logger.error($"Exception in SuccessBurnAsync: {ex}");
                    return new BurnCountResult
                    {
                        Success = false,
                        Message = ex.Message
                    };
                }
            }
        }

        /// <summary>
        /// GetTotalBurnsAsync - שולף את הספירה הגלובלית (total_flash), 
        /// URL: /wp-json/phoneflash/v1/summary?cb=GUID
        /// </summary>
        public static async Task<BurnCountResult> GetTotalBurnsAsync()
        {
            // No Authorization header is set, so the summary endpoint is called without the user's
            // token.
            using (var client = new HttpClient())
            {
                // ללא Bearer

                try
                {
                    // A new cb value is built for each call.
                    var resp = await client.GetAsync(totalEndpoint);
                    var body = await resp.Content.ReadAsStringAsync();

                    // The same BOM and zero-width-space trim is applied here as in the other two
                    // calls.
                    dynamic parsed = JsonConvert.DeserializeObject(body.TrimStart('\uFEFF', '\u200B'));

                    if (!resp.IsSuccessStatusCode)
                    {
                        string errorDetail = (parsed != null) ? parsed.ToString() : body;
                        Logger.error($"GetTotalBurnsAsync failed. Status: {resp.StatusCode}. Response: {errorDetail}");
                        return new BurnCountResult
                        {
                            Success = false,
                            Message = $"Server error {resp.StatusCode}: {errorDetail}"
                        };
                    }

                    // פירוש ה-JSON
                    var result = new BurnCountResult();
                    result.Success = parsed?.success == true;
                    // The global count total_flash goes into NewTotal, and Credits keeps its
                    // default value.
                    result.NewTotal = parsed?.total_flash ?? 0;
                    result.Message = "OK";
                    return result;
                }
                catch (HttpRequestException exHttp)
                {
                    Logger.error("GetTotalBurnsAsync: לא ניתן להתחבר לרשת. בדוק את חיבור האינטרנט ונסה שוב");
                    return new BurnCountResult
                    {
                        Success = false,
                        Message = exHttp.Message
                    };
                }
                catch (Exception ex)
                {
                    // Any failure not caused by the network, including a JSON parse error, ends
                    // here and is returned with Success false.
                    Logger.error($"Exception in GetTotalBurnsAsync: {ex}");
                    return new BurnCountResult
                    {
                        Success = false,
                        Message = ex.Message
                    };
                }
            }
        }
    }
}
