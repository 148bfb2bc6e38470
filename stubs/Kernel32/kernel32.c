/*
 * Stand-in for the Win32 console-control API of Kernel32 (SetConsoleCtrlHandler), so that the
 * console server (CyneBexConsole) gets its close event on Linux. Built as libKernel32.so
 * beside CyneBex.exe, where Mono finds it for [DllImport("Kernel32")].
 *
 * SIGINT calls the handler with CTRL_C_EVENT and SIGTERM with CTRL_CLOSE_EVENT. The signal
 * handler only writes the event to a pipe; a thread of its own reads it and calls the handler.
 * As on Windows, the process ends as soon as the handler returns from a close event.
 */
#include <pthread.h>
#include <signal.h>
#include <string.h>
#include <unistd.h>

#define CTRL_C_EVENT     0
#define CTRL_CLOSE_EVENT 2

typedef int (*HandlerRoutine)(int ctrlType);

static HandlerRoutine handler_routine;
static int event_pipe[2];
static int started;

static void on_signal(int signal_number)
{
    char event = (signal_number == SIGINT) ? CTRL_C_EVENT : CTRL_CLOSE_EVENT;
    (void)write(event_pipe[1], &event, 1);
}

static void *dispatch_events(void *unused)
{
    char event;
    while (read(event_pipe[0], &event, 1) == 1) {
        HandlerRoutine routine = handler_routine;
        if (routine != NULL)
            routine(event);
        if (event == CTRL_CLOSE_EVENT)
            _exit(0);
    }
    return NULL;
}

int SetConsoleCtrlHandler(HandlerRoutine routine, int add)
{
    struct sigaction action;
    pthread_t thread;

    handler_routine = add ? routine : NULL;
    if (started)
        return 1;

    if (pipe(event_pipe) != 0 || pthread_create(&thread, NULL, dispatch_events, NULL) != 0)
        return 0;
    pthread_detach(thread);

    memset(&action, 0, sizeof(action));
    action.sa_handler = on_signal;
    sigemptyset(&action.sa_mask);
    sigaction(SIGINT, &action, NULL);
    sigaction(SIGTERM, &action, NULL);
    started = 1;
    return 1;
}
