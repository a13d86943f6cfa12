using System.IO.Ports;
using System.Linq;

using PhoneFlash.Models;
using PhoneFlash.Utilities;

namespace PhoneFlash.Services
{
    /// <summary>
    /// Provides methods to detect available serial ports.
    /// </summary>
    public class PortDetector
    {
        /// <summary>
        /// Detects the first available phone port.
        /// </summary>
        /// <returns>The name of the detected port, or null if no ports are available.</returns>
        public static string DetectPhonePort()
        {
            string[] ports = SerialPort.GetPortNames();
            if (ports.Length == 0)
            {
                return null; // No ports found
            }

            Logger.info($"Available COM Ports: {string.Join(", ", ports)}");
            // Returns the first name in GetPortNames order, which the framework does not guarantee
            // to be sorted.
            return ports.FirstOrDefault();
        }
    }
}
