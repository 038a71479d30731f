/*
 * Stand-in for the native capture-device host (bin\simHost32.dll, simHost64.dll): a plain program
 * that lets DirectoryLib run on Linux. It is not the host; it only answers the COM-style
 * interfaces that the library's C# files declare, with the entries of the configuration file that
 * the bootstrapper is given. Each object is a C++ class whose virtual methods follow the
 * interface's order in the C# file; objects live until the process ends. Completions are called at
 * once, inside the Begin call. SimHost_Plug and SimHost_Unplug simulate hot-plug.
 */
#include <cstdint>
#include <cstdio>
#include <cstring>
#include <ctime>
#include <string>
#include <vector>
#include <algorithm>
#include <fstream>

typedef int32_t HRESULT;

struct GUID {
    uint32_t d1;
    uint16_t d2, d3;
    uint8_t d4[8];
    bool operator==(const GUID &o) const { return memcmp(this, &o, sizeof(GUID)) == 0; }
};

static const HRESULT S_OK = 0;
static const HRESULT S_FALSE = 1;
static const HRESULT E_NOTIMPL = (HRESULT)0x80004001;
static const HRESULT E_NOINTERFACE = (HRESULT)0x80004002;
static const HRESULT E_POINTER = (HRESULT)0x80004003;
static const HRESULT E_INVALIDARG = (HRESULT)0x80070057;
static const HRESULT E_FILE_NOT_FOUND = (HRESULT)0x80070002;   // HRESULT_FROM_WIN32(ERROR_FILE_NOT_FOUND)
static const HRESULT E_PATH_NOT_FOUND = (HRESULT)0x80070003;   // HRESULT_FROM_WIN32(ERROR_PATH_NOT_FOUND)
static const HRESULT E_NOT_FOUND = (HRESULT)0x80070490;        // HRESULT_FROM_WIN32(ERROR_NOT_FOUND)
static const HRESULT E_INVALID_STATE = (HRESULT)0x8007139F;    // HRESULT_FROM_WIN32(ERROR_INVALID_STATE)
static const HRESULT E_INVALIDMEDIATYPE = (HRESULT)0xC00D36B4; // no format fits the range

// Interface ids, as the C# files declare them.
static const GUID IID_IUnknown = {0x00000000, 0x0000, 0x0000, {0xC0, 0, 0, 0, 0, 0, 0, 0x46}};
static const GUID IID_IBootstrapper = {0x99b0fdf2, 0x865b, 0x480b, {0x8a, 0x58, 0x75, 0xf8, 0xc5, 0x1e, 0x5e, 0x18}};
static const GUID CID_Bootstrapper = {0x6581f165, 0x703d, 0x4fc2, {0xa1, 0x7e, 0xf1, 0x8c, 0xd6, 0x65, 0x05, 0x5e}};
static const GUID IID_ICommandEncoder = {0x99298042, 0xc9b1, 0x4148, {0xa3, 0xe5, 0xed, 0x9f, 0x3f, 0x2c, 0x5b, 0x97}};
static const GUID CID_CommandEncoder = {0x35c0cbd0, 0x6a09, 0x43ec, {0xa3, 0xbf, 0x04, 0xcf, 0x2f, 0xf9, 0x86, 0xec}};
static const GUID IID_IServiceControl = {0x8bc75a45, 0x05a9, 0x404a, {0xa4, 0x92, 0x8c, 0x53, 0xbe, 0x93, 0x85, 0xfd}};
static const GUID IID_IResult = {0xd540ab2d, 0x8c97, 0x446a, {0xbc, 0xe4, 0xfc, 0x63, 0x16, 0x8c, 0xbd, 0x60}};
static const GUID IID_IDirectory = {0x1eda6fd9, 0xebc5, 0x476b, {0xb8, 0x45, 0x2b, 0x02, 0xf8, 0x07, 0x9b, 0xad}};
static const GUID IID_IAsyncObserver = {0x1e930530, 0xcd56, 0x4695, {0x9e, 0x8f, 0x3c, 0x72, 0x4d, 0xf3, 0x47, 0xbb}};
static const GUID IID_IDirectoryResource = {0xff6b342d, 0xaa95, 0x4204, {0x8c, 0x52, 0x88, 0x7b, 0x55, 0xc9, 0x61, 0xea}};
static const GUID IID_IAttributes = {0x398b311b, 0x060c, 0x4d38, {0xa9, 0xbd, 0x29, 0x75, 0x1f, 0x26, 0x0b, 0x4e}};
static const GUID IID_IMediaSource = {0x36ba5fc2, 0xdbf2, 0x4f95, {0x8f, 0x9c, 0x62, 0xe7, 0xac, 0xaf, 0xca, 0x65}};
static const GUID IID_IMediaStream = {0x5f951cf2, 0x4c1f, 0x4bea, {0xad, 0x8d, 0x5a, 0x57, 0x29, 0x1a, 0x59, 0x8b}};
static const GUID IID_IMediaEventStream = {0xf1edb68d, 0x151e, 0x4f08, {0xb0, 0x93, 0xc0, 0x32, 0x1c, 0x3e, 0xd6, 0x6b}};
static const GUID IID_ICommandTarget = {0x6314975b, 0x79ad, 0x43d7, {0x86, 0xac, 0xc5, 0x7a, 0xfd, 0x69, 0x61, 0x4c}};
static const GUID IID_IEnvelopeEncoder = {0xa090005c, 0xcefb, 0x4c0a, {0x8d, 0x78, 0x73, 0xb4, 0x4c, 0x5f, 0xcb, 0x55}};
static const GUID IID_ICommandEnvelope = {0xd2346cff, 0x622f, 0x4799, {0xa4, 0x3d, 0x9f, 0xad, 0x65, 0xdc, 0xab, 0xc8}};
static const GUID IID_IResponseEnvelope = {0x79ed4279, 0x3cf0, 0x43ae, {0xa7, 0xef, 0xcc, 0x2f, 0x83, 0xcd, 0x76, 0xea}};
static const GUID IID_IEnvelope = {0x41339104, 0xff97, 0x49f9, {0x95, 0x37, 0x3f, 0x89, 0x21, 0x77, 0x09, 0x5b}};

