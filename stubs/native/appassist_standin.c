/* Stand-in for the Windows session API (WTSAPI32, ADVAPI32, KERNEL32) and the spooler's raw calls (winspool.drv),
 * reached from Mono through dllmap.config. One active session for the current user; a process is started under mono
 * and reaped when it ends. A raw document goes unchanged to the CUPS queue of that name (lp -d <printer> -o raw). */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

typedef struct { uint32_t SessionID; char *pWinStationName; int State; } WTS_SESSION_INFO;
typedef struct { void *hProcess; void *hThread; int32_t dwProcessId; int32_t dwThreadId; } PROCESS_INFORMATION;
typedef struct { char *pDocName; char *pOutputFile; char *pDatatype; } DOC_INFO_1;
typedef struct { char *name; FILE *document; char path[64]; } PRINTER;

int WTSEnumerateSessions(void *server, uint32_t reserved, uint32_t version, WTS_SESSION_INFO **sessions, uint32_t *count)
{
    *sessions = calloc(1, sizeof(WTS_SESSION_INFO));
    (*sessions)->SessionID = (uint32_t)getuid();
    (*sessions)->pWinStationName = "Console";
    *count = 1;
    return 1;
}

void WTSFreeMemory(void *memory) { free(memory); }

int WTSQueryUserToken(uint32_t sessionId, void **token)
{
    *token = (void *)(intptr_t)(sessionId + 1);
    return 1;
}

int CloseHandle(void *handle) { return 1; }

static void *reap(void *pid)
{
    waitpid((pid_t)(intptr_t)pid, NULL, 0);
    return NULL;
}

/* Runs argv[0] from PATH; without a reaper thread it waits and returns the exit status, else the child's pid. */
static pid_t run(char **argv, int reapLater)
{
    int status = -1;
    pid_t pid = fork();
    if (pid == 0) {
        execvp(argv[0], argv);
        _exit(127);
    }
    if (pid < 0 || reapLater)
        return pid;
    waitpid(pid, &status, 0);
    return WIFEXITED(status) ? WEXITSTATUS(status) : -1;
}

int CreateProcessAsUser(void *token, const char *applicationName, const char *commandLine, void *processAttributes,
    void *threadAttributes, int inheritHandles, uint32_t creationFlags, const char *environment, const char *currentDirectory,
    void *startupInfo, PROCESS_INFORMATION *processInformation)
{
    char *args = strdup(commandLine ? commandLine : ""), *argv[64] = { "mono", (char *)applicationName };
    int argc = 2;
    /* As on Windows, the command line's first token is the program's own name: quoted, or up to the first blank. */
    char *rest = *args == '"' ? strchr(args + 1, '"') : args + strcspn(args, " \t");
    for (char *arg = strtok(rest ? rest + (*rest == '"') : "", " \t"); arg && argc < 63; arg = strtok(NULL, " \t"))
        argv[argc++] = arg;
    argv[argc] = NULL;

    pthread_t reaper;
    pid_t pid = run(argv, 1);
    free(args);
    if (pid < 0 || pthread_create(&reaper, NULL, reap, (void *)(intptr_t)pid) != 0)
        return 0;
    pthread_detach(reaper);
    memset(processInformation, 0, sizeof(*processInformation));
    processInformation->dwProcessId = pid;
    return 1;
}

int OpenPrinter(const char *printerName, PRINTER **printer, void *defaults)
{
    char *argv[] = { "lpstat", "-p", (char *)printerName, NULL };
    if (!printerName || run(argv, 0) != 0)
        return 0;
    *printer = calloc(1, sizeof(PRINTER));
    (*printer)->name = strdup(printerName);
    return 1;
}

int StartDocPrinter(PRINTER *printer, int level, DOC_INFO_1 *docInfo)
{
    strcpy(printer->path, "/tmp/appassist_rawXXXXXX");
    int fd = mkstemp(printer->path);
    printer->document = fd < 0 ? NULL : fdopen(fd, "wb");
    return printer->document ? 1 : 0;
}

int StartPagePrinter(PRINTER *printer) { return printer->document != NULL; }

int WritePrinter(PRINTER *printer, const void *bytes, int count, int *written)
{
    *written = printer->document ? (int)fwrite(bytes, 1, count, printer->document) : 0;
    return *written == count;
}

int EndPagePrinter(PRINTER *printer) { return printer->document != NULL; }

int EndDocPrinter(PRINTER *printer)
{
    if (!printer->document)
        return 0;
    fclose(printer->document);
    printer->document = NULL;
    char *argv[] = { "lp", "-d", printer->name, "-o", "raw", printer->path, NULL };
    int status = run(argv, 0);
    unlink(printer->path);
    return status == 0;
}

int ClosePrinter(PRINTER *printer)
{
    if (printer->document)
        fclose(printer->document);
    free(printer->name);
    free(printer);
    return 1;
}
