/*
 * Stand-in for the native streaming plug-in `stream_client_unity_plugin` (the remote rendering
 * client library and its WebRTC peer connection). It exports the entry points the project declares
 * (StreamApi.cs, ClientApi, IsarDataChannelApi, StreamSignalingApi) with the structs laid out as the
 * C# structs marshal, and talks to the stand-in server (stubs/StreamServer) by text lines over one
 * TCP connection to the signaling address:
 *   client -> server: HELLO <name>, SDP <offer> (unless a signaling provider carries the SDP),
 *                     CHANNEL <name> <x.y.z>, POSE ..., INPUT ..., DATA <channel> <hex>
 *   server -> client: VERSION <x.y.z>, SDP <answer>, CHANNEL <name> <x.y.z> (the channel is
 *                     supported), DATA <channel> <hex>
 * Frames are made here: after each pushed head pose PullFrame gives a new NV12 frame (graphics type
 * Unity) and AcquireCpuImage paints it as RGBA from the frame number and that pose.
 * Callbacks are never made while a lock is held, and CloseConnection itself never calls back.
 * Plain C11 + POSIX (pthreads, sockets): builds for any Linux architecture.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <math.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <pthread.h>
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>
#include <fcntl.h>

#define EXPORT __attribute__((visibility("default")))

/* ---- IsarError (IsarError.cs) ---- */
enum {
    eNone = 0, eAlreadyInitialized = 1, eInvalidHandle = 2, eDataChannel_AlreadyExists = 6,
    eConfig_SignalingIpInvalidOrMissing = 21, eConfig_SignalingPortInvalidOrMissing = 22,
    eNotConnected = 23, eSdpParse = 26, eNoFrame = 27, eInvalidArgument = 29, eAlreadyConnected = 32
};
/* IsarConnectionState */
enum { Disconnected = 0, Connecting = 1, Connected = 2, Closing = 3, Failed = 4 };
/* IsarTextureFormat, IsarGraphicsApiType, IsarDeviceType, CodecType */
enum { RGBA32 = 0, NV12 = 1 };
enum { GRAPHICS_UNITY = 2 };
enum { DEVICE_PC = 3 };
enum { CODEC_AUTO = 0, CODEC_H264 = 1 };

/* ---- structs, in the field order of the C# structs ---- */
typedef uint32_t IsarVersion; /* major << 16 | minor << 8 | patch, as IsarVersion.cs */
#define ISAR_VERSION(ma, mi, pa) ((IsarVersion)(((ma) & 0xFFFFu) << 16 | ((mi) & 0xFFu) << 8 | ((pa) & 0xFFu)))

typedef struct { void *ptr; } IsarHandle;
typedef struct { float x, y; } IsarVector2;
typedef struct { float x, y, z; } IsarVector3;
typedef struct { float x, y, z, w; } IsarQuaternion;
typedef struct { IsarVector3 position; IsarQuaternion orientation; } IsarPose;
typedef struct { float m[16]; } IsarMatrix4x4; /* column-major: M00 M10 M20 M30 M01 ... */
typedef struct { float left, right, up, down; } IsarFov;
typedef struct {
    int64_t frameTimestamp, poseTimestamp;
    IsarPose poseLeft, poseRight;
    IsarFov fovLeft, fovRight;
} IsarXrPose;
typedef struct {
    int64_t timestamp;
    IsarMatrix4x4 viewLeft, viewRight, projLeft, projRight;
} IsarXrPose_Deprecated;
typedef struct {
    uint32_t width, height, numViews, encoderBitrateKbps, framerate, depthEnabled, posePredictionEnabled;
} RenderConfig;
typedef struct { const char *url; } IceServerSettings;
typedef struct { const char *ip; int32_t port; } SignalingConfigStruct;
typedef struct { int32_t minPort, maxPort; } PortRangeStruct;

typedef struct { IsarVector3 position, normal, velocity; } FocusPlane;
typedef struct {
    IsarXrPose pose;
    int32_t format;
    float zNear, zFar;
    uint32_t hasFocusPlane;
    FocusPlane focusPlane;
} FrameInfo;
typedef struct { void *frame; void *depthFrame; uint32_t subResourceIndex; } GraphicsApiFrameD3D;
typedef struct {
    FrameInfo frameInfo;
    int32_t graphicsApiType;
    GraphicsApiFrameD3D graphics; /* GraphicsApiUnion: d3d11 and d3d12 share this layout */
} IsarGraphicsApiFrame;
typedef struct {
    const char *remoteNamePtr;
    IsarVersion remoteVersion;
    RenderConfig renderConfig;
    int32_t remoteDeviceType;
    int32_t codecInUse;
} IsarConnectionInfo;

typedef struct { IsarQuaternion orientation; IsarVector3 position; float radius; int32_t accuracy; } IsarJointPose;
typedef struct { IsarJointPose joints[26]; } IsarHandPose;
typedef struct { IsarVector3 position, forwardDirection, upDirection; } IsarHeadPose;
/* Arrays that come as raw pointers to pinned managed arrays (managed layout). */
typedef struct { uint32_t identifier; uint8_t value; } IsarButton;
typedef struct { uint32_t identifier; float value; } IsarAxis1D;
typedef struct { uint32_t identifier; IsarVector2 value; } IsarAxis2D;

typedef struct {
    const char *name;
    IsarVersion version;
    int32_t priority;
    uint32_t reliable, requiresLargeMessages;
} IsarChannelDescription;

/* Managed bool crosses as a four-byte int. */
typedef struct {
    void *userData;
    int32_t (*IsRemoteSupported)(void *userData, IsarChannelDescription remote);
    void (*OnSupportedChanged)(void *userData, int32_t supported);
    void (*OnConnectedChanged)(void *userData, int32_t connected);
    void (*OnDataReceived)(void *userData, const void *data, uint32_t sizeBytes);
} IsarDataChannelProvider;