// Attribute keys and types (jalderia.core.Attributes).
static const GUID TYPE_STRING = {0x05a1aa0e, 0xe59f, 0x4e92, {0x8b, 0x0f, 0x57, 0x43, 0x5e, 0x18, 0xe0, 0x0b}};
static const GUID KEY_CLASS = {0xd6799418, 0xe397, 0x4144, {0x8b, 0x4e, 0xf1, 0x49, 0x8a, 0x65, 0xf1, 0x1b}};
static const GUID KEY_IDENTITY = {0x4ca56123, 0x4825, 0x4f21, {0x88, 0x0e, 0xec, 0xaf, 0x10, 0x45, 0xa1, 0x81}};
static const GUID KEY_NAME = {0x6c26656c, 0xece2, 0x4d29, {0xa2, 0xb4, 0x69, 0x4e, 0xcf, 0x0a, 0x56, 0x87}};

// Commands (jalderia.multimedia.foundation.source) and envelope sections.
static const GUID DeviceControllerKeys_ID = {0x4d063950, 0xfbda, 0x48bc, {0xab, 0xbe, 0x11, 0xbc, 0xed, 0xf8, 0x93, 0xc3}};
static const GUID DeviceRecorderKeys_ID = {0xa5d3cb4a, 0x50ee, 0x4340, {0x8e, 0x4e, 0x10, 0x4c, 0xe3, 0x66, 0x3d, 0x8c}};
enum { cmdActivate = 1, cmdDeactivate = 2, cmdSelectFormat = 4 };
enum { cmdRecordingStart = 1, cmdRecordingStop = 2 };
static const GUID ATTACHMENT = {0xb388dbd8, 0xd381, 0x4d80, {0xa0, 0x11, 0x53, 0xce, 0xdf, 0xd2, 0x22, 0x7a}};
static const GUID ARGUMENTS = {0, 0, 0, {0, 0, 0, 0, 0, 0, 0, 0}};

// Media type attributes (MediaTypeAttributeId) and values.
static const GUID MF_MT_MAJOR_TYPE = {0x48eba18e, 0xf8c9, 0x4687, {0xbf, 0x11, 0x0a, 0x74, 0xc9, 0xf9, 0x6a, 0x8f}};
static const GUID MF_MT_SUBTYPE = {0xf7e34c9a, 0x42e8, 0x4714, {0xb7, 0x4b, 0xcb, 0x29, 0xd7, 0x2c, 0x35, 0xe5}};
static const GUID MF_MT_FRAME_SIZE = {0x1652c33d, 0xd6b2, 0x4012, {0xb8, 0x34, 0x72, 0x03, 0x08, 0x49, 0xa3, 0x7d}};
static const GUID MF_MT_FRAME_RATE = {0xc459a2e8, 0x3d2c, 0x4e44, {0xb1, 0x32, 0xfe, 0xe5, 0x15, 0x6c, 0x7b, 0xb0}};
static const GUID MF_MT_AUDIO_NUM_CHANNELS = {0x37e48bf5, 0x645e, 0x4c5b, {0x89, 0xde, 0xad, 0xa9, 0xe2, 0x9b, 0x69, 0x6a}};
static const GUID MF_MT_AUDIO_BLOCK_ALIGNMENT = {0x322de230, 0x9eeb, 0x43bd, {0xab, 0x7a, 0xff, 0x41, 0x22, 0x51, 0x54, 0x1d}};
static const GUID MF_MT_AUDIO_AVG_BYTES_PER_SECOND = {0x1aab75c8, 0xcfef, 0x451c, {0xab, 0x95, 0xac, 0x03, 0x4b, 0x8e, 0x17, 0x31}};
static const GUID MF_MT_AUDIO_SAMPLES_PER_SECOND = {0x5faeeae7, 0x0290, 0x4c31, {0x9e, 0x8a, 0xc5, 0x34, 0xf6, 0x8d, 0x9d, 0xba}};
static const GUID MF_MT_AUDIO_BITS_PER_SAMPLE = {0xf2deb57f, 0x40fa, 0x4764, {0xaa, 0x33, 0xed, 0x4f, 0x2d, 0x1f, 0xf6, 0x69}};
static const GUID VIDEO_MAJOR_TYPE = {0x73646976, 0x0000, 0x0010, {0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71}};
static const GUID AUDIO_MAJOR_TYPE = {0x73647561, 0x0000, 0x0010, {0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71}};
static const GUID SUBTYPE_NV12 = {0x3231564E, 0x0000, 0x0010, {0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71}};
static const GUID SUBTYPE_PCM = {0x00000001, 0x0000, 0x0010, {0x80, 0x00, 0x00, 0xAA, 0x00, 0x38, 0x9B, 0x71}};
enum { VT_UI4 = 19, VT_UI8 = 21, VT_CLSID = 72 };

enum tStates : uint32_t { sOffline = 0x0000, sInitialized = 0x0002, sStopped = 0x0003, sPaused = 0x0004, sStarted = 0x0005, sTerminated = 0x0006 };
enum tCommands : uint32_t { cInitialize = 0, cStart = 1, cStop = 2, cPause = 3, cTerminate = 4, cNoop = 5 };
enum tAction : uint32_t { Added = 0, Removed = 1 };
enum tEnlistAction : uint32_t { Observe = 0, IterateObserve = 1, Iterate = 2 };

