// Stand-in for NetOffice's add-in plumbing (NetOffice.Tools, NetOffice.WordApi.Tools):
// only the types and members that the add-in and the host use.
using System;

namespace NetOffice.Tools
{
    [AttributeUsage(AttributeTargets.Class)]
    public class COMAddinAttribute : Attribute
    {
        public string Name { get; private set; }
        public string Description { get; private set; }
        public int LoadBehavior { get; private set; }

        public COMAddinAttribute(string name, string description, int loadBehavior)
        {
            Name = name;
            Description = description;
            LoadBehavior = loadBehavior;
        }
    }

    public enum RegistrySaveLocation { LocalMachine = 0, CurrentUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegistryLocationAttribute : Attribute
    {
        public RegistrySaveLocation Value { get; private set; }

        public RegistryLocationAttribute(RegistrySaveLocation value)
        {
            Value = value;
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class RegisterErrorHandlerAttribute : Attribute { }

    public enum RegisterErrorMethodKind { Register = 0, Unregister = 1 }

    public enum ErrorMethodKind { OnConnection = 0, OnDisconnection = 1, OnStartupComplete = 2, GetCustomUI = 3 }

    public enum ext_ConnectMode { ext_cm_AfterStartup = 0, ext_cm_Startup = 1 }

    public enum ext_DisconnectMode { ext_dm_HostShutdown = 0, ext_dm_UserClosed = 1 }

    /// <summary>
    /// The calls Word makes on a COM add-in; the stand-in routes Word's ribbon request through it too.
    /// </summary>
    public interface IDTExtensibility2
    {
        /// <summary>
        /// The Extensibility library's IDTExtensibility2 declares five methods, including
        /// OnAddInsUpdate and OnBeginShutdown; this stub leaves those two out, so nothing here ever
        /// calls them on the add-in.
        /// </summary>
        void OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom);
        void OnStartupComplete(ref Array custom);
        void OnDisconnection(ext_DisconnectMode removeMode, ref Array custom);
        string GetCustomUI(string ribbonID);
    }
}

namespace NetOffice.WordApi.Tools
{
    using NetOffice.Tools;

    /// <summary>
    /// Base of a Word add-in: raises the entry points as events and hands an exception thrown there to OnError.
    /// </summary>
    public abstract class COMAddin : IDTExtensibility2
    {
        public delegate void OnStartupCompleteEventHandler(ref Array custom);
        public delegate void OnDisconnectionEventHandler(ext_DisconnectMode RemoveMode, ref Array custom);

        public event OnStartupCompleteEventHandler OnStartupComplete;
        public event OnDisconnectionEventHandler OnDisconnection;

        public Application Application { get; private set; }

        public virtual string GetCustomUI(string RibbonID)
        {
            return "";
        }

        protected virtual void OnError(ErrorMethodKind methodKind, Exception exception) { }

        void IDTExtensibility2.OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                Application = (Application)application;
            }
            catch (Exception exception)
            {
                OnError(ErrorMethodKind.OnConnection, exception);
            }
        }

        void IDTExtensibility2.OnStartupComplete(ref Array custom)
        {
            try
            {
                OnStartupComplete?.Invoke(ref custom);
            }
            catch (Exception exception)
            {
                OnError(ErrorMethodKind.OnStartupComplete, exception);
            }
        }

        void IDTExtensibility2.OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            try
            {
                OnDisconnection?.Invoke(removeMode, ref custom);
            }
            catch (Exception exception)
            {
                OnError(ErrorMethodKind.OnDisconnection, exception);
            }
        }

        string IDTExtensibility2.GetCustomUI(string ribbonID)
        {
            try
            {
                return GetCustomUI(ribbonID);
            }
            catch (Exception exception)
            {
                OnError(ErrorMethodKind.GetCustomUI, exception);
                return "";
            }
        }
    }
}