typedef struct {
    void *userData;
    void (*Start)(const char *suggestedIPv4, uint32_t suggestedPort, void *userData);
    void (*Stop)(void *userData);
    void (*ConnectionChanged)(int32_t state, void *userData);
    void (*SendSdp)(const char *sdp, void *userData);
    void (*SendIceCandidate)(const char *id, int32_t lineIndex, const char *candidate, void *userData);
} StreamSignalingProvider;

typedef void (*StateCallback)(int32_t newState, void *userData);

/* ---- function tables (same order as the C# structs; unused entries stay NULL) ---- */
typedef struct {
    IsarVersion Version;
    void *CreateConnection, *OpenConnection, *CloseConnection, *DestroyConnection;
    void (*RegisterConnectionStateHandler)(IsarHandle, StateCallback, void *);
    void (*UnregisterConnectionStateHandler)(IsarHandle, StateCallback, void *);
    int32_t (*GetConnectionInfo)(IsarHandle, IsarConnectionInfo *);
    int32_t (*PullFrame)(IsarHandle, IsarGraphicsApiFrame *);
    void *InitCameraTrack, *PushCameraFrame, *RegisterCameraCaptureEnabledHandler, *UnregisterCameraCaptureEnabledHandler;
    void (*PushViewPose_Deprecated)(IsarHandle, IsarXrPose_Deprecated);
    void (*PushViewPose)(IsarHandle, IsarXrPose);
    void *PushSpatialInput;
    int32_t (*AcquireCpuImage)(IsarHandle, int32_t, void *, uint32_t);
} ClientApi;

typedef struct {
    int32_t (*Create)(IsarHandle, IsarChannelDescription, IsarDataChannelProvider, void **);
    void *Open;
    int32_t (*PushData)(void *, const void *, uint32_t);
    void *Close;
    int32_t (*Destroy)(void **);
} IsarDataChannelApi;

typedef struct {
    int32_t (*RegisterProvider)(IsarHandle, StreamSignalingProvider, void **);
    int32_t (*SetRemoteSdp)(void *, const char *);
    int32_t (*SetRemoteIceCandidate)(void *, const char *, int32_t, const char *);
    int32_t (*SetConnectionState)(void *, int32_t);
} StreamSignalingApi;

/* ---- native objects ---- */
typedef struct Connection Connection;

typedef struct Channel {
    struct Channel *next;     /* in the list of all live channels */
    Connection *conn;         /* NULL once the connection is destroyed */
    char *name;
    IsarChannelDescription desc; /* desc.name points to name */
    IsarDataChannelProvider provider;
    bool connected;
} Channel;

typedef struct SignalingInstance {
    struct SignalingInstance *next;
    Connection *conn;
    StreamSignalingProvider provider;
    char *remoteSdp;
    bool linkDown;            /* the transport said it lost its link */
} SignalingInstance;

#define MAX_HANDLERS 8

struct Connection {
    Connection *next;         /* in the list of live connections */
    int refs;                 /* the handle and the network thread */
    bool destroyed, opened, closing;
    int state;
    int sock;
    /* configuration */
    char *friendlyName, *ip;
    int port, codec, deviceType;
    RenderConfig render;
    PortRangeStruct ports;
    char **iceUrls;
    uint32_t numIce;
    /* callbacks */
    StateCallback handlers[MAX_HANDLERS];
    void *handlerData[MAX_HANDLERS];
    int numHandlers;
    SignalingInstance *signaling;
    /* what the server said */
    IsarVersion remoteVersion;
    char *remoteName;
    /* poses and frames */
    IsarXrPose lastPose;
    bool poseSinceFrame;
    float poseKey[3];         /* three numbers from the last head pose that colour the picture */
    uint64_t frameNumber;
    float frameKey[3];        /* the key of the pulled frame */
    char lastPoseText[512];   /* last POSE line sent, timestamp left out */
};

static pthread_mutex_t g_mu = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t g_cv = PTHREAD_COND_INITIALIZER;
static Connection *g_connections;
static Channel *g_channels;
static SignalingInstance *g_signalings;

static char *dup_or_empty(const char *s) { return strdup(s ? s : ""); }

/* The live connection behind a handle, or NULL. Call with g_mu held. */
static Connection *find_connection(IsarHandle h)
{
    for (Connection *c = g_connections; c; c = c->next)
        if (c == h.ptr && !c->destroyed) return c;
    return NULL;
}

static Channel *find_channel(void *p)
{
    for (Channel *ch = g_channels; ch; ch = ch->next)
        if (ch == p) return ch;
    return NULL;
}

static SignalingInstance *find_signaling(void *p)
{
    for (SignalingInstance *s = g_signalings; s; s = s->next)
        if (s == p) return s;
    return NULL;
}

/* Drops one reference; frees the connection when none is left. Call with g_mu held. */
static void release_connection(Connection *c)
{
    if (--c->refs > 0) return;
    if (c->sock >= 0) close(c->sock);
    free(c->friendlyName);
    free(c->ip);
    for (uint32_t i = 0; i < c->numIce; i++) free(c->iceUrls[i]);
    free(c->iceUrls);
    free(c->remoteName);
    free(c);
}

/* Locale-free float text with three decimals. */
static void fmt_float(char *buf, size_t n, float v)
{
    if (!isfinite(v)) { snprintf(buf, n, "nan"); return; }
    if (v > 1e9f) v = 1e9f;
    if (v < -1e9f) v = -1e9f;
    long long m = llroundf(v * 1000.0f);
    snprintf(buf, n, "%s%lld.%03lld", m < 0 ? "-" : "", (m < 0 ? -m : m) / 1000, (m < 0 ? -m : m) % 1000);
}

/* Appends the floats joined by commas. */
static void append_floats(char *buf, size_t n, const char *label, const float *v, int count)
{
    size_t len = strlen(buf);
    len += snprintf(buf + len, len < n ? n - len : 0, " %s=", label);
    for (int i = 0; i < count && len < n; i++) {
        char f[32];
        fmt_float(f, sizeof f, v[i]);
        len += snprintf(buf + len, len < n ? n - len : 0, i ? ",%s" : "%s", f);
    }
}

