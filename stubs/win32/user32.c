/*
 * Stand-in for user32.dll under Mono (libuser32.so), for the calls ActiveXLibrary makes:
 * - PostMessage hands the message to Mono's Windows Forms queue
 *   (System.Windows.Forms.XplatUI.PostMessage), so it reaches the control's WndProc
 *   on its UI thread.
 * - SetWindowsHookEx(WH_KEYBOARD_LL), UnhookWindowsHookEx, CallNextHookEx: a low-level
 *   keyboard hook on the X display. A thread polls the keyboard with XQueryKeymap; a key
 *   going down (C and the four arrows) is handed to the hook procedure on the thread that
 *   installed the hook, through its message loop (Control.BeginInvoke), never from the
 *   polling thread.
 * Mono's embedding API is exported by the mono executable that loads this library. Calls
 * into it from a P/Invoke are made inside mono_threads_attach_coop/detach_coop, as Mono's
 * hybrid suspend needs.
 */
#include <pthread.h>
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

typedef struct _Mono Mono;
extern Mono *mono_get_root_domain(void);
extern void *mono_threads_attach_coop(Mono *domain, void **dummy);
extern void mono_threads_detach_coop(void *cookie, void **dummy);
extern Mono *mono_thread_attach(Mono *domain);
extern Mono *mono_thread_current(void);
extern void mono_thread_detach(Mono *thread);
extern Mono *mono_image_loaded(const char *name);
extern Mono *mono_class_from_name(Mono *image, const char *name_space, const char *name);
extern Mono *mono_class_get_method_from_name(Mono *klass, const char *name, int param_count);
extern Mono *mono_runtime_invoke(Mono *method, void *obj, void **params, Mono **exc);
extern Mono *mono_object_new(Mono *domain, Mono *klass);
extern void mono_runtime_object_init(Mono *obj);
extern Mono *mono_class_get_type(Mono *klass);
extern Mono *mono_type_get_object(Mono *domain, Mono *type);
extern uint32_t mono_gchandle_new(Mono *obj, int pinned);
extern Mono *mono_gchandle_get_target(uint32_t handle);
extern void *mono_object_unbox(Mono *obj);

#define WH_KEYBOARD_LL 13
#define WM_KEYDOWN 0x100
#define HOOK_HANDLE 1

typedef struct { int vkCode, scanCode, flags, time, dwExtraInfo; } KBDLLHOOKSTRUCT;
typedef int (*HOOKPROC)(int nCode, int wParam, void *lParam);

static Mono *forms_class(const char *name)
{
    return mono_class_from_name(mono_image_loaded("System.Windows.Forms"), "System.Windows.Forms", name);
}

int PostMessage(void *hWnd, unsigned int Msg, int wParam, void *lParam)
{
    static Mono *post;
    Mono *exc = NULL;
    void *dummy, *cookie = mono_threads_attach_coop(mono_get_root_domain(), &dummy);
    if (!post) post = mono_class_get_method_from_name(forms_class("XplatUI"), "PostMessage", 4);
    intptr_t w = wParam;
    int msg = (int)Msg;
    void *args[] = { &hWnd, &msg, &w, &lParam };
    Mono *result = mono_runtime_invoke(post, NULL, args, &exc);
    int posted = !exc && result && *(unsigned char *)mono_object_unbox(result);
    mono_threads_detach_coop(cookie, &dummy);
    return posted;
}

/* The keys the hook reports, as X keysyms and as Windows virtual-key codes. */
static const struct { KeySym sym; int vk; } keys[] = {
    { XK_c, 'C' }, { XK_Left, 0x25 }, { XK_Up, 0x26 }, { XK_Right, 0x27 }, { XK_Down, 0x28 },
};
#define KEY_COUNT (sizeof keys / sizeof keys[0])

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static HOOKPROC hook_proc;          /* NULL while no hook is installed */
static int pending[64], pending_count;
static uint32_t ui_control, ui_invoker;
static Mono *begin_invoke;
static pthread_t poll_thread;

/* Runs on the hook's UI thread: hands each key that went down to the hook procedure. */
static void deliver_keys(void)
{
    int vk[64], count;
    pthread_mutex_lock(&lock);
    count = pending_count;
    memcpy(vk, pending, sizeof(int) * count);
    pending_count = 0;
    pthread_mutex_unlock(&lock);
    for (int i = 0; i < count; i++) {
        KBDLLHOOKSTRUCT data = { vk[i], 0, 0, 0, 0 };
        if (hook_proc) hook_proc(0, WM_KEYDOWN, &data);
    }
}

