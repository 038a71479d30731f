using Interop.Core;
using JalderiaResult = Interop.Core.Base;
using tState = jalderia.system.tLifecycle.tStates;
using Interop.Host;
using System;
using System.Collections.Generic;
using System.Threading;
using jalderia.collections.directory;
using jalderia.concurrency;
using jalderia.core;
using jalderia.invocation;
using jalderia.multimedia.foundation.core;

using DirectoryLib;
using jalderia.multimedia.foundation.source;

namespace DirectoryLib
{
    public delegate void DeviceNotificationDelegate(DeviceNotificationEventArgs _args);

    public class DirectoryController : IObserverCallback
    {
        protected IBootstrapper _bootstrapper;
        protected IServiceControl _control;
        protected IDirectory _directory;


        /// <summary>
        /// Volatile so the accessors and Notify always read the latest delegate written by another
        /// thread.
        /// </summary>
        private volatile DeviceNotificationDelegate deviceEvent;
        public event DeviceNotificationDelegate DeviceEvent
        {
            // Lock-free add: combine the handler with a snapshot and install the result only if
            // the field still holds that snapshot; if another thread changed it first,
            // CompareExchange returns the newer delegate and the loop retries with it, so no
            // concurrent add or remove is lost.
            add
            {
                DeviceNotificationDelegate inlineEvent = deviceEvent;
                DeviceNotificationDelegate compareEvent;
                do
                {
                    compareEvent = inlineEvent;
                    DeviceNotificationDelegate newEvent =
                        (DeviceNotificationDelegate)System.Delegate.Combine(compareEvent, value);
                    inlineEvent =
                        System.Threading.Interlocked.CompareExchange(
                            ref deviceEvent, newEvent, compareEvent);
                } while (inlineEvent != compareEvent);
            }
            // Same retry loop using Delegate.Remove; removing a handler that is not subscribed
            // leaves the list unchanged, and removing the last one stores null.
            remove
            {
                DeviceNotificationDelegate inlineEvent = deviceEvent;
                DeviceNotificationDelegate compareEvent;
                do
                {
                    compareEvent = inlineEvent;
                    DeviceNotificationDelegate newEvent =
                        (DeviceNotificationDelegate)System.Delegate.Remove(compareEvent, value);
                    inlineEvent =
                        System.Threading.Interlocked.CompareExchange(
                        ref deviceEvent, newEvent, compareEvent);
                } while (inlineEvent != compareEvent);
            }
        }


        /// <summary>
        /// Needs _bootstrapper to be set first, which Run does; a failing hr from either call
        /// throws through Base.ThrowFailed, and a controller that is not an IServiceControl throws
        /// InvalidCastException.
        /// </summary>
        protected void _Initialize()
        {
            BaseInterface controller;

            int hr = _bootstrapper.GetController(out controller);
            Base.ThrowFailed(hr);

            _control = (IServiceControl)controller;

            //Then we need to get the directory....
            hr = _bootstrapper.GetDirectory(out _directory);
            Base.ThrowFailed(hr);
        }

        /// <summary>
        /// BeginCommand starts the command, the completion callback calls EndCommand and sets
        /// _complete in its finally block, and the calling thread blocks on WaitOne with no timeout
        /// until then. A failing EndCommand is only logged, so the method returns normally even
        /// when the command failed; only a failing BeginCommand throws, and then commandCallback is
        /// not run.
        /// </summary>
        protected void _Command(Interop.Host.tCommands cmd, Action commandCallback)
        {
            ManualResetEvent _complete = new ManualResetEvent(false);

            //Create our callback
            JalderiaAsyncCallback callback = new JalderiaAsyncCallback(result =>
            {
                try
                {
                    int hr = _control.EndCommand(result);
                    Base.ThrowFailed(hr);
                }
                catch (Exception e)
                {
                    //Ignore exception...
                    //To date, we don't require any other details
                    System.Diagnostics.Debug.WriteLine("Error during begin command: " + e.StackTrace);
                    return JalderiaResult.S_OK;
                }
                finally
                {
                    //Set the complete event...
                    _complete.Set();
                }

                return JalderiaResult.S_OK;
            });


            using (_complete)
            {
                int hrBegin = _control.BeginCommand(cmd, callback, System.IntPtr.Zero);
                Base.ThrowFailed(hrBegin);

                //Wait forever if necessary
                _complete.WaitOne();
            }

            // Runs on the calling thread once the command has completed; DirectoryService.Shutdown
            // relies on this to release its own wait.
            if (commandCallback != null)
            {
                commandCallback();
            }

        }

