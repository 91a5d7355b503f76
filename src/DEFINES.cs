/*
 * Keeps four fixed mutex name strings in one place, so every side that opens a given mutex uses
 * the same text.
 */
namespace ValvoVan
{
    public class DEFINES
    {
        public const string COMMAND_MUTEX_STRING = "BeldevioOCTCommandMutex";
        public const string USB_OPEN_MUTEX_STRING = "BeldevioOCTUSBOpenMutex";
        public const string NETWORK_OPEN_MUTEX_STRING = "BeldevioOCTNetworkThreadMutex";
        public const string DEVICE_CONNECT_MUTEX_STRING = "BeldevioOCTDeviceConnectMutex";
    }
}
