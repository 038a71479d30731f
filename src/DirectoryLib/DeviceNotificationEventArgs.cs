/*
 * Carries one directory notification from DirectoryController.Notify to DeviceEvent subscribers:
 * the resource's identity, the action reported with it and the resource itself, all set once in
 * the constructor and exposed read-only.
 */
using System;
using jalderia.collections.directory;

namespace DirectoryLib
{
    public class DeviceNotificationEventArgs : System.EventArgs
    {

        private tAction _action;
        private IDirectoryResource _directorySource;
        /// <summary>
        /// Kept as the raw string from GetIdentity, not the parsed Uri that Notify filters on.
        /// </summary>
        private string _deviceIdentity;

        public DeviceNotificationEventArgs(string deviceIdentity, tAction action, IDirectoryResource device)
            : base()
        {
            this._deviceIdentity = deviceIdentity;
            this._action = action;
            this._directorySource = device;
        }

        public string DeviceIdentity
        {
            get { return _deviceIdentity; }
        }

        public tAction Action
        {
            get { return _action; }
        }

        public IDirectoryResource DirectorySource
        {
            get { return _directorySource; }
        }

    }
}