struct tCommand { GUID iid; uint32_t method; uint32_t prototype; HRESULT hrResult; };
typedef tCommand tResponse;
struct tSectionHeader { GUID idSection; uint32_t cbSection; uint32_t dwPrototype; };
struct tCursor { void *pPage; void *pSection; uint32_t cbOffset; };

// ---- The interfaces, in the order of the C# declarations ----

struct IUnknown {
    virtual HRESULT QueryInterface(const GUID &iid, void **out) = 0;
    virtual uint32_t AddRef() = 0;
    virtual uint32_t Release() = 0;
};

struct IResult : IUnknown {
    virtual void *GetState() = 0;
};

struct IAsyncCallback : IUnknown {
    virtual HRESULT OnComplete(IResult *result) = 0;
};

struct IDirectoryResource;
struct IAsyncObserver;

struct IObserverCallback : IUnknown {
    virtual HRESULT Notify(IAsyncObserver *observer, uint32_t action, IDirectoryResource *item, void *cookie) = 0;
};

struct IAsyncObserver : IUnknown {
    virtual HRESULT BeginEnlist(IObserverCallback *cb, uint32_t action, IAsyncCallback *asyncCb, void *state) = 0;
    virtual HRESULT EndEnlist(IResult *result) = 0;
    virtual HRESULT BeginDefect(IObserverCallback *cb, int32_t iterate, IAsyncCallback *asyncCb, void *state) = 0;
    virtual HRESULT EndDefect(IResult *result) = 0;
};

struct IDirectory : IUnknown {
    virtual HRESULT GetObserver(IAsyncObserver **observer) = 0;
};

struct IDirectoryResource : IUnknown {
    virtual uint32_t GetHash() = 0;
    virtual const char16_t *GetIdentity() = 0;
    virtual uint32_t GetState() = 0;
    virtual HRESULT GetResource(IUnknown **resource) = 0;
    virtual int64_t GetTime() = 0;
};

struct IServiceControl : IUnknown {
    virtual HRESULT BeginCommand(uint32_t command, IAsyncCallback *asyncCb, void *state) = 0;
    virtual HRESULT EndCommand(IResult *result) = 0;
};

struct IBootstrapper : IUnknown {
    virtual HRESULT GetClass(char16_t **cls) = 0;
    virtual HRESULT GetIdentity(char16_t **identity) = 0;
    virtual HRESULT GetInstance(GUID *instance) = 0;
    virtual HRESULT AddArguments(const char16_t *arguments) = 0;
    virtual HRESULT AddWinMain(void *, void *, char16_t **, int32_t) = 0;
    virtual HRESULT AddMain(int32_t, char16_t **, char16_t **) = 0;
    virtual HRESULT GetDirectory(IDirectory **directory) = 0;
    virtual HRESULT GetController(IUnknown **controller) = 0;
    virtual HRESULT Resolve() = 0;
    virtual HRESULT Initialize(IUnknown *controlling) = 0;
    virtual HRESULT Run() = 0;
    virtual HRESULT Shutdown() = 0;
};

struct IAttributes : IUnknown {
    virtual uint32_t AttributeCount() = 0;
    virtual HRESULT GetAttribute(uint32_t index, GUID *key, GUID *type, uint32_t *cbValue, const void **pValue) = 0;
    virtual HRESULT LookupAttribute(const GUID *key, GUID *type, uint32_t *cbValue, const void **pValue) = 0;
};

struct IMediaEventStream;

struct IMediaEventStreamCallback : IUnknown {
    virtual HRESULT OnEvent(IMediaEventStream *stream, uint32_t evt, IUnknown *payload, void *cookie) = 0;
};

struct IMediaEventStream : IUnknown {
    virtual HRESULT AddCallback(IMediaEventStreamCallback *cb) = 0;
    virtual HRESULT RemoveCallback(IMediaEventStreamCallback *cb) = 0;
};

struct IMediaStream : IUnknown {
    virtual HRESULT GetEventStream(IMediaEventStream **stream) = 0;
    virtual HRESULT GetSource(IUnknown **source) = 0;
};

struct IMediaSource : IUnknown {
    virtual uint32_t GetObserver(void **observer) = 0;
    virtual uint32_t StreamCount() = 0;
    virtual HRESULT GetStream(uint32_t index, IMediaStream **stream) = 0;
};

struct ICommandEnvelope : IUnknown {
    virtual HRESULT GetCommand(tCommand *command) = 0;
    virtual HRESULT GetArguments(tSectionHeader *section, const void **ppDirect, void *pBuffer) = 0;
};

struct IResponseEnvelope : IUnknown {
    virtual HRESULT GetResponse(tResponse *response) = 0;
    virtual HRESULT GetArguments(tSectionHeader *section, void *ppDirect, uint8_t *pBuffer) = 0;
};

struct IEnvelope : IUnknown {
    virtual const GUID *Schema() = 0;
    virtual uint32_t SectionCount() = 0;
    virtual HRESULT MoveFirst(tCursor *cursor) = 0;
    virtual HRESULT MoveNext(tCursor *cursor) = 0;
    virtual HRESULT GetHeader(tCursor *cursor, tSectionHeader *header) = 0;
    virtual HRESULT GetPayload(tCursor *cursor, uint32_t *cbBuffer, uint8_t *pBuffer) = 0;
};

struct ICommandTarget : IUnknown {
    virtual HRESULT BeginCommand(ICommandEnvelope *envelope, IAsyncCallback *asyncCb, void *state) = 0;
    virtual HRESULT EndCommand(IResult *result, IResponseEnvelope **response) = 0;
};

struct ICommandEncoder : IUnknown {
    virtual HRESULT BeginCommand(const GUID *iid, uint32_t method) = 0;
    virtual HRESULT EndCommand() = 0;
};