        /// <summary>
        /// Registers this object with the directory's observer service so that Notify gets called;
        /// returns once BeginEnlist succeeds, without waiting for EndEnlist, whose failure is only
        /// logged.
        /// </summary>
        protected void _Enlist()
        {
            //we need to add an observer....
            IAsyncObserver service;
            int hr = _directory.GetObserver(out service);
            Base.ThrowFailed(hr);

            JalderiaAsyncCallback callback = new JalderiaAsyncCallback(result =>
            {
                try
                {
                    int hr2 = service.EndEnlist(result);
                    Base.ThrowFailed(hr2);
                }
                catch (Exception e)
                {
                    //Ignore exception...
                    //To date, we don't require any other details
                    System.Diagnostics.Debug.WriteLine("Error during begin command: " + e.StackTrace);
                    return JalderiaResult.S_OK;
                }

                return JalderiaResult.S_OK;
            });

            //Enlist...
            hr = service.BeginEnlist(this, tEnlistAction.IterateObserve, callback, System.IntPtr.Zero);
            Base.ThrowFailed(hr);
        }

        /// <summary>
        /// Undoes _Enlist on the same observer service, again without waiting for completion; a
        /// failing EndDefect is only logged.
        /// </summary>
        protected void _Defect()
        {
            //we need to add an observer....
            IAsyncObserver service;
            int hr = _directory.GetObserver(out service);
            Base.ThrowFailed(hr);

            JalderiaAsyncCallback callback = new JalderiaAsyncCallback(result =>
            {
                try
                {
                    int hr2 = service.EndDefect(result);
                    Base.ThrowFailed(hr2);
                }
                catch (Exception e)
                {
                    //Ignore exception...
                    //To date, we don't require any other details
                    System.Diagnostics.Debug.WriteLine("Error during begin command: " + e.StackTrace);
                    return JalderiaResult.S_OK;
                }

                return JalderiaResult.S_OK;
            });

            //Defect...
            hr = service.BeginDefect(this, false, callback, System.IntPtr.Zero);
            Base.ThrowFailed(hr);
        }

        /// <summary>
        /// _Initialize must come first because it supplies the _control and _directory that _Enlist
        /// and _Command use. Errors from initialization and enlistment reach the caller, while a
        /// failing start is only logged.
        /// </summary>
        public void Run(IBootstrapper bootstrapper, System.Action commandCallback)
        {
            this._bootstrapper = bootstrapper;

            //Initialize
            this._Initialize();

            //Enlist
            this._Enlist();

            //Run
            //This is set such that we do not throw if start failed
            try
            {
                this._Command(tCommands.cStart, commandCallback);
            }
            catch (Exception e)
            {
                //Ignore exception...
                //To date, we don't require any other details
                System.Diagnostics.Debug.WriteLine("Error during begin command: " + e.StackTrace);
            }

        }

        /// <summary>
        /// Needs Run to have completed, since it uses _control and _directory. If the terminate
        /// command throws, this logs and returns without defecting; otherwise _Defect runs after
        /// commandCallback has been called.
        /// </summary>
        public void Stop(Action commandCallback)
        {
            //Request to stop (doesn't Throw, if stop failed).
            try
            {
                this._Command(Interop.Host.tCommands.cTerminate, commandCallback);
            }
            catch (Exception e)
            {
                //Ignore exception...
                //To date, we don't require any other details
                System.Diagnostics.Debug.WriteLine("Error during begin command: " + e.StackTrace);
                return;
            }

            //Now we defect...
            this._Defect();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
        public virtual int Notify(IAsyncObserver observer, tAction action, IDirectoryResource item, System.IntPtr pCookie)
        {
            string deviceIdentity = item.GetIdentity();
            tState state = item.GetState();

            //Only multimedia devices are passed on; the clients filter the rest
            DeviceNotificationDelegate handler = deviceEvent;
            // Copying the handler to a local keeps a concurrent remove from nulling it between the
            // check and the call. S_OK is returned whether a notification is forwarded or filtered
            // out.
            if (handler != null)
            {
                // An identity that is relative or no valid URI is filtered out like any other.
                Uri deviceIdentityParsed;
                if (!Uri.TryCreate(deviceIdentity, System.UriKind.Absolute, out deviceIdentityParsed)) return JalderiaResult.S_OK;
                if ("multimedia" != deviceIdentityParsed.Scheme) return JalderiaResult.S_OK;
                if ("device" != deviceIdentityParsed.Host) return JalderiaResult.S_OK;
                handler(new DeviceNotificationEventArgs(deviceIdentity, action, item));
            }

            return JalderiaResult.S_OK;
        }


    }
}