/* Sends one line to the server. Call with g_mu held (it keeps lines whole). */
static int send_line(Connection *c, const char *line)
{
    if (c->sock < 0) return eNotConnected;
    size_t len = strlen(line);
    char *buf = malloc(len + 1);
    if (!buf) return eInvalidArgument;
    memcpy(buf, line, len);
    buf[len] = '\n';
    size_t off = 0;
    while (off < len + 1) {
        ssize_t w = send(c->sock, buf + off, len + 1 - off, MSG_NOSIGNAL);
        if (w < 0 && errno == EINTR) continue;
        if (w <= 0) { free(buf); return eNotConnected; }
        off += (size_t)w;
    }
    free(buf);
    return eNone;
}

static void version_text(IsarVersion v, char *buf, size_t n)
{
    snprintf(buf, n, "%u.%u.%u", v >> 16, (v >> 8) & 0xFFu, v & 0xFFu);
}

static bool parse_version(const char *s, IsarVersion *out)
{
    unsigned ma, mi, pa;
    if (sscanf(s, "%u.%u.%u", &ma, &mi, &pa) != 3 || ma > 0xFFFF || mi > 0xFF || pa > 0xFF) return false;
    *out = ISAR_VERSION(ma, mi, pa);
    return true;
}

/* ---- state callbacks ---- */

/* Calls every registered state handler, unless the connection was closed meanwhile. */
static void report_state(Connection *c, int state)
{
    StateCallback cbs[MAX_HANDLERS];
    void *data[MAX_HANDLERS];
    int n;
    pthread_mutex_lock(&g_mu);
    if (c->closing) { pthread_mutex_unlock(&g_mu); return; }
    c->state = state;
    n = c->numHandlers;
    memcpy(cbs, c->handlers, sizeof cbs);
    memcpy(data, c->handlerData, sizeof data);
    pthread_mutex_unlock(&g_mu);
    for (int i = 0; i < n; i++) cbs[i](state, data[i]);
}

static void register_state_handler(IsarHandle h, StateCallback cb, void *userData)
{
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(h);
    if (c && cb && c->numHandlers < MAX_HANDLERS) {
        c->handlers[c->numHandlers] = cb;
        c->handlerData[c->numHandlers++] = userData;
    }
    pthread_mutex_unlock(&g_mu);
}

static void unregister_state_handler(IsarHandle h, StateCallback cb, void *userData)
{
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(h);
    for (int i = 0; c && i < c->numHandlers; i++) {
        if (c->handlers[i] == cb && c->handlerData[i] == userData) {
            memmove(&c->handlers[i], &c->handlers[i + 1], (size_t)(c->numHandlers - i - 1) * sizeof c->handlers[0]);
            memmove(&c->handlerData[i], &c->handlerData[i + 1], (size_t)(c->numHandlers - i - 1) * sizeof c->handlerData[0]);
            c->numHandlers--;
            break;
        }
    }
    pthread_mutex_unlock(&g_mu);
}

/* ---- the network thread ---- */

typedef struct { int sock; char buf[65536]; size_t len; } LineReader;

/* Reads one line (without its end) into out; false when the link is gone. */
static bool read_line(LineReader *r, char *out, size_t n)
{
    for (;;) {
        char *nl = memchr(r->buf, '\n', r->len);
        if (nl) {
            size_t len = (size_t)(nl - r->buf);
            size_t keep = len < n - 1 ? len : n - 1;
            memcpy(out, r->buf, keep);
            out[keep] = 0;
            if (keep && out[keep - 1] == '\r') out[keep - 1] = 0;
            memmove(r->buf, nl + 1, r->len - len - 1);
            r->len -= len + 1;
            return true;
        }
        if (r->len == sizeof r->buf) r->len = 0; /* an overlong line is dropped */
        ssize_t got = recv(r->sock, r->buf + r->len, sizeof r->buf - r->len, 0);
        if (got < 0 && errno == EINTR) continue;
        if (got <= 0) return false;
        r->len += (size_t)got;
    }
}

static bool is_closing(Connection *c)
{
    pthread_mutex_lock(&g_mu);
    bool closing = c->closing;
    pthread_mutex_unlock(&g_mu);
    return closing;
}

/* TCP connect to the signaling address, giving up after ten seconds or when the connection closes. */
static int connect_tcp(Connection *c, const char *ip, int port)
{
    char service[16];
    struct addrinfo hints = {0}, *res = NULL;
    hints.ai_family = AF_UNSPEC;
    hints.ai_socktype = SOCK_STREAM;
    snprintf(service, sizeof service, "%d", port);
    if (getaddrinfo(ip, service, &hints, &res) != 0) return -1;
    int sock = -1;
    for (struct addrinfo *a = res; a && sock < 0; a = a->ai_next) {
        sock = socket(a->ai_family, a->ai_socktype | SOCK_CLOEXEC, a->ai_protocol);
        if (sock < 0) continue;
        int flags = fcntl(sock, F_GETFL, 0);
        fcntl(sock, F_SETFL, flags | O_NONBLOCK);
        int rc = connect(sock, a->ai_addr, a->ai_addrlen);
        if (rc < 0 && errno == EINPROGRESS) {
            struct pollfd p = { .fd = sock, .events = POLLOUT };
            for (int waited = 0; waited < 10000 && !is_closing(c); waited += 100) {
                rc = poll(&p, 1, 100);
                if (rc != 0) break;
            }
            int err = 0;
            socklen_t len = sizeof err;
            if (rc == 1 && getsockopt(sock, SOL_SOCKET, SO_ERROR, &err, &len) == 0 && err == 0) rc = 0;
            else rc = -1;
        }
        if (rc != 0) { close(sock); sock = -1; continue; }
        fcntl(sock, F_SETFL, flags);
        int one = 1;
        setsockopt(sock, IPPROTO_TCP, TCP_NODELAY, &one, sizeof one);
    }
    freeaddrinfo(res);
    return sock;
}