/*
 * A short thread, attached to Mono, asks the UI thread to take the keys. The polling thread
 * itself never attaches: Mono would wait for it at exit, and it never ends.
 */
static void *post_keys(void *unused)
{
    Mono *exc = NULL;
    (void)unused;
    mono_thread_attach(mono_get_root_domain());
    void *args[] = { mono_gchandle_get_target(ui_invoker) };
    mono_runtime_invoke(begin_invoke, mono_gchandle_get_target(ui_control), args, &exc);
    mono_thread_detach(mono_thread_current());
    return NULL;
}

static void *poll_keyboard(void *unused)
{
    (void)unused;
    Display *display = XOpenDisplay(NULL);
    if (!display) return NULL;
    KeyCode codes[KEY_COUNT];
    int down[KEY_COUNT] = { 0 };
    pthread_attr_t post_attr;   /* Mono reaps the short threads at exit: left joinable, on small stacks */
    pthread_attr_init(&post_attr);
    pthread_attr_setstacksize(&post_attr, 1 << 20);
    for (unsigned i = 0; i < KEY_COUNT; i++) codes[i] = XKeysymToKeycode(display, keys[i].sym);
    for (;;) {
        char map[32];
        int went_down = 0;
        XQueryKeymap(display, map);
        for (unsigned i = 0; i < KEY_COUNT; i++) {
            int now = codes[i] && (map[codes[i] / 8] & (1 << (codes[i] % 8)));
            pthread_mutex_lock(&lock);
            if (now && !down[i] && hook_proc && pending_count < 64) {
                pending[pending_count++] = keys[i].vk;
                went_down = 1;
            }
            pthread_mutex_unlock(&lock);
            down[i] = now;
        }
        if (went_down) {
            pthread_t thread;
            pthread_create(&thread, &post_attr, post_keys, NULL);
        }
        usleep(2000);
    }
    return NULL;
}

/* Called on the UI thread: a control made here, with its handle, carries the keys back to it. */
static int start_polling(void)
{
    Mono *domain = mono_get_root_domain(), *exc = NULL;
    Mono *control_class = forms_class("Control");
    Mono *control = mono_object_new(domain, control_class);
    mono_runtime_object_init(control);
    mono_runtime_invoke(mono_class_get_method_from_name(control_class, "get_Handle", 0), control, NULL, &exc);
    if (exc) return 0;

    Mono *marshal = mono_class_from_name(mono_image_loaded("mscorlib"), "System.Runtime.InteropServices", "Marshal");
    void *function = (void *)deliver_keys;
    void *args[] = { &function, mono_type_get_object(domain, mono_class_get_type(forms_class("MethodInvoker"))) };
    Mono *invoker = mono_runtime_invoke(mono_class_get_method_from_name(marshal, "GetDelegateForFunctionPointer", 2), NULL, args, &exc);
    if (exc || !invoker) return 0;

    ui_control = mono_gchandle_new(control, 0);
    ui_invoker = mono_gchandle_new(invoker, 0);
    begin_invoke = mono_class_get_method_from_name(control_class, "BeginInvoke", 1);
    return pthread_create(&poll_thread, NULL, poll_keyboard, NULL) == 0;
}

int SetWindowsHookEx(int idHook, HOOKPROC lpfn, void *hInstance, int threadId)
{
    (void)hInstance; (void)threadId;
    if (idHook != WH_KEYBOARD_LL || !lpfn) return 0;
    if (!begin_invoke) {
        void *dummy, *cookie = mono_threads_attach_coop(mono_get_root_domain(), &dummy);
        int started = start_polling();
        mono_threads_detach_coop(cookie, &dummy);
        if (!started) return 0;
    }
    pthread_mutex_lock(&lock);
    hook_proc = lpfn;
    pending_count = 0;
    pthread_mutex_unlock(&lock);
    return HOOK_HANDLE;
}

int UnhookWindowsHookEx(int idHook)
{
    if (idHook != HOOK_HANDLE || !hook_proc) return 0;
    pthread_mutex_lock(&lock);
    hook_proc = NULL;
    pthread_mutex_unlock(&lock);
    return 1;
}

int CallNextHookEx(int idHook, int nCode, int wParam, void *lParam)
{
    (void)idHook; (void)nCode; (void)wParam; (void)lParam;
    return 0;
}
