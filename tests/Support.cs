// Test support: a fresh engine per test, small scene-building helpers and the game server's stand-in
// started in-process on a free loopback port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using GameServer;
using GarveVan.Utility;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarveVan.Tests
{
    public abstract class SceneTest : IDisposable
    {
        protected SceneTest()
        {
            Host.PrintLog = false;
            Host.FrameStep = 1f / 60f;
            Host.Reset();
            InputLock.Instance.Unlock();
        }

        public virtual void Dispose() => Assert.Empty(Host.Exceptions);

        /// <summary>A new GameObject with the component, under parent when given.</summary>
        protected static T Add<T>(string name, Component parent = null) where T : Component
        {
            var go = new GameObject(name);
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        /// <summary>Runs frames until the condition holds, giving real I/O (a Task's request) real time.</summary>
        protected static bool WaitFor(Func<bool> condition, int realSeconds = 10)
        {
            var end = DateTime.UtcNow.AddSeconds(realSeconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end) return false;
                Host.Frame();
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }

        protected static bool Logged(string part) => Host.Log.Exists(line => line.Contains(part));

        protected static StandInServer StartServer(string json)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, json);
            return new StandInServer(path);
        }

        /// <summary>A loopback address where nothing listens.</summary>
        protected static string DeadUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return $"http://127.0.0.1:{port}";
        }
    }
}