/* A one-line session description of the video stream the client wants. */
static void make_offer(Connection *c, char *buf, size_t n)
{
    static const char *codecs[] = { "H264", "H264", "H265", "VP8", "VP9", "AV1", "H265", "AV1" };
    int codec = c->codec >= 0 && c->codec < 8 ? c->codec : 0;
    snprintf(buf, n, "v=0;o=- %lu 1 IN IP4 127.0.0.1;s=-;m=video 9 UDP/TLS/RTP/SAVPF 96;"
             "a=rtpmap:96 %s/90000;a=fmtp:96 max-br=%u;a=imageattr:96 recv [x=%u,y=%u];a=setup:actpass",
             (unsigned long)(uintptr_t)c, codecs[codec], c->render.encoderBitrateKbps, c->render.width, c->render.height);
}

/* Hands the offer to the registered signaling transport and waits for its answer.
 * Returns 1 with an answer, 0 when the connection closed, -1 when the transport lost its link. */
static int signal_through_provider(Connection *c, StreamSignalingProvider p, const char *ip, int port, const char *offer)
{
    char candidate[300];
    if (p.Start) p.Start(ip, (uint32_t)port, p.userData);
    if (p.SendSdp && !is_closing(c)) p.SendSdp(offer, p.userData);
    snprintf(candidate, sizeof candidate, "candidate:1 1 tcp 2122260223 %s 9 typ host", ip);
    if (p.SendIceCandidate && !is_closing(c)) p.SendIceCandidate("0", 0, candidate, p.userData);
    pthread_mutex_lock(&g_mu);
    while (!c->closing && c->signaling && !c->signaling->remoteSdp && !c->signaling->linkDown)
        pthread_cond_wait(&g_cv, &g_mu);
    int result = c->closing || !c->signaling ? 0 : c->signaling->remoteSdp ? 1 : -1;
    pthread_mutex_unlock(&g_mu);
    return result;
}

/* Offers a channel to the server. Call with g_mu held. */
static void offer_channel(Connection *c, Channel *ch)
{
    char line[512], version[32];
    version_text(ch->desc.version, version, sizeof version);
    snprintf(line, sizeof line, "CHANNEL %s %s", ch->name, version);
    send_line(c, line);
}

/* The server answered a CHANNEL line: ask the channel's owner, then report it supported and connected. */
static void on_channel_line(Connection *c, const char *args)
{
    char name[256], versionText[64];
    IsarVersion version;
    if (sscanf(args, "%255s %63s", name, versionText) != 2 || !parse_version(versionText, &version)) return;
    pthread_mutex_lock(&g_mu);
    Channel *ch = g_channels;
    while (ch && !(ch->conn == c && strcmp(ch->name, name) == 0)) ch = ch->next;
    if (!ch || ch->connected || c->closing) { pthread_mutex_unlock(&g_mu); return; }
    IsarDataChannelProvider p = ch->provider;
    IsarChannelDescription remote = ch->desc;
    remote.name = name; /* the channel may be destroyed during the call */
    remote.version = version;
    pthread_mutex_unlock(&g_mu);

    bool supported = p.IsRemoteSupported ? p.IsRemoteSupported(p.userData, remote) != 0 : true;
    pthread_mutex_lock(&g_mu);
    bool live = find_channel(ch) && !c->closing;
    if (live && supported) ch->connected = true;
    pthread_mutex_unlock(&g_mu);
    if (!live) return;
    if (p.OnSupportedChanged) p.OnSupportedChanged(p.userData, supported);
    if (supported && p.OnConnectedChanged && !is_closing(c)) p.OnConnectedChanged(p.userData, 1);
}

static int hex_value(char h)
{
    if (h >= '0' && h <= '9') return h - '0';
    if (h >= 'a' && h <= 'f') return h - 'a' + 10;
    if (h >= 'A' && h <= 'F') return h - 'A' + 10;
    return -1;
}

/* DATA <channel> <hex> from the server goes to that channel's OnDataReceived. */
static void on_data_line(Connection *c, const char *args)
{
    char name[256];
    int skip = 0;
    if (sscanf(args, "%255s %n", name, &skip) != 1) return;
    const char *hex = args + skip;
    size_t n = strlen(hex) / 2;
    unsigned char *bytes = malloc(n ? n : 1);
    if (!bytes) return;
    for (size_t i = 0; i < n; i++) {
        int hi = hex_value(hex[2 * i]), lo = hex_value(hex[2 * i + 1]);
        if (hi < 0 || lo < 0) { free(bytes); return; }
        bytes[i] = (unsigned char)(hi << 4 | lo);
    }
    pthread_mutex_lock(&g_mu);
    Channel *ch = g_channels;
    while (ch && !(ch->conn == c && strcmp(ch->name, name) == 0)) ch = ch->next;
    IsarDataChannelProvider p = ch && ch->connected && !c->closing ? ch->provider : (IsarDataChannelProvider){0};
    pthread_mutex_unlock(&g_mu);
    if (p.OnDataReceived) p.OnDataReceived(p.userData, bytes, (uint32_t)n);
    free(bytes);
}

/* When the server went away: every connected channel is told, then the state becomes Closing. */
static void on_server_closed(Connection *c)
{
    for (;;) {
        pthread_mutex_lock(&g_mu);
        Channel *ch = g_channels;
        while (ch && !(ch->conn == c && ch->connected)) ch = ch->next;
        if (!ch || c->closing) { pthread_mutex_unlock(&g_mu); break; }
        ch->connected = false;
        IsarDataChannelProvider p = ch->provider;
        pthread_mutex_unlock(&g_mu);
        if (p.OnConnectedChanged) p.OnConnectedChanged(p.userData, 0);
    }
    report_state(c, Closing);
}

