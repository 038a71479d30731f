/*
 * Runs the directory service once and takes each listed device through activation, format
 * selection, a short recording and deactivation, printing what it finds, then shuts the service
 * down. Every device command is a Begin/End pair. Call turns each pair into a blocking step, so
 * the steps run strictly in order. An EventPrinter is registered on the device's stream before
 * activation, so the event sent during activation is printed.
 */
using System;
using System.IO;
using System.Threading;
using DirectoryLib;
using DirectoryLib.Model;
using Interop.Core;
using jalderia.concurrency;
using jalderia.multimedia.foundation.core;

namespace Example
{
    /// <summary>
    /// Starts the directory service, puts every device through its commands, and shuts down.
    /// </summary>
    class Program
    {
        class EventPrinter : IMediaEventStreamCallback
        {
            public int OnEvent(IMediaEventStream stream, tMediaStreamEvents evt, BaseInterface payload, IntPtr pCookie)
            {
                Console.WriteLine("  event: " + evt);
                return Base.S_OK;
            }
        }

        // Begins a command and waits for its completion, which runs the matching End call.
        static void Call(Action<JalderiaAsyncCallback.tFnOnComplete> begin, Action<IResult> end)
        {
            // The completion may run on another thread. The event lets this thread block until it
            // has run, and Set sits in finally so that an End that throws still releases the wait.
            ManualResetEvent completed = new ManualResetEvent(false);
            Exception failure = null;
            begin(result =>
            {
                try { end(result); }
                catch (Exception e) { failure = e; }
                finally { completed.Set(); }
                return Base.S_OK;
            });
            // There is no timeout here, so a command whose completion never runs keeps this thread
            // waiting.
            completed.WaitOne();
            // A failure from End is caught inside the completion and rethrown here, on the
            // caller's thread.
            if (failure != null) throw failure;
        }

        static void Main()
        {
            DirectoryService service = new DirectoryService();
            service.Run();

            foreach (DirectoryDevice device in service.Devices)
            {
                Console.WriteLine(device.Id + ": " + device.FriendlyName + " (" + device.Type + ")");

                // The callback goes on before activation, which sends the stream a Sample event.
                service.GetStream(device.Id).AddCallback(new EventPrinter());
                Call(device._BeginActivate, device._EndActivate);
                Console.WriteLine("  active: " + device.IsActive);

                // Index 0 is the Low range. For a device of Unknown type the list is empty and
                // this indexing throws.
                QualityRange low = device.GetQualityRanges()[0];
                Call(done => device._BeginSelectFormat(low.Minimum, low.Maximum, done), device._EndSelectFormat);
                DeviceMediaType format = device.MetaData;
                // A video format has no WaveFormat and an audio format has no FrameSize, so only
                // the block that fits the device prints.
                if (format.FrameSize != null)
                {
                    Console.WriteLine("  " + low.Name + " format: " + format.FrameSize.Width + "x" + format.FrameSize.Height + " at " + format.Rate.Rate + " fps");
                }
                if (format.WaveFormat != null)
                {
                    Console.WriteLine("  " + low.Name + " format: " + format.WaveFormat.Channels + " channel(s), " + format.WaveFormat.SamplesPerSec + " Hz, " + format.WaveFormat.BitsPerSample + " bit");
                }

                // A Video device records to "video-recording.bin" in the temp folder, so each
                // device type reuses one file name.
                string path = Path.Combine(Path.GetTempPath(), device.Type.ToString().ToLowerInvariant() + "-recording.bin");
                // The recording starts only after activation. On an inactive device the start is
                // not sent and its completion never runs, which would leave Call waiting.
                Call(done => device._BeginStartRecording(path, done), device._EndStartRecording);
                Call(device._BeginStopRecording, device._EndStopRecording);
                Console.WriteLine("  recorded: " + path);

                Call(device._BeginDeactivate, device._EndDeactivate);
                Console.WriteLine("  active: " + device.IsActive);
            }

            service.Shutdown();
            Console.WriteLine("Service shut down.");
        }
    }
}
