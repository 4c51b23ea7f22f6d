// What every test starts from: a fresh process state on its own data folder (the tests run one at a time).
using System;
using System.IO;
using Five;
using UnityEngine;
using Water;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public abstract class Boot : IDisposable
    {
        protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "water-tests", Guid.NewGuid().ToString("N"));

        // A subscription server that is down: nothing listens on port 1.
        protected const string ServerDown = "http://127.0.0.1:1/";

        protected Boot()
        {
            Host.Start.Settings = new Host.Start.Options();
            Host.Start.Fresh(dataPath);
        }

        // Starts the game as the player does: the start's table and boot on this test's data folder. Firebase answers its
        // dependency check on a thread-pool thread, as on the device: the test goes on once it has, and the game's clock
        // waits for it in real time so that it doesn't depend on the machine's speed.
        protected void Launch()
        {
            Host.Start.Boot(dataPath);
            if (!global::Five.Module.Launcher.FirebaseLauncher.IsInitialized && Debug.Messages.Contains("Log: [Firebase] CheckDependenciesAsync -> Available"))
            {
                System.Threading.SpinWait.SpinUntil(() => global::Five.Module.Launcher.FirebaseLauncher.IsInitialized, 10000);
                Engine.Frame();
            }
        }

        // A button press as the player makes it: the handler, then half a second of frames.
        protected static void Tap(string handler)
        {
            Host.Start.Tap(handler);
            Engine.Run(0.5f);
        }

        // A remote value as the config service would deliver it; the other values stay as they are.
        protected static void Remote(string collection, string id, string value)
        {
            global::Five.RemoteVars.Load((c, i, d) => c == collection && i == id ? value : global::Five.RemoteVars.Get<string>(c, i));
        }

        // Runs frames (virtual time only) until the condition holds.
        protected static bool Until(Func<bool> condition, float seconds)
        {
            for (int frame = 0; frame < seconds * 60 && !condition(); frame++)
            {
                Engine.Frame();
            }
            return condition();
        }

        // A subscriber: the test sets the store to paid, buys the weekly subscription, and the server's answer turns VIP on.
        protected static void Subscribe()
        {
            UnityEngine.Purchasing.StoreSimulation.paid = true;
            IAPManager.Instance.Purchase(AppController.IapId(AppController.IAPSubscriptionWeekly), null);
            Engine.Run(0.5f);
            Assert.True(RunUntil(() => AppController.Instance.IsSubscribing && AppController.Instance.CurrentSubscriptionInfoState == AppController.SubscriptionInfoState.Ready));
        }

        protected static bool Loaded(string scene)
        {
            return UnityEngine.SceneManagement.SceneManager.GetSceneByName(scene).isLoaded;
        }

        protected static void AssertNoErrors()
        {
            Assert.DoesNotContain(Debug.Messages, m => m.StartsWith("Error") && m.Contains("Exception"));
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (IOException)
            {
            }
        }

        // Runs frames until the condition holds, letting real time pass for work done off the frame loop (HTTP).
        protected static bool RunUntil(Func<bool> condition, float seconds = 10f)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    return false;
                }
                Engine.Frame();
                System.Threading.Thread.Sleep(2);
            }
            return true;
        }
    }
}
