/*
 * Models one device found in the directory and drives it through command envelopes. Initialize
 * reads the resource's class, identity and name attributes and keeps the resource as both media
 * source and command target; it has to run before any command, since every command is sent through
 * _target. Each operation is a Begin/End pair: Begin encodes a command for the controller or
 * recorder interface and sends it with the caller's completion delegate, which should call the
 * matching End with its IResult. The End methods check the result and update IsActive or, for
 * format selection, the decoded media type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DirectoryLib.Model;
using Interop.Host;
using jalderia.collections.directory;
using jalderia.concurrency;
using jalderia.core;
using jalderia.invocation;
using jalderia.multimedia.foundation.source;
using Interop.Core;
using jalderia.multimedia.foundation.core;

namespace DirectoryLib
{
    /// <summary>
    /// DefineType maps the resource class to Video or Audio; any other class string gives Unknown.
    /// </summary>
    public enum DirectoryType
    {
        Video,
        Audio,
        Unknown,
    }

    /// <summary>
    /// IsActive is not part of this interface, so code holding only an IDirectoryDevice cannot see
    /// activation state.
    /// </summary>
    public interface IDirectoryDevice
    {
        string Id { get; set; }
        string FriendlyName { get; set; }
        IDirectoryResource Source { get; set; }
        DirectoryType Type { get; set; }
        DeviceMediaType MetaData { get; set; }
        byte[] PrivateData { get; set; }

        void _BeginActivate(JalderiaAsyncCallback.tFnOnComplete fnComplete);
        void _EndActivate(IResult result);

        void _BeginDeactivate(JalderiaAsyncCallback.tFnOnComplete fnComplete);
        void _EndDeactivate(IResult result);

        void _BeginStartRecording(string pathAndFile, JalderiaAsyncCallback.tFnOnComplete fnComplete);
        void _EndStartRecording(IResult result);

        void _BeginStopRecording(JalderiaAsyncCallback.tFnOnComplete fnComplete);
        void _EndStopRecording(IResult result);

        void _BeginSelectFormat(uint minQuality, uint maxQuality, JalderiaAsyncCallback.tFnOnComplete fnComplete);
        void _EndSelectFormat(IResult result);

        IMediaEventStream GetStream();
        List<QualityRange> GetQualityRanges();

        void Initialize(IDirectoryResource item);

    }

    public class DirectoryDevice : IDirectoryDevice
    {
        /// <summary>
        /// Both refer to the same resource object, cast to two interfaces in _PrepareDevice, and
        /// stay null until Initialize runs.
        /// </summary>
        protected IMediaSource _source;
        protected ICommandTarget _target;

        #region IDirectoryDevice Members

        public string Id { get; set; }
        public string FriendlyName { get; set; }
        public DirectoryType Type { get; set; }
        public IDirectoryResource Source { get; set; }
        /// <summary>
        /// Set true only by _EndActivate and false only by _EndDeactivate; _BeginStartRecording
        /// checks it.
        /// </summary>
        public bool IsActive { get; set; }
        public DeviceMediaType MetaData { get; set; }
        public byte[] PrivateData { get; set; }

        public DirectoryDevice()
        {
            this.IsActive = false;
        }

        /// <summary>
        /// Builds a parameterless activate command; after EndCommand the encoder object itself is
        /// the envelope, so it is cast to ICommandEnvelope and sent. fnComplete is wrapped in a
        /// JalderiaAsyncCallback and should call _EndActivate.
        /// </summary>
        public void _BeginActivate(JalderiaAsyncCallback.tFnOnComplete fnComplete)
        {
            ICommandEncoder encoder = Host.Default.CreateCommandEncoder();
            {
                Guid controllerId = DeviceControllerKeys.ID;
                int hr = encoder.BeginCommand(ref controllerId, DeviceControllerKeys.cmdActivate);
                Base.ThrowFailed(hr);

                IEnvelopeEncoder envEncoder = (IEnvelopeEncoder)encoder;

                hr = encoder.EndCommand();
                Base.ThrowFailed(hr);
            }

            //Set this command to execute against the right directory resource....
            ICommandEnvelope env = (ICommandEnvelope)encoder;
            int hrExec = _target.BeginCommand(env, new JalderiaAsyncCallback(fnComplete), IntPtr.Zero);
            Base.ThrowFailed(hrExec);
        }

        /// <summary>
        /// A failing hr throws before IsActive is touched, and IsActive becomes true only when hr
        /// equals S_OK exactly.
        /// </summary>
        public void _EndActivate(IResult result)
        {
            IResponseEnvelope response = null;
            int hr = _target.EndCommand(result, out response);
            Base.ThrowFailed(hr);

            if (hr == Base.S_OK)
            {
                this.IsActive = true;
            }
        }

        /// <summary>
        /// When IsActive is false nothing is sent and fnComplete is never called, so a caller that
        /// waits on the completion has to activate first. The path follows the recorder command
        /// header as a wide string.
        /// </summary>
        public void _BeginStartRecording(string pathAndFile, JalderiaAsyncCallback.tFnOnComplete fnComplete)
        {
            if (!this.IsActive) return;

            ICommandEncoder encoder = Host.Default.CreateCommandEncoder();
            {
                Guid recorderId = DeviceRecorderKeys.ID;
                int hr = encoder.BeginCommand(ref recorderId, DeviceRecorderKeys.cmdRecordingStart);
                Base.ThrowFailed(hr);

                IEnvelopeEncoder envEncoder = (IEnvelopeEncoder)encoder;
                //Write the path and file name
                envEncoder.WriteWStr(pathAndFile);

                hr = encoder.EndCommand();
                Base.ThrowFailed(hr);
            }

            //Set this command to execute against the right directory resource....
            ICommandEnvelope env = (ICommandEnvelope)encoder;
            int hrExec = _target.BeginCommand(env, new JalderiaAsyncCallback(fnComplete), IntPtr.Zero);
            Base.ThrowFailed(hrExec);
        }

        /// <summary>
        /// Checks only the transport result; the response envelope is not read.
        /// </summary>
        public void _EndStartRecording(IResult result)
        {
            IResponseEnvelope response = null;
            int hr = _target.EndCommand(result, out response);
            Base.ThrowFailed(hr);
        }

        /// <summary>
        /// Unlike start, this sends the stop command whether or not the device is active.
        /// </summary>
        public void _BeginStopRecording(JalderiaAsyncCallback.tFnOnComplete fnComplete)
        {
            ICommandEncoder encoder = Host.Default.CreateCommandEncoder();
            {
                Guid recorderId = DeviceRecorderKeys.ID;
                int hr = encoder.BeginCommand(ref recorderId, DeviceRecorderKeys.cmdRecordingStop);
                Base.ThrowFailed(hr);

                hr = encoder.EndCommand();
                Base.ThrowFailed(hr);
            }

            //Set this command to execute against the right directory resource....
            ICommandEnvelope env = (ICommandEnvelope)encoder;
            int hrExec = _target.BeginCommand(env, new JalderiaAsyncCallback(fnComplete), IntPtr.Zero);
            Base.ThrowFailed(hrExec);
        }

        public void _EndStopRecording(IResult result)
        {
            IResponseEnvelope response = null;
            int hr = _target.EndCommand(result, out response);
            Base.ThrowFailed(hr);
        }

        /// <summary>
        /// Sends the controller's deactivate command; completion should call _EndDeactivate.
        /// </summary>
        public void _BeginDeactivate(JalderiaAsyncCallback.tFnOnComplete fnComplete)
        {
            ICommandEncoder encoder = Host.Default.CreateCommandEncoder();
            {
                Guid controllerId = DeviceControllerKeys.ID;
                int hr = encoder.BeginCommand(ref controllerId, DeviceControllerKeys.cmdDeactivate);
                Base.ThrowFailed(hr);

                hr = encoder.EndCommand();
                Base.ThrowFailed(hr);
            }

            //Set this command to execute against the right directory resource....
            ICommandEnvelope env = (ICommandEnvelope)encoder;
            int hrExec = _target.BeginCommand(env, new JalderiaAsyncCallback(fnComplete), IntPtr.Zero);

        }

        /// <summary>
        /// IsActive is cleared only when EndCommand did not fail.
        /// </summary>
        public void _EndDeactivate(IResult result)
        {
            IResponseEnvelope response = null;
            int hr = _target.EndCommand(result, out response);
            Base.ThrowFailed(hr);
            this.IsActive = false;
        }

        /// <summary>
        /// Keeps item as Source, then reads three attributes by key: class through DefineType into
        /// Type, identity into Id and name into FriendlyName. Each lookup's hr goes through
        /// ThrowFailed and identity and name are cast to string, so a failing lookup or a
        /// non-string value ends preparation with an exception before _source and _target are
        /// assigned.
        /// </summary>
        protected void _PrepareDevice(IDirectoryResource item)
        {
            this.Source = item;

            Interop.Core.BaseInterface baseInterface = null;
            int hr = item.GetResource(out baseInterface);
            Interop.Core.Base.ThrowFailed(hr);

            //Read the device details from its attributes
            IAttributes attributes = (IAttributes)baseInterface;
            int count = (int)attributes.AttributeCount();

            {
                //Class
                object outValue;
                hr = Attributes.LookupAttribute(attributes, Attributes.KEY_CLASS, out outValue);
                Interop.Core.Base.ThrowFailed(hr);
                this.Type = DefineType(outValue);

                //Id
                hr = Attributes.LookupAttribute(attributes, Attributes.KEY_IDENTITY, out outValue);
                Interop.Core.Base.ThrowFailed(hr);
                this.Id = (string)outValue;

                //Name
                hr = Attributes.LookupAttribute(attributes, Attributes.KEY_NAME, out outValue);
                Interop.Core.Base.ThrowFailed(hr);
                this.FriendlyName = (string)outValue;
            }

            this._source = (IMediaSource)baseInterface;
            this._target = (ICommandTarget)baseInterface;
        }

        #endregion

        /// <summary>
        /// Public entry to _PrepareDevice; DirectoryService calls it before adding the device to
        /// its collection.
        /// </summary>
        public void Initialize(IDirectoryResource item)
        {
            this._PrepareDevice(item);
        }

        /// <summary>
        /// Compares ToString exactly and case-sensitively: "/capture/usb/video" gives Video but
        /// "/capture/usb/Video" gives Unknown, and a null value throws NullReferenceException.
        /// </summary>
        private DirectoryType DefineType(object strClass)
        {
            switch (strClass.ToString())
            {
                case "/capture/usb/audio":
                    return DirectoryType.Audio;

                case "/capture/usb/video":
                    return DirectoryType.Video;

                default:
                    return DirectoryType.Unknown;
            }
        }

        #region IDirectoryDevice Members

        /// <summary>
        /// Resolves the resource again from Source instead of using _source, and always takes
        /// stream 0, returning that stream's event stream.
        /// </summary>
        public IMediaEventStream GetStream()
        {
            Interop.Core.BaseInterface baseInterface = null;
            int hr = this.Source.GetResource(out baseInterface);
            Interop.Core.Base.ThrowFailed(hr);

            //Use the first stream of the source
            IMediaSource mediaSource = (IMediaSource)baseInterface;
            int streamCount = (int)mediaSource.StreamCount();
            IMediaStream mediaStream;
            hr = mediaSource.GetStream(0, out mediaStream);
            Base.ThrowFailed(hr);

            IMediaEventStream mediaEventStrm;
            hr = mediaStream.GetEventStream(out mediaEventStrm);
            Base.ThrowFailed(hr);

            return mediaEventStrm;
        }

        #endregion

        #region IDirectoryDevice Members

        /// <summary>
        /// Sends the controller's select-format command with the two bounds as UInt32 values;
        /// GetQualityRanges supplies named pairs. Completion should call _EndSelectFormat, which
        /// reads back the resulting media type.
        /// </summary>
        public void _BeginSelectFormat(uint minQuality, uint maxQuality, JalderiaAsyncCallback.tFnOnComplete fnComplete)
        {
            ICommandEncoder encoder = Host.Default.CreateCommandEncoder();
            {
                Guid controllerId = DeviceControllerKeys.ID;
                int hr = encoder.BeginCommand(ref controllerId, DeviceControllerKeys.cmdSelectFormat);
                Base.ThrowFailed(hr);

                IEnvelopeEncoder envEncoder = (IEnvelopeEncoder)encoder;

                //The maximum quality is written first, then the minimum
                envEncoder.WriteUInt32(maxQuality);
                envEncoder.WriteUInt32(minQuality);

                hr = encoder.EndCommand();
                Base.ThrowFailed(hr);

            }

            //Set this command to execute against the right directory resource....
            ICommandEnvelope env = (ICommandEnvelope)encoder;
            int hrExec = _target.BeginCommand(env, new JalderiaAsyncCallback(fnComplete), IntPtr.Zero);
            Base.ThrowFailed(hrExec);
        }

        /// <summary>
        /// Three checks must pass: the transport hr, the hr of reading the response header, and the
        /// command's own hrResult in that header. Attachment 0 of the response is kept raw in
        /// PrivateData and deserialized into MetaData; if any check throws, both keep their
        /// previous values.
        /// </summary>
        public void _EndSelectFormat(IResult result)
        {
            IResponseEnvelope response = null;
            int hr = _target.EndCommand(result, out response);
            Base.ThrowFailed(hr);

            tResponse responseStatus = new tResponse();
            hr = response.GetResponse(ref responseStatus);
            Base.ThrowFailed(hr);
            Base.ThrowFailed(responseStatus.hrResult);

            IEnvelope responseEx = (IEnvelope)response;
            this.PrivateData = EnvelopeUtility.GetAttachment(responseEx, 0);

            //now we'll parse it and transform to something surfacable....//
            this.MetaData = new Model.DeviceMediaType(this.PrivateData);
        }

        /// <summary>
        /// Builds a new list on each call: three named ranges for Video, three with minimum 0 for
        /// Audio and an empty list for Unknown. The video Medium and High ranges overlap between
        /// 8140800 and 10752000.
        /// </summary>
        public List<QualityRange> GetQualityRanges()
        {
            List<QualityRange> ranges = new List<QualityRange>();

            if (this.Type == DirectoryType.Video)
            {
                ranges.Add(new QualityRange() { Name = "Low", Minimum = 1036800, Maximum = 3110400 });
                ranges.Add(new QualityRange() { Name = "Medium", Minimum = 3584000, Maximum = 10752000 });
                ranges.Add(new QualityRange() { Name = "High", Minimum = 8140800, Maximum = 12211200 });
            }

            if (this.Type == DirectoryType.Audio)
            {
                ranges.Add(new QualityRange() { Name = "Low", Minimum = 0, Maximum = 256000 });
                ranges.Add(new QualityRange() { Name = "Medium", Minimum = 0, Maximum = 512000 });
                ranges.Add(new QualityRange() { Name = "High", Minimum = 0, Maximum = 768000 });
            }

            return ranges;
        }

        #endregion
    }
}
