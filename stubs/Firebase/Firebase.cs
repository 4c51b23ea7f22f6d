// Stands in for the Firebase SDK (app dependency check and Messaging): dependencies are available, no token ever arrives.
using System;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available
    }

    public static class FirebaseApp
    {
        public static Task<DependencyStatus> CheckDependenciesAsync()
        {
            Debug.Log("[Firebase] CheckDependenciesAsync -> Available");
            return Task.FromResult(DependencyStatus.Available);
        }
    }

    namespace Messaging
    {
        public sealed class TokenReceivedEventArgs : EventArgs
        {
            public TokenReceivedEventArgs(string token)
            {
                Token = token;
            }

            public string Token { get; set; }
        }

        public static class FirebaseMessaging
        {
            public static event EventHandler<TokenReceivedEventArgs> TokenReceived;

            private static bool tokenRegistrationOnInitEnabled = true;

            public static bool TokenRegistrationOnInitEnabled
            {
                get
                {
                    return tokenRegistrationOnInitEnabled;
                }
                set
                {
                    tokenRegistrationOnInitEnabled = value;
                    Debug.Log("[Firebase] TokenRegistrationOnInitEnabled = " + value);
                }
            }
        }
    }
}
