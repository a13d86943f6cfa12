/*
 * Plain data holder for a success flag, a new total, a credits count and a message.
 */
using Microsoft.Data.Sqlite;
using Newtonsoft.Json.Linq;

namespace PhoneFlash.Services
{
    public class BurnCountResult
    {
        public bool Success { get; set; }
        public int NewTotal { get; set; }
        public int Credits { get; set; }
        public string Message { get; set; }
    }
}
