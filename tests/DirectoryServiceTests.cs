/*
 * Tests the directory service's device list, lookup and lifecycle, and also loading the host
 * library and reading device attributes. The host is driven through SimHost: Plug takes an entry
 * of the form path|id|name|format and Unplug takes an id, so devices can be added and removed
 * while a service runs. The service is expected to start with the camera and microphone from its
 * configuration file. It follows plug changes only until Shutdown.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Interop.Core;
using Interop.Host;
using jalderia.core;
using Xunit;

namespace DirectoryLib.Tests
{
    public class DirectoryServiceTests
    {
        const string Camera = "multimedia://device/usb-camera-0";
        const string Microphone = "multimedia://device/usb-microphone-0";
        /// <summary>
        /// The fields are path, id, friendly name and format, separated by bars. The path and the
        /// id scheme match the configured camera's, so the service lists this device.
        /// </summary>
        const string PluggedCamera = "/capture/usb/video|multimedia://device/usb-camera-9|Plugged Camera|640x480@30/1:2457600";

        static DirectoryService Start()
        {
            DirectoryService service = new DirectoryService();
            service.Run();
            return service;
        }

        [Fact]
        public void RunListsTheConfiguredDevicesAndFiltersOtherEntries()
        {
            DirectoryService service = Start();

            DirectoryDevice camera = service.Devices.Single(d => d.Id == Camera);
            Assert.Equal("USB Camera", camera.FriendlyName);
            Assert.Equal(DirectoryType.Video, camera.Type);
            DirectoryDevice microphone = service.Devices.Single(d => d.Id == Microphone);
            Assert.Equal("USB Microphone", microphone.FriendlyName);
            Assert.Equal(DirectoryType.Audio, microphone.Type);

            Assert.Equal(0, SimHost.Load().Plug("/storage/disk|storage://disk/0|Disk|"));
            Assert.Equal(0, SimHost.Load().Plug("/capture/usb/video|multimedia://other/cam|Other|"));
            Assert.Equal(2, service.Devices.Count);
        }

        [Fact]
        public void MissingConfigurationThrows()
        {
            string configuration = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Configurations", "DirectoryServiceConfiguration.xcfg");
            File.Move(configuration, configuration + ".moved");
            try
            {
                // The constructor reads the configuration file, so it throws before Run is ever
                // reached.
                Assert.Throws<FileNotFoundException>(() => new DirectoryService());
            }
            finally
            {
                // Moving the file back in finally keeps it in place for the other tests.
                File.Move(configuration + ".moved", configuration);
            }
        }

        [Fact]
        public void HotPlugAddsAndRemovesDevices()
        {
            DirectoryService service = Start();
            SimHost host = SimHost.Load();

            Assert.Equal(0, host.Plug(PluggedCamera));
            DirectoryDevice plugged = service.GetDevice("multimedia://device/usb-camera-9");
            Assert.Equal("Plugged Camera", plugged.FriendlyName);
            Assert.Equal(3, service.Devices.Count);

            Assert.Equal(0, host.Unplug("multimedia://device/usb-camera-9"));
            // Unplugging removes the same device object that the plug added.
            Assert.DoesNotContain(plugged, service.Devices);
            Assert.Equal(2, service.Devices.Count);

            // A lookup while the notification thread adds and removes devices sees no half-changed list.
            Thread plugging = new Thread(() => { for (int i = 0; i < 2000; i++) { host.Plug(PluggedCamera); host.Unplug("multimedia://device/usb-camera-9"); } });
            // Another thread plugs and unplugs the camera 2000 times while this thread keeps
            // looking up an id that is never present.
            plugging.Start();
            while (plugging.IsAlive) Assert.Null(service.GetDevice("multimedia://device/none"));
        }

        [Fact]
        public void GetDeviceTakesThePlainOrTheEncodedId()
        {
            DirectoryService service = Start();

            Assert.Equal(Camera, service.GetDevice(Camera).Id);
            // An id given as the Base64 of its UTF-8 text finds the same device as the plain id.
            Assert.Equal(Microphone, service.GetDevice(Base64Helper.Encode(Microphone)).Id);
            Assert.Null(service.GetDevice("multimedia://device/none"));
            Assert.Null(service.GetStream("multimedia://device/none"));
        }

        [Fact]
        public void ShutdownStopsFollowingTheDirectory()
        {
            DirectoryService service = Start();

            service.Shutdown();

            Assert.Equal(0, SimHost.Load().Plug(PluggedCamera));
            // After Shutdown the host still accepts a plug, but the service's list stays at the
            // two configured devices.
            Assert.Equal(2, service.Devices.Count);
        }

        [Fact]
        public void HostLoadsByFileOrByProcessBitness()
        {
            LibraryImport.Exception missing = Assert.Throws<LibraryImport.Exception>(() => Host.Create("/nonexistent/simHost.dll"));
            // A library file that cannot be loaded surfaces as LibraryImport.Exception with Error
            // 126.
            Assert.Equal(126u, missing.Error);

            Host host = Host.Create(null);
            Assert.NotNull(host.CreateBootstrapper());
            Assert.NotNull(Host.Default);
            // The parameterless Create returns the same instance as Default.
            Assert.Same(Host.Default, Host.Create());
            Assert.NotNull(Host.Default.CreateCommandEncoder());
        }

        [Fact]
        public void AttributesReadByIndexAndByKey()
        {
            DirectoryDevice camera = Start().GetDevice(Camera);
            BaseInterface resource;
            // GetResource hands out an untyped BaseInterface, which is then cast to IAttributes.
            Base.ThrowFailed(camera.Source.GetResource(out resource));
            IAttributes attributes = (IAttributes)resource;

            object value;
            // Index 0 holds the source path and index 2 holds the friendly name.
            Assert.Equal(0, Attributes.GetAttribute(attributes, 0, out value));
            Assert.Equal("/capture/usb/video", value);
            Assert.Equal(0, Attributes.GetAttribute(attributes, 2, out value));
            Assert.Equal("USB Camera", value);
            // Index 3 gives a nonzero result and sets value to null.
            Assert.NotEqual(0, Attributes.GetAttribute(attributes, 3, out value));
            Assert.Null(value);

            Assert.Equal(0, Attributes.LookupAttribute(attributes, Attributes.KEY_IDENTITY, out value));
            Assert.Equal(Camera, value);
            // A key with no attribute also gives a nonzero result.
            Assert.NotEqual(0, Attributes.LookupAttribute(attributes, Guid.NewGuid(), out value));

            // A string is read no further than its cbValue bytes, whether or not a terminator ends them.
            GCHandle unterminated = GCHandle.Alloc("ABCD".ToCharArray(), GCHandleType.Pinned);
            try
            {
                // "ABCD" as UTF-16 characters is 8 bytes. With cbValue set to 4, only the first
                // two characters are read, giving "AB".
                Assert.Equal("AB", Attributes.Convert(Attributes.TYPE_STRING, 4, unterminated.AddrOfPinnedObject()));
            }
            finally
            {
                unterminated.Free();
            }
        }
    }
}