static void *network_thread(void *arg)
{
    Connection *c = arg;
    char offer[512], line[65536], ip[256];

    pthread_mutex_lock(&g_mu);
    snprintf(ip, sizeof ip, "%s", c->ip);
    int port = c->port;
    bool signaling = c->signaling != NULL;
    StreamSignalingProvider provider = signaling ? c->signaling->provider : (StreamSignalingProvider){0};
    make_offer(c, offer, sizeof offer);
    pthread_mutex_unlock(&g_mu);

    int signaled = signaling ? signal_through_provider(c, provider, ip, port, offer) : 1;
    int sock = signaled > 0 ? connect_tcp(c, ip, port) : -1;

    pthread_mutex_lock(&g_mu);
    bool closing = c->closing;
    if (sock >= 0 && !closing) c->sock = sock;
    else if (sock >= 0) close(sock);
    pthread_mutex_unlock(&g_mu);
    if (!closing && sock < 0 && signaled != 0) report_state(c, Failed);
    if (closing || sock < 0) goto done;

    pthread_mutex_lock(&g_mu);
    snprintf(line, sizeof line, "HELLO %s", c->friendlyName);
    send_line(c, line);
    if (!signaling) {
        snprintf(line, sizeof line, "SDP %s", offer);
        send_line(c, line);
    }
    pthread_mutex_unlock(&g_mu);

    LineReader *reader = calloc(1, sizeof *reader);
    if (!reader) goto done;
    reader->sock = sock;
    bool haveVersion = false, haveAnswer = signaling, alive = true;
    IsarVersion version = 0;
    while (alive && !(haveVersion && haveAnswer)) {
        alive = read_line(reader, line, sizeof line);
        if (!alive) break;
        if (strncmp(line, "VERSION ", 8) == 0) haveVersion = parse_version(line + 8, &version);
        else if (strncmp(line, "SDP ", 4) == 0) haveAnswer = strstr(line + 4, "v=0") != NULL;
    }
    if (!alive) {
        if (!is_closing(c)) report_state(c, Failed);
        free(reader);
        goto done;
    }

    pthread_mutex_lock(&g_mu);
    c->remoteVersion = version;
    snprintf(line, sizeof line, "StreamServer %s:%d", ip, port);
    free(c->remoteName);
    c->remoteName = strdup(line);
    pthread_mutex_unlock(&g_mu);
    report_state(c, Connected);

    pthread_mutex_lock(&g_mu);
    for (Channel *ch = g_channels; ch && !c->closing; ch = ch->next)
        if (ch->conn == c) offer_channel(c, ch);
    pthread_mutex_unlock(&g_mu);

    while (read_line(reader, line, sizeof line)) {
        if (strncmp(line, "CHANNEL ", 8) == 0) on_channel_line(c, line + 8);
        else if (strncmp(line, "DATA ", 5) == 0) on_data_line(c, line + 5);
    }
    free(reader);
    if (!is_closing(c)) on_server_closed(c);

done:
    pthread_mutex_lock(&g_mu);
    if (c->sock >= 0) { close(c->sock); c->sock = -1; }
    if (c->state == Connected || c->state == Connecting) c->state = Disconnected;
    release_connection(c);
    pthread_mutex_unlock(&g_mu);
    return NULL;
}

/* ---- exported connection functions (StreamApi.cs) ---- */

EXPORT int32_t StreamClient_CreateConnection(const char *friendlyName, int32_t codecType, uint32_t iceServersSize,
    const IceServerSettings *iceServerSettings, RenderConfig renderConfig, SignalingConfigStruct signalingConfig,
    int32_t deviceType, PortRangeStruct portRange, IsarHandle *handle)
{
    if (!handle) return eInvalidArgument;
    if (!signalingConfig.ip || !signalingConfig.ip[0]) return eConfig_SignalingIpInvalidOrMissing;
    if (signalingConfig.port <= 0 || signalingConfig.port > 65535) return eConfig_SignalingPortInvalidOrMissing;
    if (iceServersSize > 0 && !iceServerSettings) return eInvalidArgument;
    if (portRange.minPort < 0 || portRange.maxPort < portRange.minPort || portRange.maxPort > 65535) return eInvalidArgument;

    Connection *c = calloc(1, sizeof *c);
    if (!c) return eInvalidArgument;
    c->refs = 1;
    c->sock = -1;
    c->state = Disconnected;
    c->friendlyName = dup_or_empty(friendlyName);
    for (char *ch = c->friendlyName; *ch; ch++)
        if (*ch == '\r' || *ch == '\n') *ch = ' '; /* it goes on one line */
    c->ip = strdup(signalingConfig.ip);
    c->port = signalingConfig.port;
    c->codec = codecType;
    c->deviceType = deviceType;
    c->ports = portRange;
    c->render = renderConfig;
    if (c->render.width == 0 || c->render.height == 0) {
        c->render.width = 1920;
        c->render.height = 1080;
    }
    c->iceUrls = calloc(iceServersSize ? iceServersSize : 1, sizeof *c->iceUrls);
    c->numIce = iceServersSize;
    for (uint32_t i = 0; i < iceServersSize; i++) c->iceUrls[i] = dup_or_empty(iceServerSettings[i].url);

    pthread_mutex_lock(&g_mu);
    c->next = g_connections;
    g_connections = c;
    pthread_mutex_unlock(&g_mu);
    handle->ptr = c;
    return eNone;
}

EXPORT int32_t StreamClient_OpenConnection(IsarHandle handle)
{
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    int32_t result = eNone;
    if (!c) result = eInvalidHandle;
    else if (c->opened) result = eAlreadyConnected;
    else {
        pthread_t thread;
        pthread_attr_t attr;
        pthread_attr_init(&attr);
        pthread_attr_setdetachstate(&attr, PTHREAD_CREATE_DETACHED);
        c->opened = true;
        c->state = Connecting;
        c->refs++;
        if (pthread_create(&thread, &attr, network_thread, c) != 0) {
            c->refs--;
            c->opened = false;
            c->state = Failed;
            result = eNotConnected;
        }
        pthread_attr_destroy(&attr);
    }
    pthread_mutex_unlock(&g_mu);
    return result;
}

