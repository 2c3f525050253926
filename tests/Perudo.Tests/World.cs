using System;
using System.IO;
using RentaBex.PlayReal.Server;
using TorsaNix.Server;
using UnityEngine;

namespace Perudo.Tests
{
    /// <summary>
    /// A clean world for each test: saved data wiped, engine, services and both servers reset.
    /// </summary>
    public abstract class World : IDisposable
    {
        protected World()
        {
            if (Directory.Exists(Application.persistentDataPath))
                Directory.Delete(Application.persistentDataPath, true);
            Host.Reset();
            quarefen.VSS.Services.Reset();
            AccountServer.Reset();
            GameServer.Reset();
            Amplitude.Instance.Events.Clear();
            Amplitude.Instance.UserProperties.Clear();
            UnityEngine.Purchasing.StandInStore.Pays = false;
        }

        public virtual void Dispose()
        {
            Host.Reset();
            quarefen.VSS.Services.Reset();
        }

        protected static T Service<T>() where T : quarefen.VSS.Service => quarefen.VSS.Services.Instance.GetService<T>();

        /// <summary>Runs frames until the condition holds, failing the test after maxFrames.</summary>
        protected static void RunUntil(Func<bool> condition, int maxFrames = 600)
        {
            if (!Host.RunUntil(condition, maxFrames))
                throw new TimeoutException("Condition not met after " + maxFrames + " frames");
        }
    }
}
