/*
 * Sets out the contract every login method fulfils: a name, a state that the method sets itself,
 * cookie save and load, an authentication run that reports back through a callback, a server login
 * message, and account linking that reports a LinkResult. The base Logout does nothing, and
 * IsDeviceLogged returns false unless a subclass overrides it.
 */
namespace Bellanor
{
    public abstract class Authentication
    {
        public enum LinkResult
        {
            Linked,
            Success,
            Failed,
            Cancelled
        }
        //===================================================
        public abstract string name { get; }
        /// <summary>
        /// Only subclasses can set this, and they do so inside ExecuteAuthentication before they
        /// invoke its callback.
        /// </summary>
        public AuthenticationState state { get; protected set; }

        public enum AuthenticationState
        {
            Initilized,
            Success,
            InProgress,
            Failed
        }
        //===================================================
        public virtual bool IsDeviceLogged()
        {
            return false;
        }
        public virtual void Logout()
        {

        }
        //===================================================
        public abstract void Save();
        public abstract void Load();
        //===================================================
        public abstract void ExecuteAuthentication(System.Action resultCallback);
        public abstract void SendServerLogin();
        //===================================================
        public abstract void Link(System.Action<LinkResult> resultCallback, bool forceLink);
    }
}
