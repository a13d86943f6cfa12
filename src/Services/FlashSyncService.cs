/*
 * Reports each locally completed flash of a user to the server, marking it Synced on success; the
 * first failure bumps its retry count, sets HasUnsynced and stops the loop.
 */
using System;
using System.Threading.Tasks;
using PhoneFlash.Models;

namespace PhoneFlash.Services
{
    public class FlashSyncService
    {
        public static async Task<BurnCountResult> TrySyncCompletedFlashesAsync(string token, string userName)
        {
            var completed = App.FlashDb.GetTransactionsByUser(userName, FlashStatus.Completed);
            // Stays null when the user has no completed transactions, so callers get null rather
            // than a result object.
            BurnCountResult result = null;

            foreach (var trx in completed)
            {
                // לשלוח לשרת
                result = await BurnService.SuccessBurnAsync(token, trx.TransactionId, trx.DeviceId);

                if (result.Success)
                {
                    
                    App.FlashDb.UpdateStatus(trx.TransactionId, FlashStatus.Synced, DateTime.Now);
                    UserState.Instance.HasUnsynced = false;
                }
                else
                {
                    App.FlashDb.UpdateRetry(trx.TransactionId, trx.RetryCount + 1, DateTime.Now);
                    UserState.Instance.HasUnsynced = true;
                    return result;
                }
            }
            return result;
        }
    }



}