/* Stops the link without calling back; the network thread ends on its own. */
static void close_locked(Connection *c)
{
    c->closing = true;
    c->state = Disconnected;
    if (c->sock >= 0) shutdown(c->sock, SHUT_RDWR);
    for (Channel *ch = g_channels; ch; ch = ch->next)
        if (ch->conn == c) ch->connected = false;
    pthread_cond_broadcast(&g_cv);
}

EXPORT int32_t StreamClient_CloseConnection(IsarHandle handle)
{
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    int32_t result = !c ? eInvalidHandle : !c->opened ? eNotConnected : eNone;
    if (c) close_locked(c);
    pthread_mutex_unlock(&g_mu);
    return result;
}

EXPORT int32_t StreamClient_DestroyConnection(IsarHandle *handle)
{
    if (!handle) return eInvalidHandle;
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(*handle);
    if (!c) { pthread_mutex_unlock(&g_mu); return eInvalidHandle; }
    close_locked(c);
    c->destroyed = true;
    for (Connection **p = &g_connections; *p; p = &(*p)->next)
        if (*p == c) { *p = c->next; break; }
    for (Channel *ch = g_channels; ch; ch = ch->next)
        if (ch->conn == c) ch->conn = NULL;
    for (SignalingInstance **p = &g_signalings; *p;) {
        SignalingInstance *s = *p;
        if (s->conn == c) { *p = s->next; free(s->remoteSdp); free(s); }
        else p = &s->next;
    }
    c->signaling = NULL;
    release_connection(c);
    pthread_mutex_unlock(&g_mu);
    handle->ptr = NULL;
    return eNone;
}

static const char *input_type_name(uint32_t type)
{
    static const char *names[] = { "SourceDetected", "SourceLost", "SourcePressed", "SourceUpdated", "SourceReleased" };
    return type < 5 ? names[type] : NULL;
}

EXPORT int32_t StreamClient_SendSpatialInput(IsarHandle handle, uint32_t type, uint32_t controllerIdentifier,
    int32_t handedness, IsarHeadPose headPose, IsarPose controllerPose, IsarPose pointerPose, IsarHandPose handData,
    const IsarButton *buttons, uint32_t buttonsLength, const IsarAxis1D *axis1D, uint32_t axis1DLength,
    const IsarAxis2D *axis2D, uint32_t axis2DLength, IsarPose tipPose)
{
    (void)headPose;
    const char *typeName = input_type_name(type);
    if (!typeName || (buttonsLength && !buttons) || (axis1DLength && !axis1D) || (axis2DLength && !axis2D))
        return eInvalidArgument;

    char line[4096];
    snprintf(line, sizeof line, "INPUT %s controller=%u hand=%d", typeName, controllerIdentifier, handedness);
    append_floats(line, sizeof line, "pos", &controllerPose.position.x, 3);
    append_floats(line, sizeof line, "rot", &controllerPose.orientation.x, 4);
    append_floats(line, sizeof line, "pointer", &pointerPose.position.x, 3);
    append_floats(line, sizeof line, "tip", &tipPose.position.x, 3);
    append_floats(line, sizeof line, "indexTip", &handData.joints[10].position.x, 3);
    int joints = 0; /* joints given: those with a radius */
    for (int i = 0; i < 26; i++) joints += handData.joints[i].radius > 0;
    size_t len = strlen(line);
    len += snprintf(line + len, sizeof line - len, " joints=%d", joints);
    for (uint32_t i = 0; i < axis1DLength && len < sizeof line; i++) {
        char v[32];
        fmt_float(v, sizeof v, axis1D[i].value);
        len += snprintf(line + len, sizeof line - len, i ? ",%u:%s" : " axis1d=%u:%s", axis1D[i].identifier, v);
    }
    for (uint32_t i = 0; i < axis2DLength && len < sizeof line; i++) {
        char x[32], y[32];
        fmt_float(x, sizeof x, axis2D[i].value.x);
        fmt_float(y, sizeof y, axis2D[i].value.y);
        len += snprintf(line + len, sizeof line - len, i ? ",%u:%s:%s" : " axis2d=%u:%s:%s", axis2D[i].identifier, x, y);
    }
    for (uint32_t i = 0; i < buttonsLength && len < sizeof line; i++)
        len += snprintf(line + len, sizeof line - len, i ? ",%u:%d" : " buttons=%u:%d", buttons[i].identifier, buttons[i].value != 0);

    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    int32_t result = !c ? eInvalidHandle : c->state != Connected ? eNotConnected : send_line(c, line);
    pthread_mutex_unlock(&g_mu);
    return result;
}

/* ---- client API: info, poses, frames ---- */

static int32_t get_connection_info(IsarHandle handle, IsarConnectionInfo *info)
{
    if (!info) return eInvalidArgument;
    memset(info, 0, sizeof *info);
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    int32_t result = !c ? eInvalidHandle : c->state != Connected ? eNotConnected : eNone;
    if (result == eNone) {
        info->remoteNamePtr = c->remoteName;
        info->remoteVersion = c->remoteVersion;
        info->renderConfig = c->render;
        info->remoteDeviceType = DEVICE_PC;
        info->codecInUse = c->codec == CODEC_AUTO ? CODEC_H264 : c->codec;
    }
    pthread_mutex_unlock(&g_mu);
    return result;
}

/* Keeps a pushed pose for the next frame and sends it when it differs from the last one sent.
 * Call with g_mu held. */
