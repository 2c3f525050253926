// Stands in for the game server's SDK (RentaBex): the small types that src/ names and no file holds —
// the pair used in game-over scores, and the empty types that the SDK's interface files in src/RentaBex
// refer to. Written from the callers in src/, not the vendor's code.

namespace RentaBex.Common.Plugin.Utils
{
    public class Tuple<T1, T2>
    {
        public T1 Item1 { get; private set; }
        public T2 Item2 { get; private set; }

        public Tuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }
    }
}

namespace RentaBex.PlayReal.Plugin.Manager.Persistence
{
    public class Persistence
    {
    }
}

namespace RentaBex.PlayReal.Plugin.Domain.GameState
{
    public abstract class GameStateBase
    {
    }
}

namespace RentaBex.PlayReal.Plugin.Logic.Engine
{
    public interface IGameEngine
    {
    }
}

namespace RentaBex.PlayReal.Plugin.Domain.Players
{
    public interface IPlayerSeat
    {
    }
}
