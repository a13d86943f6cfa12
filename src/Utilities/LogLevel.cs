/*
 * Three log severities, with Info lowest and Error highest.
 */
namespace PhoneFlash.Utilities
{
    public enum LogLevel
    { Info, Warning, Error }
}