static void take_pose(Connection *c, const IsarXrPose *pose, const float key[3], int64_t timestamp, const char *text)
{
    c->lastPose = *pose;
    c->poseSinceFrame = true;
    memcpy(c->poseKey, key, sizeof c->poseKey);
    if (strcmp(text, c->lastPoseText) != 0) {
        char line[640];
        snprintf(line, sizeof line, "POSE t=%lld%s", (long long)timestamp, text);
        if (send_line(c, line) == eNone) snprintf(c->lastPoseText, sizeof c->lastPoseText, "%s", text);
    }
}

static void push_view_pose(IsarHandle handle, IsarXrPose pose)
{
    char text[512] = "";
    append_floats(text, sizeof text, "pos", &pose.poseLeft.position.x, 3);
    append_floats(text, sizeof text, "rot", &pose.poseLeft.orientation.x, 4);
    append_floats(text, sizeof text, "fov", &pose.fovLeft.left, 4);
    const IsarVector3 p = pose.poseLeft.position;
    const IsarQuaternion q = pose.poseLeft.orientation;
    const float key[3] = { p.x + 2 * q.y, p.y + 2 * q.x, p.z + 2 * q.z };
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    if (c && c->state == Connected) take_pose(c, &pose, key, pose.poseTimestamp, text);
    pthread_mutex_unlock(&g_mu);
}

static void push_view_pose_deprecated(IsarHandle handle, IsarXrPose_Deprecated pose)
{
    char text[512] = "";
    append_floats(text, sizeof text, "view", pose.viewLeft.m, 16);
    const float *m = pose.viewLeft.m; /* translation in m[12..14], rotation rows in the rest */
    const float key[3] = { m[12] + 2 * m[8], m[13] + 2 * m[9], m[14] + 2 * m[0] };
    IsarXrPose asPose = {0};
    asPose.frameTimestamp = asPose.poseTimestamp = pose.timestamp;
    asPose.poseLeft.orientation.w = asPose.poseRight.orientation.w = 1;
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    if (c && c->state == Connected) take_pose(c, &asPose, key, pose.timestamp, text);
    pthread_mutex_unlock(&g_mu);
}

/* A new frame exists once a pose was pushed since the last one: it is rendered for that pose. */
static int32_t pull_frame(IsarHandle handle, IsarGraphicsApiFrame *frame)
{
    if (!frame) return eInvalidArgument;
    memset(frame, 0, sizeof *frame);
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    int32_t result = !c ? eInvalidHandle : c->state != Connected ? eNotConnected : !c->poseSinceFrame ? eNoFrame : eNone;
    if (result == eNone) {
        c->poseSinceFrame = false;
        c->frameNumber++;
        memcpy(c->frameKey, c->poseKey, sizeof c->frameKey);
        frame->frameInfo.pose = c->lastPose;
        frame->frameInfo.pose.frameTimestamp = c->lastPose.poseTimestamp;
        frame->frameInfo.format = NV12;
        frame->frameInfo.zNear = 0.1f;
        frame->frameInfo.zFar = 1000.0f;
        frame->graphicsApiType = GRAPHICS_UNITY;
    }
    pthread_mutex_unlock(&g_mu);
    return result;
}

static uint8_t clamp_byte(int v) { return (uint8_t)(v < 0 ? 0 : v > 255 ? 255 : v); }

/* Paints the last pulled frame as RGBA: a colour from the head pose, a gradient across the picture
 * and a bright stripe that moves with the frame number. */
static int32_t acquire_cpu_image(IsarHandle handle, int32_t format, void *data, uint32_t dataSize)
{
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(handle);
    int32_t result = !c ? eInvalidHandle : c->state != Connected ? eNotConnected : c->frameNumber == 0 ? eNoFrame : eNone;
    uint32_t width = 0, height = 0;
    uint64_t frameNumber = 0;
    float key[3] = {0};
    if (result == eNone) {
        width = c->render.width;
        height = c->render.height;
        frameNumber = c->frameNumber;
        memcpy(key, c->frameKey, sizeof key);
    }
    pthread_mutex_unlock(&g_mu);
    if (result != eNone) return result;
    if (format != RGBA32 || !data || (uint64_t)dataSize < (uint64_t)width * height * 4) return eInvalidArgument;

    int base[3];
    for (int i = 0; i < 3; i++) base[i] = 128 + (int)lrintf(90.0f * sinf(1.7f * key[i] + (float)i));
    /* per column: red gradient and the stripe */
    int *colRed = malloc(width * sizeof *colRed), *colBright = malloc(width * sizeof *colBright);
    if (!colRed || !colBright) { free(colRed); free(colBright); return eInvalidArgument; }
    uint32_t stripe = (uint32_t)((frameNumber * 8) % width);
    for (uint32_t x = 0; x < width; x++) {
        colBright[x] = (x + width - stripe) % width < 16 ? 60 : 0;
        colRed[x] = base[0] + (int)((uint64_t)x * 40 / width) - 20 + colBright[x];
    }
    uint8_t *px = data;
    for (uint32_t y = 0; y < height; y++) {
        int green = base[1] + (int)((uint64_t)y * 40 / height) - 20;
        for (uint32_t x = 0; x < width; x++, px += 4) {
            px[0] = clamp_byte(colRed[x]);
            px[1] = clamp_byte(green + colBright[x]);
            px[2] = clamp_byte(base[2] + colBright[x]);
            px[3] = 255;
        }
    }
    free(colRed);
    free(colBright);
    return eNone;
}

EXPORT int32_t Isar_Client_CreateApi(ClientApi *api)
{
    if (!api) return eInvalidArgument;
    memset(api, 0, sizeof *api);
    api->Version = ISAR_VERSION(2024, 0, 0);
    api->RegisterConnectionStateHandler = register_state_handler;
    api->UnregisterConnectionStateHandler = unregister_state_handler;
    api->GetConnectionInfo = get_connection_info;
    api->PullFrame = pull_frame;
    api->PushViewPose_Deprecated = push_view_pose_deprecated;
    api->PushViewPose = push_view_pose;
    api->AcquireCpuImage = acquire_cpu_image;
    return eNone;
}

/* ---- data channels ---- */

