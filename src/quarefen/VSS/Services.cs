// In-house framework: the service registry. Each service is a plain object created once, on first
// request, with its data (a ScriptableObject from Resources/Services/<data type name>) and an agent
// MonoBehaviour of its own that lends it coroutines and the application's pause, quit and GUI messages.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace quarefen.VSS
{
    /// <summary>
    /// Lives on a DontDestroyOnLoad GameObject, so like any engine object it is torn down with the
    /// rest at quit; callers check it before use at that time.
    /// </summary>
    public class Services : MonoBehaviour
    {
        private static Services instance;
        private readonly Dictionary<Type, Service> services = new Dictionary<Type, Service>();

        /// <summary>
        /// Created on first access. Once torn down it stays so (false, == null) until Reset.
        /// </summary>
        public static Services Instance
        {
            get
            {
                if (ReferenceEquals(instance, null))
                {
                    var holder = new GameObject("Services");
                    DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<Services>();
                }
                return instance;
            }
        }

        /// <summary>
        /// Drops the registry and every service, so the next access starts from a clean slate
        /// (between tests, after UnityEngine.Host.Reset).
        /// </summary>
        public static void Reset()
        {
            if (instance) DestroyImmediate(instance.gameObject);
            instance = null;
        }

        /// <summary>
        /// The service of type T, created and initialised on first request; null once the registry
        /// has been torn down.
        /// </summary>
        public T GetService<T>() where T : Service
        {
            if (!this)
            {
                Debug.LogWarning("SERVICES :: ALREADY TORN DOWN, NO " + typeof(T).Name);
                return null;
            }
            if (services.TryGetValue(typeof(T), out Service existing)) return (T)existing;

            var service = (T)Activator.CreateInstance(typeof(T), true);
            // Registered before its init, so services that ask for each other during init get
            // this instance instead of creating a second one.
            services[typeof(T)] = service;

            var agentObject = new GameObject(typeof(T).Name);
            agentObject.transform.SetParent(transform, false);
            service.Init(agentObject.AddComponent<ServiceAgent>());
            return service;
        }
    }

    /// <summary>
    /// Base of every service. A service is alive (true) while its agent is.
    /// </summary>
    public class Service
    {
        protected ServiceAgent agent;

        internal void Init(ServiceAgent serviceAgent)
        {
            agent = serviceAgent;
            LoadData();
            DoInit();
        }

        internal virtual void LoadData()
        {
        }

        /// <summary>Runs once, when the service is first requested, after it has its data and agent.</summary>
        protected virtual void DoInit()
        {
        }

        public static implicit operator bool(Service service) => !ReferenceEquals(service, null) && service.agent;
    }

    /// <summary>
    /// A service with its data asset, loaded from Resources/Services/&lt;TData type name&gt;; without
    /// that file the service gets default data and a warning.
    /// </summary>
    public class Service<TData> : Service where TData : ServiceData
    {
        protected TData data;

        internal override void LoadData()
        {
            string path = "Services/" + typeof(TData).Name;
            data = Resources.Load<TData>(path);
            if (data == null)
            {
                Debug.LogWarning("SERVICES :: NO DATA AT Resources/" + path + ", USING DEFAULTS");
                data = ScriptableObject.CreateInstance<TData>();
            }
        }
    }

    public class ServiceData : ScriptableObject
    {
    }

    /// <summary>
    /// A service's foothold in the engine: runs its coroutines and relays the application messages.
    /// </summary>
    public class ServiceAgent : MonoBehaviour
    {
        public event Action<bool> onApplicationPause;
        public event Action onApplicationQuit;
        public event Action onGUI;

        private void OnApplicationPause(bool paused) => onApplicationPause?.Invoke(paused);

        private void OnApplicationQuit() => onApplicationQuit?.Invoke();

        private void OnGUI() => onGUI?.Invoke();
    }
}
