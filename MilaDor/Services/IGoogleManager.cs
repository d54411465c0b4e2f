/*
 * Contract for logging in and out; login completes through a callback that receives a GoogleUser
 * and a string.
 */
using System;

namespace MilaDor.Services
{
    public interface IGoogleManager
    {
        void LoginWithGoogle(Action<GoogleUser, string> OnLoginComplete);

        void LogoutFromGoogle();
    }
}
