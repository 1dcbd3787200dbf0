/* Stand-in for the few user32 calls that the plug-in and its host make, for builds off Windows:
   registered messages, window classes, message-only windows that keep their procedure, and one
   mutex-guarded queue of posted messages, dispatched on the calling thread. Class names are atoms. */
#include <pthread.h>
#include <stdint.h>
#include <string.h>

typedef intptr_t (*WNDPROC)(void *, unsigned, uintptr_t, intptr_t);
typedef struct { unsigned style; WNDPROC proc; int clsExtra, wndExtra; void *inst, *icon, *cursor, *brush, *menu, *name; } WNDCLASSW;
typedef struct { void *hwnd; unsigned msg; uintptr_t wp; intptr_t lp; unsigned time; int x, y; } MSG;

enum { N = 16, Q = 256, BASE = 0xC000 };
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static uint16_t names[N][64];
static unsigned nameCount;
static WNDPROC classes[N];
static struct { uintptr_t id; WNDPROC proc; } windows[N];
static uintptr_t lastId;
static MSG queue[Q];
static unsigned head, count;

static int find(void *hwnd) /* under lock */
{
    for (int i = 0; i < N; i++)
        if (hwnd && windows[i].id == (uintptr_t)hwnd)
            return i;
    return -1;
}

unsigned RegisterWindowMessageW(const uint16_t *name)
{
    unsigned i, n = 0;
    while (name[n])
        n++;
    if (n >= 64)
        return 0;
    pthread_mutex_lock(&lock);
    for (i = 0; i < nameCount && memcmp(names[i], name, (n + 1) * 2); i++);
    if (i == nameCount && i < N)
        memcpy(names[nameCount++], name, (n + 1) * 2);
    pthread_mutex_unlock(&lock);
    return i < nameCount ? BASE + i : 0;
}

uint16_t RegisterClassW(const WNDCLASSW *wc)
{
    for (int i = 0; i < N; i++)
        if (!classes[i]) {
            classes[i] = wc->proc;
            return BASE + i;
        }
    return 0;
}

int UnregisterClassW(const void *atom, void *inst)
{
    uintptr_t i = (uintptr_t)atom - BASE;
    if (i >= N || !classes[i])
        return 0;
    classes[i] = 0;
    return 1;
}

void *CreateWindowExW(unsigned ex, const void *atom, const void *title, unsigned style, int x, int y,
    int w, int h, void *parent, void *menu, void *inst, void *param)
{
    uintptr_t c = (uintptr_t)atom - BASE, id = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; c < N && classes[c] && i < N; i++)
        if (!windows[i].id) {
            windows[i].id = id = ++lastId;
            windows[i].proc = classes[c];
            break;
        }
    pthread_mutex_unlock(&lock);
    return (void *)id;
}

int DestroyWindow(void *hwnd)
{
    pthread_mutex_lock(&lock);
    int i = find(hwnd);
    if (i >= 0)
        windows[i].id = 0;
    pthread_mutex_unlock(&lock);
    return i >= 0;
}

intptr_t DefWindowProcW(void *hwnd, unsigned msg, uintptr_t wp, intptr_t lp)
{
    return 0;
}

int PostMessageW(void *hwnd, unsigned msg, uintptr_t wp, intptr_t lp)
{
    pthread_mutex_lock(&lock);
    int ok = find(hwnd) >= 0 && count < Q;
    if (ok)
        queue[(head + count++) % Q] = (MSG){ hwnd, msg, wp, lp };
    pthread_mutex_unlock(&lock);
    return ok;
}

/* Filters are not used by the callers: any message is taken. */
int PeekMessageW(MSG *msg, void *hwnd, unsigned min, unsigned max, unsigned remove)
{
    pthread_mutex_lock(&lock);
    int ok = count > 0;
    if (ok) {
        *msg = queue[head];
        if (remove & 1)
            head = (head + 1) % Q, count--;
    }
    pthread_mutex_unlock(&lock);
    return ok;
}

/* A message to a window destroyed since it was posted is dropped. */
intptr_t DispatchMessageW(const MSG *msg)
{
    pthread_mutex_lock(&lock);
    int i = find(msg->hwnd);
    WNDPROC proc = i >= 0 ? windows[i].proc : 0;
    pthread_mutex_unlock(&lock);
    return proc ? proc(msg->hwnd, msg->msg, msg->wp, msg->lp) : 0;
}
