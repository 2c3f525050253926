/*
 * Contract for logic objects holding a settable server connection and a persistence manager.
 */
using RentaBex.PlayReal.Plugin.Network;
using RentaBex.PlayReal.Plugin.Manager.Persistence;

namespace RentaBex.PlayReal.Plugin.Logic
{
    public interface ILogic
    {
        ServerConnection ServerConnection {
            get;
            set;
        }

        Persistence Persistence {
            get;
            set;
        }
    }
}
