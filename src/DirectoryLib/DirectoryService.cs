/*
 * Owns the host lifecycle and the list of known devices. The constructor loads the host library
 * and resolves and initializes its bootstrapper; Run starts the bootstrapper and a
 * DirectoryController whose Added and Removed notifications create or drop DirectoryDevice
 * entries; Shutdown stops the controller and shuts the bootstrapper down. Lookups and list changes
 * are synchronized on the service instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Interop.Host;
using jalderia.collections.directory;
using System.IO;
using jalderia.concurrency;
using jalderia.multimedia.foundation.core;
using System.Collections.ObjectModel;
using Interop.Core;
using JalderiaResult = Interop.Core.Base;

namespace DirectoryLib
{
    public interface IDirectoryService
    {
        ObservableCollection<DirectoryDevice> Devices { get; }
        void Run();
        void Shutdown();
        IMediaEventStream GetStream(string id);
        DirectoryDevice GetDevice(string id);
    }

    public class DirectoryService : IDirectoryService
    {
        /// <summary>
        /// Static, so all instances share them, and constructing a second service replaces the host
        /// and bootstrapper that the first one uses.
        /// </summary>
        protected static Host _host;
        protected static IBootstrapper _bootstrapper;
        private DirectoryController _controller;
        private ObservableCollection<DirectoryDevice> _devices;


        public ObservableCollection<DirectoryDevice> Devices
        {
            get { return _devices; }
        }

        public DirectoryService()
        {
            _devices = new ObservableCollection<DirectoryDevice>();
            Init();
        }

        /// <summary>
        /// Arguments must be added before Resolve, and Initialize follows Resolve; any failing hr
        /// throws out of the constructor.
        /// </summary>
        private void Init()
        {
            string simHostLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"bin\simHost32.dll");
            _host = Host.Create(simHostLocation);
            _bootstrapper = _host.CreateBootstrapper();

            int hr = _bootstrapper.AddArguments("/profile:usb.camera.default");
            Base.ThrowFailed(hr);

            //Add the configuration load
            string device_configuration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Configurations\DirectoryServiceConfiguration.xcfg");
            hr = _bootstrapper.AddArguments(@"""" + device_configuration + @"""");
            Base.ThrowFailed(hr);

            //Ramp up...
            hr = _bootstrapper.Resolve();
            Base.ThrowFailed(hr);

            hr = _bootstrapper.Initialize(null);
            Base.ThrowFailed(hr);
        }

        public void Run()
        {
            int hr = _bootstrapper.Run();
            Base.ThrowFailed(hr);

            this._controller = new DirectoryController();
            // Subscribing before controller.Run matters: Notify drops notifications while no
            // handler is attached, so devices reported during enlistment would otherwise be
            // missed.
            this._controller.DeviceEvent += this._controller_DeviceEvent;
            this._controller.Run(_bootstrapper, null);

        }

        /// <summary>
        /// Needs Run to have been called, since _controller is created there. The handler is
        /// detached first so no device is added or removed during teardown; the wait ends when
        /// _Command calls commandCallback, and the bootstrapper is shut down in finally even when
        /// Stop throws.
        /// </summary>
        public void Shutdown()
        {
            this._controller.DeviceEvent -= this._controller_DeviceEvent;

            System.Threading.ManualResetEvent complete = new System.Threading.ManualResetEvent(false);
            System.Action commandCallback = (() =>
            {
                complete.Set();
            });

            try
            {
                this._controller.Stop(commandCallback);
                complete.WaitOne();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                int hr = _bootstrapper.Shutdown();
                Base.ThrowFailed(hr);
            }
        }

        /// <summary>
        /// Synchronized locks on this instance, so lookups are serialized with AddDevice and
        /// RemoveDevice. The id is matched as given, without the Base64 decoding that GetDevice
        /// does; an unknown id returns null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public IMediaEventStream GetStream(string id)
        {
            DirectoryDevice _device = this._devices.Where(x => x.Id == id).FirstOrDefault();
            if(_device != null)
                return _device.GetStream();

            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public DirectoryDevice GetDevice(string id)
        {
            // An id that Base64Helper reports as encoded is decoded first, so both the plain and
            // the encoded identity find the same device.
            if (Base64Helper.IsEncoded(id))
            {
                id = Base64Helper.Decode(id);
            }
        
            DirectoryDevice _device = this._devices.Where(x => x.Id == id).FirstOrDefault();

            return _device;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void AddDevice(string id, IDirectoryResource source)
        {
            // A repeated Added notification for a known id leaves the collection unchanged; the
            // device is initialized before it is added, so collection observers see Id, Type and
            // FriendlyName already set.
            if (this._devices.Any(x => x.Id == id))
                return;

            DirectoryDevice _device = new DirectoryDevice();
            _device.Initialize(source);

            this._devices.Add(_device);

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        private void RemoveDevice(string deviceIdentity)
        {
            DirectoryDevice _device = this._devices.Where(x => x.Id == deviceIdentity).FirstOrDefault();
            if (_device != null)
            {
                // Deactivation is only started: the callback ignores its result and never calls
                // _EndDeactivate, and the device leaves the collection without waiting for it.
                _device._BeginDeactivate(result => { return JalderiaResult.S_OK; });
                this._devices.Remove(_device);
            }
        }

        private void _controller_DeviceEvent(DeviceNotificationEventArgs _args)
        {
            // Actions other than Added and Removed are ignored.
            switch (_args.Action)
            {
                case tAction.Added:
                    this.AddDevice(_args.DeviceIdentity, _args.DirectorySource);
                    break;

                case tAction.Removed:
                    this.RemoveDevice(_args.DeviceIdentity);
                    break;

                default:
                    break;
            }
        }
    }
}
