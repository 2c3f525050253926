/*
 * Contract for queuing actions with zero, one or two typed parameters.
 */
using System;
namespace RentaBex.Common.Plugin.Manager.Event
{
    public interface IEventManager
    {
        void QueueEvent(Action action);
        void QueueEvent<T>(Action<T> action, T parameter);
        void QueueEvent<T1, T2>(Action<T1, T2> action, T1 parameter1, T2 parameter2);
    }
}
