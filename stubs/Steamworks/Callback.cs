// Stands in for the Steam client API (Steamworks): Callback<T>, a handler registered for one kind of
// callback record. Every registered handler of that kind gets each record that SteamAPI.RunCallbacks
// raises; a registration stays until SteamAPI.Shutdown, which ends the client it was made for.
using System.Collections.Generic;

namespace Steamworks
{
    public sealed class Callback<T> where T : struct
    {
        public delegate void DispatchDelegate(T param);

        private static readonly List<Callback<T>> registered = new List<Callback<T>>();
        private readonly DispatchDelegate func;

        static Callback() { StandInClient.Stopped += () => { lock (registered) registered.Clear(); }; }

        private Callback(DispatchDelegate func) { this.func = func; }

        public static Callback<T> Create(DispatchDelegate func)
        {
            var callback = new Callback<T>(func);
            lock (registered) registered.Add(callback);
            return callback;
        }

        internal static void Dispatch(T param)
        {
            Callback<T>[] handlers;
            lock (registered) handlers = registered.ToArray();
            foreach (var handler in handlers)
                handler.func(param);
        }
    }
}
