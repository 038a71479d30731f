/*
 * Tests device commands against a running directory service, and each test gets a fresh service
 * from the constructor. Commands go through a Call helper that waits up to ten seconds for the
 * completion and rethrows any error from the End step, so a failing End becomes the test's
 * exception. The tests cover activation state, the Sample event sent on activation, format
 * selection by bitrate range, and recording, including a device whose target refuses every
 * command.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using DirectoryLib.Model;
using jalderia.concurrency;
using jalderia.invocation;
using jalderia.multimedia.foundation.core;
using Interop.Core;
using Xunit;

namespace DirectoryLib.Tests
{
    public class DeviceTests
    {
        readonly DirectoryService service;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts its own service.
        /// </summary>
        public DeviceTests()
        {
            service = new DirectoryService();
            service.Run();
        }

        /// <summary>
        /// The device is looked up again through the running service on each read.
        /// </summary>
        DirectoryDevice Camera { get { return service.GetDevice("multimedia://device/usb-camera-0"); } }
        DirectoryDevice Microphone { get { return service.GetDevice("multimedia://device/usb-microphone-0"); } }

        // Begins a command and waits, as a caller does, for its completion to run the matching End.
        static void Call(Action<JalderiaAsyncCallback.tFnOnComplete> begin, Action<IResult> end)
        {
            ManualResetEvent completed = new ManualResetEvent(false);
            Exception failure = null;
            begin(result =>
            {
                try { end(result); }
                catch (Exception e) { failure = e; }
                finally { completed.Set(); }
                return Base.S_OK;
            });
            // The timeout turns a command that never completes into a failed assertion instead of
            // a hung test run.
            Assert.True(completed.WaitOne(TimeSpan.FromSeconds(10)), "the command did not complete");
            if (failure != null) throw failure;
        }

        static void Activate(DirectoryDevice device)
        {
            Call(device._BeginActivate, device._EndActivate);
        }

        static void Deactivate(DirectoryDevice device)
        {
            Call(device._BeginDeactivate, device._EndDeactivate);
        }

        static void SelectFormat(DirectoryDevice device, QualityRange range)
        {
            Call(done => device._BeginSelectFormat(range.Minimum, range.Maximum, done), device._EndSelectFormat);
        }

        class EventCounter : IMediaEventStreamCallback
        {
            public int Samples;

            public int OnEvent(IMediaEventStream stream, tMediaStreamEvents evt, BaseInterface payload, IntPtr pCookie)
            {
                if (evt == tMediaStreamEvents.Sample) Samples++;
                return Base.S_OK;
            }
        }

        // An active device whose command target refuses every command.
        class RefusingDevice : DirectoryDevice, ICommandTarget
        {
            public RefusingDevice()
            {
                // Pointing the command target at itself sends every Begin to the BeginCommand
                // below. The device is marked active because an inactive device sends nothing, as
                // the recording test shows.
                _target = this;
                IsActive = true;
            }

            /// <summary>
            /// Returning E_UNEXPECTED from BeginCommand is how the refusal is signalled. The
            /// recording test expects it as a COMException thrown by the Begin call itself.
            /// </summary>
            public int BeginCommand(ICommandEnvelope envelope, IAsyncCallback pAsyncCallback, IntPtr pState) { return Base.E_UNEXPECTED; }
            public int EndCommand(IResult result, out IResponseEnvelope response) { response = null; return Base.E_UNEXPECTED; }
        }

        [Fact]
        public void ActivateAndDeactivateSetIsActive()
        {
            DirectoryDevice camera = Camera;

            Activate(camera);
            Assert.True(camera.IsActive);

            Deactivate(camera);
            Assert.False(camera.IsActive);
        }

        [Fact]
        public void ActivationSendsASampleEventToTheStream()
        {
            DirectoryDevice microphone = Microphone;
            EventCounter counter = new EventCounter();
            // AddCallback returns 0 when the counter is registered on the stream fetched by the
            // device id.
            Assert.Equal(0, service.GetStream(microphone.Id).AddCallback(counter));

            Activate(microphone);
            // Activation delivers exactly one Sample event to the registered callback.
            Assert.Equal(1, counter.Samples);

            // Removal through the device's own stream succeeds, so it is the same stream the
            // counter was added to.
            Assert.Equal(0, microphone.GetStream().RemoveCallback(counter));
            Deactivate(microphone);
        }

        [Fact]
        public void SelectFormatFillsTheMediaType()
        {
            DirectoryDevice camera = Camera;
            SelectFormat(camera, camera.GetQualityRanges()[0]);
            Assert.Equal(MediaTypeAttributeId.VIDEO_MAJOR_TYPE_VALUE, camera.MetaData.MajorType);
            Assert.Equal(new Guid("3231564E-0000-0010-8000-00AA00389B71"), camera.MetaData.SubType);
            Assert.Equal(640u, camera.MetaData.FrameSize.Width);
            Assert.Equal(480u, camera.MetaData.FrameSize.Height);
            // The camera's Low format runs at 30 frames per second.
            Assert.Equal(30m, camera.MetaData.Rate.Rate);
            Assert.NotEmpty(camera.PrivateData);

            // The Medium range holds the Low format too: the highest bitrate within it is chosen.
            DirectoryDevice microphone = Microphone;
            // The audio ranges run from 0 to 256000, 512000 and 768000. The chosen format is
            // stereo, 16000 Hz and 16-bit, which is 64000 bytes or 512000 bits per second, exactly
            // the Medium maximum.
            SelectFormat(microphone, microphone.GetQualityRanges()[1]);
            Assert.Equal(MediaTypeAttributeId.AUDIO_MAJOR_TYPE_VALUE, microphone.MetaData.MajorType);
            Assert.Equal(2, microphone.MetaData.WaveFormat.Channels);
            Assert.Equal(16000, microphone.MetaData.WaveFormat.SamplesPerSec);
            Assert.Equal(16, microphone.MetaData.WaveFormat.BitsPerSample);
            // BlockAlign 4 is 2 channels times 2 bytes per 16-bit sample, and 4 times 16000 gives
            // the 64000 average bytes per second.
            Assert.Equal(4, microphone.MetaData.WaveFormat.BlockAlign);
            Assert.Equal(64000, microphone.MetaData.WaveFormat.AvgBytesPerSec);
        }

        [Fact]
        public void SelectFormatOutsideEveryFormatThrows()
        {
            DirectoryDevice camera = Camera;
            // No camera format falls between 1 and 100, so the End step fails and Call rethrows a
            // COMException.
            Assert.Throws<COMException>(() => SelectFormat(camera, new QualityRange { Minimum = 1, Maximum = 100 }));
        }

        [Fact]
        public void RecordingCreatesTheFileOnAnActiveDevice()
        {
            DirectoryDevice camera = Camera;
            string path = Path.Combine(Path.GetTempPath(), "directorylib-" + Guid.NewGuid() + ".rec");

            // Not active: nothing is sent and nothing completes.
            camera._BeginStartRecording(path, result => { throw new InvalidOperationException(); });
            // The completion passed above throws if it ever runs. The missing file shows that the
            // start was never sent.
            Assert.False(File.Exists(path));

            Activate(camera);
            try
            {
                Call(done => camera._BeginStartRecording(path, done), camera._EndStartRecording);
                // The file exists as soon as the start completes, before the recording stops.
                Assert.True(File.Exists(path));
                Call(camera._BeginStopRecording, camera._EndStopRecording);

                string missingFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "x.rec");
                // A folder that does not exist makes the End step throw
                // DirectoryNotFoundException, which Call rethrows.
                Assert.Throws<DirectoryNotFoundException>(() => Call(done => camera._BeginStartRecording(missingFolder, done), camera._EndStartRecording));

                // A target that refuses to post the command is reported at once.
                Assert.Throws<COMException>(() => new RefusingDevice()._BeginStartRecording(path, result => { throw new InvalidOperationException(); }));
            }
            finally
            {
                // Deactivation and deletion run in finally, so a failed assertion still leaves the
                // camera inactive and no file behind.
                Deactivate(camera);
                File.Delete(path);
            }
        }
    }
}
