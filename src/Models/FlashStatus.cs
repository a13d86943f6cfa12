/*
 * Four states a flash transaction record can take, saved by name.
 */
namespace PhoneFlash.Models
{
    public enum FlashStatus
    {
        Pending,
        Completed,
        Synced,
        Failed
    }
}
