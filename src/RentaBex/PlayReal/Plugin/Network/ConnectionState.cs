/*
 * Connection lifecycle states; negative values mean not initialized or unable to connect.
 */
namespace RentaBex.PlayReal.Plugin.Network
{
    public enum ConnectionState   
    {
        NotInitialized = -2,
        CantConnect = -1, 
        NotConnected = 0, 
        WaitingConnection, 
        Connected, 
        WaitingAuthentication, 
        Authenticated
    }
}
