// Stands in for XNA 3.1's Microsoft.Xna.Framework.GamerServices.Guide (the Xbox Guide): nothing is ever
// visible, a message box is answered at once (its text goes to the console), sign-in gives one local
// profile, the storage selector picks the storage device at once, and the trial stays in force.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public static class Guide
    {
        /// <summary> The Guide never shows anything here. </summary>
        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary> The game is unpaid unless a test's own call sets this to false. </summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        /// <summary> Writes the message to the console and answers with the focus button at once. </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return new CompletedAsyncResult((int?)focusButton, callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(new StorageDevice(null), callback, state);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return new CompletedAsyncResult(new StorageDevice(player), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Result;
        }

        /// <summary>
        /// Signs in one local profile (gamertag: the OS user name) at the first connected controller's index
        /// (or One) and raises SignedIn. onlineOnly asks for a Live profile: Live here is this machine alone.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            PlayerIndex index = Enumerable.Range(0, 4).Select(i => (PlayerIndex)i).FirstOrDefault(i => GamePad.GetState(i).IsConnected);
            if (Gamer.SignedInGamers[index] == null)
            {
                SignedInGamer gamer = new SignedInGamer(Environment.UserName, index, onlineOnly);
                Gamer.SignedInGamers.Add(gamer);
                SignedInGamer.OnSignedIn(gamer);
            }
        }

        /// <summary> There is no marketplace here: nothing changes, the trial stays in force. </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }
    }

    /// <summary> A Guide or session operation that has finished when it is begun. </summary>
    internal sealed class CompletedAsyncResult : IAsyncResult
    {
        internal CompletedAsyncResult(object result, AsyncCallback callback, object state)
        {
            Result = result;
            AsyncState = state;
            // The callback runs on the caller's thread before Begin... returns. In XNA it runs
            // only once the Guide has been answered.
            if (callback != null)
                callback(this);
        }

        internal object Result { get; private set; }
        public object AsyncState { get; private set; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