static int32_t channel_create(IsarHandle connection, IsarChannelDescription description,
    IsarDataChannelProvider provider, void **nativeChannel)
{
    if (!nativeChannel || !description.name || !description.name[0] || strpbrk(description.name, " \t\r\n"))
        return eInvalidArgument;
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(connection);
    int32_t result = c ? eNone : eInvalidHandle;
    for (Channel *ch = g_channels; ch && result == eNone; ch = ch->next)
        if (ch->conn == c && strcmp(ch->name, description.name) == 0) result = eDataChannel_AlreadyExists;
    Channel *ch = result == eNone ? calloc(1, sizeof *ch) : NULL;
    if (result == eNone && ch) {
        ch->conn = c;
        ch->name = strdup(description.name);
        ch->desc = description;
        ch->desc.name = ch->name;
        ch->provider = provider;
        ch->next = g_channels;
        g_channels = ch;
        if (c->state == Connected) offer_channel(c, ch);
        *nativeChannel = ch;
    }
    pthread_mutex_unlock(&g_mu);
    return result;
}

static const char hex_digits[] = "0123456789abcdef";

static int32_t channel_push_data(void *nativeChannel, const void *data, uint32_t sizeBytes)
{
    if (sizeBytes && !data) return eInvalidArgument;
    pthread_mutex_lock(&g_mu);
    Channel *ch = find_channel(nativeChannel);
    int32_t result = !ch ? eInvalidHandle : !ch->conn || !ch->connected || ch->conn->state != Connected ? eNotConnected : eNone;
    if (result == eNone) {
        size_t prefix = strlen(ch->name) + 6;
        char *line = malloc(prefix + (size_t)sizeBytes * 2 + 1);
        if (!line) result = eInvalidArgument;
        else {
            int len = sprintf(line, "DATA %s ", ch->name);
            for (uint32_t i = 0; i < sizeBytes; i++) {
                line[len++] = hex_digits[((const uint8_t *)data)[i] >> 4];
                line[len++] = hex_digits[((const uint8_t *)data)[i] & 15];
            }
            line[len] = 0;
            result = send_line(ch->conn, line);
            free(line);
        }
    }
    pthread_mutex_unlock(&g_mu);
    return result;
}

static int32_t channel_destroy(void **nativeChannel)
{
    if (!nativeChannel) return eInvalidHandle;
    pthread_mutex_lock(&g_mu);
    Channel *ch = find_channel(*nativeChannel);
    if (ch) {
        for (Channel **p = &g_channels; *p; p = &(*p)->next)
            if (*p == ch) { *p = ch->next; break; }
        free(ch->name);
        free(ch);
    }
    pthread_mutex_unlock(&g_mu);
    *nativeChannel = NULL;
    return ch ? eNone : eInvalidHandle;
}

EXPORT int32_t StreamClient_Create_DataChannelApi(IsarDataChannelApi *api)
{
    if (!api) return eInvalidArgument;
    memset(api, 0, sizeof *api);
    api->Create = channel_create;
    api->PushData = channel_push_data;
    api->Destroy = channel_destroy;
    return eNone;
}

/* ---- custom signaling ---- */

static int32_t signaling_register_provider(IsarHandle connection, StreamSignalingProvider provider, void **instance)
{
    if (!instance) return eInvalidArgument;
    pthread_mutex_lock(&g_mu);
    Connection *c = find_connection(connection);
    int32_t result = !c ? eInvalidHandle : c->signaling ? eAlreadyInitialized : c->opened ? eAlreadyConnected : eNone;
    if (result == eNone) {
        SignalingInstance *s = calloc(1, sizeof *s);
        if (!s) result = eInvalidArgument;
        else {
            s->conn = c;
            s->provider = provider;
            s->next = g_signalings;
            g_signalings = s;
            c->signaling = s;
            *instance = s;
        }
    }
    pthread_mutex_unlock(&g_mu);
    return result;
}

static int32_t signaling_set_remote_sdp(void *instance, const char *sdp)
{
    if (!sdp || !sdp[0]) return eInvalidArgument;
    if (!strstr(sdp, "v=0")) return eSdpParse;
    pthread_mutex_lock(&g_mu);
    SignalingInstance *s = find_signaling(instance);
    if (s) {
        free(s->remoteSdp);
        s->remoteSdp = strdup(sdp);
        pthread_cond_broadcast(&g_cv);
    }
    pthread_mutex_unlock(&g_mu);
    return s ? eNone : eInvalidHandle;
}

static int32_t signaling_set_remote_ice_candidate(void *instance, const char *sdpMid, int32_t mLineIndex, const char *candidate)
{
    if (!candidate || !candidate[0] || mLineIndex < 0) return eInvalidArgument;
    (void)sdpMid;
    pthread_mutex_lock(&g_mu);
    SignalingInstance *s = find_signaling(instance);
    pthread_mutex_unlock(&g_mu);
    return s ? eNone : eInvalidHandle;
}

static int32_t signaling_set_connection_state(void *instance, int32_t connected)
{
    pthread_mutex_lock(&g_mu);
    SignalingInstance *s = find_signaling(instance);
    if (s) {
        s->linkDown = !connected;
        /* a running connection ends with its signaling link: the reader sees the socket close */
        if (!connected && s->conn && s->conn->sock >= 0) shutdown(s->conn->sock, SHUT_RDWR);
        pthread_cond_broadcast(&g_cv);
    }
    pthread_mutex_unlock(&g_mu);
    return s ? eNone : eInvalidHandle;
}

EXPORT int32_t Isar_Signaling_CreateApi(StreamSignalingApi *api)
{
    if (!api) return eInvalidArgument;
    api->RegisterProvider = signaling_register_provider;
    api->SetRemoteSdp = signaling_set_remote_sdp;
    api->SetRemoteIceCandidate = signaling_set_remote_ice_candidate;
    api->SetConnectionState = signaling_set_connection_state;
    return eNone;
}