// Only the writers up to WriteWStr are called; the array writers after it are left out.
struct IEnvelopeEncoder : IUnknown {
    virtual HRESULT WriteSByte(int8_t v) = 0;
    virtual HRESULT WriteByte(uint8_t v) = 0;
    virtual HRESULT WriteInt16(int16_t v) = 0;
    virtual HRESULT WriteUInt16(uint16_t v) = 0;
    virtual HRESULT WriteInt32(int32_t v) = 0;
    virtual HRESULT WriteUInt32(uint32_t v) = 0;
    virtual HRESULT WriteInt64(int64_t v) = 0;
    virtual HRESULT WriteUInt64(uint64_t v) = 0;
    virtual HRESULT WriteFloat(float v) = 0;
    virtual HRESULT WriteDouble(double v) = 0;
    virtual HRESULT WriteGuid(const GUID *g) = 0;
    virtual HRESULT WriteStr(const char *p) = 0;
    virtual HRESULT WriteWStr(const char16_t *p) = 0;
};

// Objects live until the process ends, so the count is kept but nothing is freed.
#define REFCOUNT \
    uint32_t refs = 1; \
    uint32_t AddRef() override { return ++refs; } \
    uint32_t Release() override { return refs > 1 ? --refs : 1; }

#define QUERY_BEGIN(primary) \
    HRESULT QueryInterface(const GUID &iid, void **out) override { \
        if (!out) return E_POINTER; \
        *out = nullptr; \
        if (iid == IID_IUnknown) *out = static_cast<primary *>(this);
#define QUERY(iface) \
        else if (iid == IID_##iface) *out = static_cast<iface *>(this);
#define QUERY_END \
        else return E_NOINTERFACE; \
        AddRef(); \
        return S_OK; \
    }

// ---- Helpers ----

static std::string Utf8(const char16_t *s)
{
    std::string out;
    for (; s && *s; s++) {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        if (c < 0x80) {
            out += (char)c;
        } else if (c < 0x800) {
            out += (char)(0xC0 | (c >> 6));
            out += (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out += (char)(0xE0 | (c >> 12));
            out += (char)(0x80 | ((c >> 6) & 0x3F));
            out += (char)(0x80 | (c & 0x3F));
        } else {
            out += (char)(0xF0 | (c >> 18));
            out += (char)(0x80 | ((c >> 12) & 0x3F));
            out += (char)(0x80 | ((c >> 6) & 0x3F));
            out += (char)(0x80 | (c & 0x3F));
        }
    }
    return out;
}

static std::u16string Utf16(const std::string &s)
{
    std::u16string out;
    for (size_t i = 0; i < s.size();) {
        uint8_t b = s[i];
        uint32_t c;
        int n;
        if (b < 0x80) { c = b; n = 1; }
        else if (b < 0xE0) { c = b & 0x1F; n = 2; }
        else if (b < 0xF0) { c = b & 0x0F; n = 3; }
        else { c = b & 0x07; n = 4; }
        for (int k = 1; k < n && i + k < s.size(); k++)
            c = (c << 6) | (s[i + k] & 0x3F);
        i += n;
        if (c >= 0x10000) {
            c -= 0x10000;
            out += (char16_t)(0xD800 + (c >> 10));
            out += (char16_t)(0xDC00 + (c & 0x3FF));
        } else {
            out += (char16_t)c;
        }
    }
    return out;
}

static std::string Trim(const std::string &s)
{
    size_t a = s.find_first_not_of(" \t\r\n");
    size_t b = s.find_last_not_of(" \t\r\n");
    return a == std::string::npos ? std::string() : s.substr(a, b - a + 1);
}

static std::vector<std::string> Split(const std::string &s, char sep)
{
    std::vector<std::string> parts;
    size_t start = 0, at;
    while ((at = s.find(sep, start)) != std::string::npos) {
        parts.push_back(Trim(s.substr(start, at - start)));
        start = at + 1;
    }
    parts.push_back(Trim(s.substr(start)));
    return parts;
}

template <class T> static void Put(std::vector<uint8_t> &buf, const T &v)
{
    const uint8_t *p = reinterpret_cast<const uint8_t *>(&v);
    buf.insert(buf.end(), p, p + sizeof(T));
}

static void PutGuidAttribute(std::vector<uint8_t> &buf, const GUID &key, const GUID &value)
{
    Put(buf, key);
    Put(buf, (uint16_t)VT_CLSID);
    Put(buf, value);
}

static void PutUInt32Attribute(std::vector<uint8_t> &buf, const GUID &key, uint32_t value)
{
    Put(buf, key);
    Put(buf, (uint16_t)VT_UI4);
    Put(buf, value);
}

static void PutUInt64Attribute(std::vector<uint8_t> &buf, const GUID &key, uint64_t value)
{
    Put(buf, key);
    Put(buf, (uint16_t)VT_UI8);
    Put(buf, value);
}

// ---- Results and envelopes ----

class Response : public IResponseEnvelope, public IEnvelope {
public:
    REFCOUNT
    QUERY_BEGIN(IResponseEnvelope)
    QUERY(IResponseEnvelope)
    QUERY(IEnvelope)
    QUERY_END

    tResponse response;
    std::vector<std::pair<GUID, std::vector<uint8_t>>> sections;

    Response(const tCommand &command, HRESULT hr)
    {
        response = command;
        response.hrResult = hr;
    }

    HRESULT GetResponse(tResponse *out) override
    {
        if (!out) return E_POINTER;
        *out = response;
        return S_OK;
    }
    HRESULT GetArguments(tSectionHeader *, void *, uint8_t *) override { return E_NOTIMPL; }

    const GUID *Schema() override { return &ATTACHMENT; }
    uint32_t SectionCount() override { return (uint32_t)sections.size(); }
    HRESULT MoveFirst(tCursor *cursor) override
    {
        if (!cursor) return E_POINTER;
        *cursor = tCursor{this, nullptr, 0};
        return sections.empty() ? S_FALSE : S_OK;
    }
    HRESULT MoveNext(tCursor *cursor) override
    {
        if (!cursor) return E_POINTER;
        if (cursor->cbOffset < sections.size()) cursor->cbOffset++;
        return cursor->cbOffset < sections.size() ? S_OK : S_FALSE;
    }
    HRESULT GetHeader(tCursor *cursor, tSectionHeader *header) override
    {
        if (!cursor || !header) return E_POINTER;
        if (cursor->cbOffset >= sections.size()) return E_INVALIDARG;
        header->idSection = sections[cursor->cbOffset].first;
        header->cbSection = (uint32_t)sections[cursor->cbOffset].second.size();
        header->dwPrototype = 0;
        return S_OK;
    }
    HRESULT GetPayload(tCursor *cursor, uint32_t *cbBuffer, uint8_t *pBuffer) override
    {
        if (!cursor || !cbBuffer) return E_POINTER;
        if (cursor->cbOffset >= sections.size()) return E_INVALIDARG;
        const std::vector<uint8_t> &payload = sections[cursor->cbOffset].second;
        uint32_t n = std::min(*cbBuffer, (uint32_t)payload.size());
        if (pBuffer && n) memcpy(pBuffer, payload.data(), n);
        *cbBuffer = (uint32_t)payload.size();
        return S_OK;
    }
};

class Result : public IResult {
public:
    REFCOUNT
    QUERY_BEGIN(IResult)
    QUERY(IResult)
    QUERY_END

    HRESULT hr;
    void *state;
    Response *response;

    Result(HRESULT hr, void *state, Response *response = nullptr) : hr(hr), state(state), response(response) {}

    void *GetState() override { return state; }
};

static HRESULT Complete(IAsyncCallback *asyncCb, Result *result)
{
    if (asyncCb) asyncCb->OnComplete(result);
    return S_OK;
}

static HRESULT ResultOf(IResult *result)
{
    return result ? static_cast<Result *>(result)->hr : E_POINTER;
}

class CommandEncoder : public ICommandEncoder, public IEnvelopeEncoder, public ICommandEnvelope {
public:
    REFCOUNT
    QUERY_BEGIN(ICommandEncoder)
    QUERY(ICommandEncoder)
    QUERY(IEnvelopeEncoder)
    QUERY(ICommandEnvelope)
    QUERY_END

    tCommand command = {};
    std::vector<uint8_t> arguments;
    bool open = false;

    HRESULT BeginCommand(const GUID *iid, uint32_t method) override
    {
        if (!iid) return E_POINTER;
        command = tCommand{*iid, method, 0, S_OK};
        arguments.clear();
        open = true;
        return S_OK;
    }
    HRESULT EndCommand() override
    {
        if (!open) return E_INVALID_STATE;
        open = false;
        return S_OK;
    }

    template <class T> HRESULT Write(const T &v)
    {
        if (!open) return E_INVALID_STATE;
        Put(arguments, v);
        return S_OK;
    }
    HRESULT WriteSByte(int8_t v) override { return Write(v); }
    HRESULT WriteByte(uint8_t v) override { return Write(v); }
    HRESULT WriteInt16(int16_t v) override { return Write(v); }
    HRESULT WriteUInt16(uint16_t v) override { return Write(v); }
    HRESULT WriteInt32(int32_t v) override { return Write(v); }
    HRESULT WriteUInt32(uint32_t v) override { return Write(v); }
    HRESULT WriteInt64(int64_t v) override { return Write(v); }
    HRESULT WriteUInt64(uint64_t v) override { return Write(v); }
    HRESULT WriteFloat(float v) override { return Write(v); }
    HRESULT WriteDouble(double v) override { return Write(v); }
    HRESULT WriteGuid(const GUID *g) override { return g ? Write(*g) : E_POINTER; }
    HRESULT WriteStr(const char *p) override
    {
        if (!p) return E_POINTER;
        for (; *p; p++) Write(*p);
        return Write('\0');
    }
    HRESULT WriteWStr(const char16_t *p) override
    {
        if (!p) return E_POINTER;
        for (; *p; p++) Write(*p);
        return Write(u'\0');
    }

    HRESULT GetCommand(tCommand *out) override
    {
        if (!out) return E_POINTER;
        *out = command;
        return S_OK;
    }
    HRESULT GetArguments(tSectionHeader *section, const void **ppDirect, void *pBuffer) override
    {
        if (!section) return E_POINTER;
        section->idSection = ARGUMENTS;
        section->cbSection = (uint32_t)arguments.size();
        section->dwPrototype = 0;
        if (ppDirect) *ppDirect = arguments.data();
        if (pBuffer && !arguments.empty()) memcpy(pBuffer, arguments.data(), arguments.size());
        return S_OK;
    }
};

// ---- Devices ----

struct Format {
    bool video;
    uint32_t width, height, rateNum, rateDen;   // video
    uint32_t channels, samplesPerSec, bits;     // audio
    uint32_t bitrate;
};

// Video "WIDTHxHEIGHT@NUM/DEN:BITRATE"; audio "CHANNELSch:RATEHz:BITSbit".
static bool ParseFormat(const std::string &text, Format &f)
{
    f = Format{};
    if (sscanf(text.c_str(), "%ux%u@%u/%u:%u", &f.width, &f.height, &f.rateNum, &f.rateDen, &f.bitrate) == 5) {
        f.video = true;
        return true;
    }
    if (sscanf(text.c_str(), "%uch:%uHz:%ubit", &f.channels, &f.samplesPerSec, &f.bits) == 3) {
        f.bitrate = f.channels * f.samplesPerSec * f.bits;
        return true;
    }
    return false;
}

static std::vector<uint8_t> SerializeMediaType(const Format &f)
{
    std::vector<uint8_t> buf;
    Put(buf, (uint32_t)(f.video ? 4 : 7));
    PutGuidAttribute(buf, MF_MT_MAJOR_TYPE, f.video ? VIDEO_MAJOR_TYPE : AUDIO_MAJOR_TYPE);
    PutGuidAttribute(buf, MF_MT_SUBTYPE, f.video ? SUBTYPE_NV12 : SUBTYPE_PCM);
    if (f.video) {
        PutUInt64Attribute(buf, MF_MT_FRAME_SIZE, ((uint64_t)f.width << 32) | f.height);
        PutUInt64Attribute(buf, MF_MT_FRAME_RATE, ((uint64_t)f.rateNum << 32) | f.rateDen);
    } else {
        uint32_t blockAlign = f.channels * f.bits / 8;
        PutUInt32Attribute(buf, MF_MT_AUDIO_NUM_CHANNELS, f.channels);
        PutUInt32Attribute(buf, MF_MT_AUDIO_BLOCK_ALIGNMENT, blockAlign);
        PutUInt32Attribute(buf, MF_MT_AUDIO_AVG_BYTES_PER_SECOND, f.samplesPerSec * blockAlign);
        PutUInt32Attribute(buf, MF_MT_AUDIO_SAMPLES_PER_SECOND, f.samplesPerSec);
        PutUInt32Attribute(buf, MF_MT_AUDIO_BITS_PER_SAMPLE, f.bits);
    }
    return buf;
}

class Device;

// The device's one media stream, with its event stream.
class MediaStream : public IMediaStream, public IMediaEventStream {
public:
    REFCOUNT
    QUERY_BEGIN(IMediaStream)
    QUERY(IMediaStream)
    QUERY(IMediaEventStream)
    QUERY_END

    IUnknown *source;
    std::vector<IMediaEventStreamCallback *> callbacks;

    explicit MediaStream(IUnknown *source) : source(source) {}

    HRESULT GetEventStream(IMediaEventStream **stream) override
    {
        if (!stream) return E_POINTER;
        return QueryInterface(IID_IMediaEventStream, (void **)stream);
    }
    HRESULT GetSource(IUnknown **out) override
    {
        if (!out) return E_POINTER;
        return source->QueryInterface(IID_IUnknown, (void **)out);
    }
    HRESULT AddCallback(IMediaEventStreamCallback *cb) override
    {
        if (!cb) return E_POINTER;
        cb->AddRef();
        callbacks.push_back(cb);
        return S_OK;
    }
    HRESULT RemoveCallback(IMediaEventStreamCallback *cb) override
    {
        auto it = std::find(callbacks.begin(), callbacks.end(), cb);
        if (it == callbacks.end()) return E_NOT_FOUND;
        callbacks.erase(it);
        cb->Release();
        return S_OK;
    }
    void Send(uint32_t evt)
    {
        std::vector<IMediaEventStreamCallback *> targets = callbacks;
        for (IMediaEventStreamCallback *cb : targets)
            cb->OnEvent(this, evt, nullptr, nullptr);
    }
};

class Device : public IAttributes, public IMediaSource, public ICommandTarget {
public:
    REFCOUNT
    QUERY_BEGIN(IAttributes)
    QUERY(IAttributes)
    QUERY(IMediaSource)
    QUERY(ICommandTarget)
    QUERY_END

    struct Attribute { GUID key; std::u16string value; };
    std::vector<Attribute> attributes;
    std::vector<Format> formats;
    MediaStream stream;
    bool active = false;
    FILE *recording = nullptr;

    Device(const std::string &cls, const std::string &identity, const std::string &name, const std::vector<Format> &formats)
        : formats(formats), stream(static_cast<IAttributes *>(this))
    {
        attributes.push_back(Attribute{KEY_CLASS, Utf16(cls)});
        attributes.push_back(Attribute{KEY_IDENTITY, Utf16(identity)});
        attributes.push_back(Attribute{KEY_NAME, Utf16(name)});
    }

    // IAttributes: every value is a TYPE_STRING, UTF-16 with its terminator.
    uint32_t AttributeCount() override { return (uint32_t)attributes.size(); }
    HRESULT GetAttribute(uint32_t index, GUID *key, GUID *type, uint32_t *cbValue, const void **pValue) override
    {
        if (index >= attributes.size()) return E_INVALIDARG;
        if (!key || !type || !cbValue || !pValue) return E_POINTER;
        *key = attributes[index].key;
        *type = TYPE_STRING;
        *cbValue = (uint32_t)((attributes[index].value.size() + 1) * sizeof(char16_t));
        *pValue = attributes[index].value.c_str();
        return S_OK;
    }
    HRESULT LookupAttribute(const GUID *key, GUID *type, uint32_t *cbValue, const void **pValue) override
    {
        if (!key) return E_POINTER;
        for (uint32_t i = 0; i < attributes.size(); i++) {
            if (attributes[i].key == *key) {
                GUID k;
                return GetAttribute(i, &k, type, cbValue, pValue);
            }
        }
        return E_NOT_FOUND;
    }

    // IMediaSource: one stream.
    uint32_t GetObserver(void **) override { return (uint32_t)E_NOTIMPL; }
    uint32_t StreamCount() override { return 1; }
    HRESULT GetStream(uint32_t index, IMediaStream **out) override
    {
        if (!out) return E_POINTER;
        if (index != 0) return E_INVALIDARG;
        return stream.QueryInterface(IID_IMediaStream, (void **)out);
    }

    // ICommandTarget: reads the command and its arguments, runs it and answers at once.
    HRESULT BeginCommand(ICommandEnvelope *envelope, IAsyncCallback *asyncCb, void *state) override
    {
        if (!envelope) return E_POINTER;
        tCommand command = {};
        HRESULT hr = envelope->GetCommand(&command);
        if (hr < 0) return hr;
        tSectionHeader section = {};
        const void *direct = nullptr;
        hr = envelope->GetArguments(&section, &direct, nullptr);
        if (hr < 0) return hr;
        std::vector<uint8_t> args;
        if (direct && section.cbSection)
            args.assign((const uint8_t *)direct, (const uint8_t *)direct + section.cbSection);

        Response *response = new Response(command, S_OK);
        if (command.iid == DeviceControllerKeys_ID)
            hr = RunController(command.method, args, response);
        else if (command.iid == DeviceRecorderKeys_ID)
            hr = RunRecorder(command.method, args);
        else
            hr = E_NOTIMPL;
        response->response.hrResult = hr;
        return Complete(asyncCb, new Result(hr, state, response));
    }
    HRESULT EndCommand(IResult *result, IResponseEnvelope **response) override
    {
        if (!result) return E_POINTER;
        Response *r = static_cast<Result *>(result)->response;
        if (response) {
            *response = r;
            if (r) r->AddRef();
        }
        return ResultOf(result);
    }

    HRESULT RunController(uint32_t method, const std::vector<uint8_t> &args, Response *response)
    {
        switch (method) {
        case cmdActivate:
            active = true;
            stream.Send(0 /* tMediaStreamEvents.Sample */);
            return S_OK;
        case cmdDeactivate:
            active = false;
            return S_OK;
        case cmdSelectFormat: {
            if (args.size() < 8) return E_INVALIDARG;
            uint32_t maximum, minimum;
            memcpy(&maximum, args.data(), 4);
            memcpy(&minimum, args.data() + 4, 4);
            const Format *best = nullptr;
            for (const Format &f : formats)
                if (f.bitrate >= minimum && f.bitrate <= maximum && (!best || f.bitrate > best->bitrate))
                    best = &f;
            if (!best) return E_INVALIDMEDIATYPE;
            response->sections.push_back(std::make_pair(ATTACHMENT, SerializeMediaType(*best)));
            return S_OK;
        }
        default:
            return E_NOTIMPL;
        }
    }

    HRESULT RunRecorder(uint32_t method, const std::vector<uint8_t> &args)
    {
        switch (method) {
        case cmdRecordingStart: {
            if (!active || recording) return E_INVALID_STATE;
            std::u16string path;
            for (size_t i = 0; i + 1 < args.size(); i += 2) {
                char16_t c = (char16_t)(args[i] | (args[i + 1] << 8));
                if (!c) break;
                path += c;
            }
            recording = fopen(Utf8(path.c_str()).c_str(), "wb");
            return recording ? S_OK : E_PATH_NOT_FOUND;
        }
        case cmdRecordingStop:
            if (!recording) return E_INVALID_STATE;
            fclose(recording);
            recording = nullptr;
            return S_OK;
        default:
            return E_NOTIMPL;
        }
    }
};

// ---- The directory ----

class DirectoryResource : public IDirectoryResource {
public:
    REFCOUNT
    QUERY_BEGIN(IDirectoryResource)
    QUERY(IDirectoryResource)
    QUERY_END

    std::u16string identity;
    Device *device;
    int64_t time;
    uint32_t state = sStarted;

    DirectoryResource(const std::string &id, Device *device) : identity(Utf16(id)), device(device), time((int64_t)::time(nullptr)) {}

    uint32_t GetHash() override
    {
        uint32_t h = 2166136261u;   // FNV-1a over the identity
        for (char16_t c : identity) h = (h ^ c) * 16777619u;
        return h;
    }
    const char16_t *GetIdentity() override { return identity.c_str(); }
    uint32_t GetState() override { return state; }
    HRESULT GetResource(IUnknown **resource) override
    {
        if (!resource) return E_POINTER;
        return device->QueryInterface(IID_IUnknown, (void **)resource);
    }
    int64_t GetTime() override { return time; }
};

// One configuration line: class|identity|friendly name|format;format;...
static DirectoryResource *ParseEntry(const std::string &line)
{
    std::string text = Trim(line.substr(0, line.find('#')));
    if (text.empty()) return nullptr;
    std::vector<std::string> fields = Split(text, '|');
    if (fields.size() < 3 || fields[1].empty()) return nullptr;
    std::vector<Format> formats;
    if (fields.size() > 3) {
        for (const std::string &item : Split(fields[3], ';')) {
            Format f;
            if (ParseFormat(item, f)) formats.push_back(f);
        }
    }
    return new DirectoryResource(fields[1], new Device(fields[0], fields[1], fields[2], formats));
}

class Directory : public IDirectory, public IAsyncObserver {
public:
    REFCOUNT
    QUERY_BEGIN(IDirectory)
    QUERY(IDirectory)
    QUERY(IAsyncObserver)
    QUERY_END

    std::vector<DirectoryResource *> entries;
    std::vector<std::pair<IUnknown *, IObserverCallback *>> observers;   // identity, callback

    HRESULT GetObserver(IAsyncObserver **observer) override
    {
        if (!observer) return E_POINTER;
        return QueryInterface(IID_IAsyncObserver, (void **)observer);
    }

    static IUnknown *Identity(IUnknown *p)
    {
        IUnknown *id = nullptr;
        if (p && p->QueryInterface(IID_IUnknown, (void **)&id) >= 0) id->Release();
        return id;
    }

    void Notify(IObserverCallback *cb, uint32_t action, DirectoryResource *entry)
    {
        cb->Notify(this, action, entry, nullptr);
    }

    void NotifyAll(uint32_t action, DirectoryResource *entry)
    {
        std::vector<std::pair<IUnknown *, IObserverCallback *>> targets = observers;
        for (auto &o : targets) Notify(o.second, action, entry);
    }

    HRESULT BeginEnlist(IObserverCallback *cb, uint32_t action, IAsyncCallback *asyncCb, void *state) override
    {
        if (!cb) return E_POINTER;
        if (action > Iterate) return E_INVALIDARG;
        if (action != Iterate) {
            cb->AddRef();
            observers.push_back(std::make_pair(Identity(cb), cb));
        }
        if (action != Observe) {
            std::vector<DirectoryResource *> present = entries;
            for (DirectoryResource *entry : present) Notify(cb, Added, entry);
        }
        return Complete(asyncCb, new Result(S_OK, state));
    }
    HRESULT EndEnlist(IResult *result) override { return ResultOf(result); }

    HRESULT BeginDefect(IObserverCallback *cb, int32_t, IAsyncCallback *asyncCb, void *state) override
    {
        IUnknown *id = Identity(cb);
        HRESULT hr = E_NOT_FOUND;
        for (auto it = observers.begin(); it != observers.end(); ++it) {
            if (it->first == id) {
                it->second->Release();
                observers.erase(it);
                hr = S_OK;
                break;
            }
        }
        return Complete(asyncCb, new Result(hr, state));
    }
    HRESULT EndDefect(IResult *result) override { return ResultOf(result); }
};

// ---- The service control and the bootstrapper ----

class ServiceControl : public IServiceControl {
public:
    REFCOUNT
    QUERY_BEGIN(IServiceControl)
    QUERY(IServiceControl)
    QUERY_END

    uint32_t state = sInitialized;

    HRESULT BeginCommand(uint32_t command, IAsyncCallback *asyncCb, void *state) override
    {
        HRESULT hr = S_OK;
        switch (command) {
        case cInitialize: this->state = sInitialized; break;
        case cStart: this->state = sStarted; break;
        case cStop: this->state = sStopped; break;
        case cPause: this->state = sPaused; break;
        case cTerminate: this->state = sTerminated; break;
        case cNoop: break;
        default: hr = E_INVALIDARG; break;
        }
        return Complete(asyncCb, new Result(hr, state));
    }
    HRESULT EndCommand(IResult *result) override { return ResultOf(result); }
};

class Bootstrapper;
static Bootstrapper *lastBootstrapper = nullptr;

class Bootstrapper : public IBootstrapper {
public:
    REFCOUNT
    QUERY_BEGIN(IBootstrapper)
    QUERY(IBootstrapper)
    QUERY_END

    std::vector<std::string> arguments;
    Directory directory;
    ServiceControl control;
    uint32_t state = sOffline;

    Bootstrapper() { lastBootstrapper = this; }

    HRESULT GetClass(char16_t **) override { return E_NOTIMPL; }
    HRESULT GetIdentity(char16_t **) override { return E_NOTIMPL; }
    HRESULT GetInstance(GUID *) override { return E_NOTIMPL; }
    HRESULT AddArguments(const char16_t *args) override
    {
        if (!args) return E_POINTER;
        arguments.push_back(Utf8(args));
        return S_OK;
    }
    HRESULT AddWinMain(void *, void *, char16_t **, int32_t) override { return E_NOTIMPL; }
    HRESULT AddMain(int32_t, char16_t **, char16_t **) override { return E_NOTIMPL; }
    HRESULT GetDirectory(IDirectory **out) override
    {
        if (!out) return E_POINTER;
        return directory.QueryInterface(IID_IDirectory, (void **)out);
    }
    HRESULT GetController(IUnknown **out) override
    {
        if (!out) return E_POINTER;
        return control.QueryInterface(IID_IUnknown, (void **)out);
    }

    // Reads the configuration file named by the quoted argument.
    HRESULT Resolve() override
    {
        std::string path;
        for (const std::string &a : arguments)
            if (a.size() >= 2 && a.front() == '"' && a.back() == '"') path = a.substr(1, a.size() - 2);
        std::replace(path.begin(), path.end(), '\\', '/');
        std::ifstream file(path);
        if (path.empty() || !file) return E_FILE_NOT_FOUND;
        std::string line;
        while (std::getline(file, line)) {
            DirectoryResource *entry = ParseEntry(line);
            if (entry) directory.entries.push_back(entry);
        }
        return S_OK;
    }
    HRESULT Initialize(IUnknown *) override { state = sInitialized; return S_OK; }
    HRESULT Run() override { state = sStarted; return S_OK; }
    HRESULT Shutdown() override { state = sTerminated; return S_OK; }
};

// ---- Exports ----

extern "C" {

HRESULT DllGetClassObject(const GUID *cid, const GUID *iid, void **out)
{
    if (!cid || !iid || !out) return E_POINTER;
    *out = nullptr;
    IUnknown *object;
    if (*cid == CID_Bootstrapper)
        object = static_cast<IBootstrapper *>(new Bootstrapper());
    else if (*cid == CID_CommandEncoder)
        object = static_cast<ICommandEncoder *>(new CommandEncoder());
    else
        return (HRESULT)0x80040111;   // CLASS_E_CLASSNOTAVAILABLE
    return object->QueryInterface(*iid, out);
}

// Simulates a device plugged in: one configuration line, added to the directory of the
// bootstrapper created last and notified to its observers.
HRESULT SimHost_Plug(const char *line)
{
    if (!lastBootstrapper || !line) return E_POINTER;
    DirectoryResource *entry = ParseEntry(line);
    if (!entry) return E_INVALIDARG;
    lastBootstrapper->directory.entries.push_back(entry);
    lastBootstrapper->directory.NotifyAll(Added, entry);
    return S_OK;
}

// Simulates a device pulled out: the entry with this identity leaves the directory.
HRESULT SimHost_Unplug(const char *identity)
{
    if (!lastBootstrapper || !identity) return E_POINTER;
    std::vector<DirectoryResource *> &entries = lastBootstrapper->directory.entries;
    std::u16string id = Utf16(identity);
    for (auto it = entries.begin(); it != entries.end(); ++it) {
        if ((*it)->identity == id) {
            DirectoryResource *entry = *it;
            entries.erase(it);
            entry->state = sOffline;
            lastBootstrapper->directory.NotifyAll(Removed, entry);
            return S_OK;
        }
    }
    return E_NOT_FOUND;
}

}
