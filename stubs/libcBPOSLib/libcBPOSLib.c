/*
 * Stand-in for libcBPOSLib.so, the Ingenico BPOS driver library for Linux that IngenicoBPOS loads
 * through CBPOSClient / CBPOSLib_Delegate. Only the exports the server reaches, with the
 * signatures of the delegates in CBPOSLib_Delegate.cs (cdecl; "byte" is unsigned char, string
 * buffers are filled as NUL-terminated UTF-8, at most 255 bytes). Behind them is a simulated
 * terminal that computes its answers from the link it was opened on.
 *
 * Built by libcBPOSLib.targets (gcc -shared -fPIC), which POSServer.csproj imports; the .so lands
 * beside POSServer.dll and the tests, where DllLoadUtilsLinux finds it.
 *
 * Rules of the simulated terminal (from the inputs only):
 *   CommOpenTCP(ip, port)   opens when ip is a dotted IPv4 address and port a number 1..65535;
 *                           otherwise LastResult 1, LastErrorCode 2 (no connection with the terminal).
 *   CommOpen(port, baud)    opens for a device path "/dev/tty..." or a name "COM<n>" at a standard
 *                           baud rate; otherwise LastResult 1, LastErrorCode 1 (port cannot be opened).
 *   CommOpenAuto(baud)      finds the terminal on /dev/ttyUSB0.
 *   POSGetInfo()            needs an open link (else LastResult 1, LastErrorCode 2). The terminal
 *                           checks in with its host: a terminal on TCP port 4001..4099 is declined
 *                           with ResponseCode = port - 4000 (LastResult 1, LastErrorCode 4,
 *                           LastErrorDescription the host's text, e.g. 51 "Insufficient funds").
 *                           Otherwise LastResult 0 and TerminalID (8 digits), MerchantID (15 digits)
 *                           and TerminalInfo ("BPOS simulator; link <link>; sn <hex>") are derived
 *                           from the link text, "tcp <ip>:<port>" or "serial <port> <baud>".
 *   SetErrorLang(lang)      texts in English (0) or Ukrainian (1).
 *   useLogging(level, path) level > 0 appends one line per call to the file at path; 0 stops.
 *   InitializeBPOS / UninitializeBPOS are counted: the first resets the terminal, the last closes
 *                           the link and the log.
 * LastResult is 0 (done) or 1 (failed); commands run synchronously, so 2 (running) never shows.
 */
#include <arpa/inet.h>
#include <pthread.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>

#define TEXT_MAX 256
#define EXPORT __attribute__((visibility("default")))

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int initialized;
static unsigned char lang;
static FILE *logFile;

static int linkOpen;
static char linkText[TEXT_MAX];
static unsigned int linkTcpPort;

static unsigned char lastResult;
static unsigned char lastErrorCode;
static int responseCode;
static char lastErrorDescription[TEXT_MAX];
static int lastStatMsgCode;
static char lastStatMsgDescription[TEXT_MAX];
static char terminalId[TEXT_MAX];
static char merchantId[TEXT_MAX];
static char terminalInfo[TEXT_MAX];

static const char *tr(const char *en, const char *ua)
{
    return lang == 1 ? ua : en;
}

static void logLine(const char *format, ...)
{
    if (logFile == NULL)
        return;
    struct timeval now;
    gettimeofday(&now, NULL);
    struct tm local;
    localtime_r(&now.tv_sec, &local);
    char stamp[32];
    strftime(stamp, sizeof stamp, "%Y-%m-%d %H:%M:%S", &local);
    fprintf(logFile, "%s.%03ld ", stamp, (long)(now.tv_usec / 1000));
    va_list args;
    va_start(args, format);
    vfprintf(logFile, format, args);
    va_end(args);
    fputc('\n', logFile);
    fflush(logFile);
}

static void status(int code, const char *en, const char *ua)
{
    lastStatMsgCode = code;
    snprintf(lastStatMsgDescription, TEXT_MAX, "%s", tr(en, ua));
}

static int done(void)
{
    lastResult = 0;
    lastErrorCode = 0;
    responseCode = 0;
    lastErrorDescription[0] = '\0';
    return 0;
}

static int fail(unsigned char errorCode, int hostCode, const char *description)
{
    lastResult = 1;
    lastErrorCode = errorCode;
    responseCode = hostCode;
    snprintf(lastErrorDescription, TEXT_MAX, "%s", description);
    logLine("  error %u, response code %d: %s", errorCode, hostCode, description);
    return 1;
}

static void resetTerminal(void)
{
    linkOpen = 0;
    linkText[0] = '\0';
    linkTcpPort = 0;
    terminalId[0] = merchantId[0] = terminalInfo[0] = '\0';
    status(0, "", "");
    done();
}

static uint64_t fnv1a(const char *text)
{
    uint64_t hash = 1469598103934665603ULL;
    for (; *text; text++)
        hash = (hash ^ (unsigned char)*text) * 1099511628211ULL;
    return hash;
}

static int copyOut(char *buffer, const char *value)
{
    if (buffer == NULL)
        return 0;
    snprintf(buffer, TEXT_MAX, "%s", value);
    return (int)strlen(buffer);
}

static const char *hostText(int code)
{
    switch (code)
    {
    case 5: return tr("Do not honour", "Не обслуговувати");
    case 14: return tr("Invalid card number", "Невірний номер картки");
    case 51: return tr("Insufficient funds", "Недостатньо коштів");
    case 54: return tr("Expired card", "Термін дії картки минув");
    case 55: return tr("Incorrect PIN", "Невірний PIN");
    case 91: return tr("Issuer unavailable", "Емітент недоступний");
    default: return tr("Declined by host", "Відхилено хостом");
    }
}

static int standardBaud(unsigned int baud)
{
    static const unsigned int rates[] = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
    for (size_t i = 0; i < sizeof rates / sizeof rates[0]; i++)
        if (rates[i] == baud)
            return 1;
    return 0;
}

static int openSerial(const char *port, unsigned int baud)
{
    linkOpen = 0;
    status(1, "Opening the port", "Відкриття порту");
    int named = port != NULL && (strncmp(port, "/dev/tty", 8) == 0 ||
        (strncmp(port, "COM", 3) == 0 && port[3] >= '1' && port[3] <= '9' && strspn(port + 3, "0123456789") == strlen(port + 3)));
    if (!named || !standardBaud(baud))
    {
        char text[TEXT_MAX];
        snprintf(text, TEXT_MAX, "%s %s", tr("Cannot open port", "Не вдалося відкрити порт"), port != NULL ? port : "");
        return fail(1, 0, text);
    }
    snprintf(linkText, TEXT_MAX, "serial %s %u", port, baud);
    linkTcpPort = 0;
    linkOpen = 1;
    return done();
}

EXPORT int BPOSLib_InitializeBPOS(void)
{
    pthread_mutex_lock(&lock);
    if (initialized++ == 0)
        resetTerminal();
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int BPOSLib_UninitializeBPOS(void)
{
    pthread_mutex_lock(&lock);
    if (initialized > 0 && --initialized == 0)
    {
        resetTerminal();
        logLine("UninitializeBPOS");
        if (logFile != NULL)
            fclose(logFile);
        logFile = NULL;
    }
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int BPOSLib_SetErrorLang(unsigned char errorLanguage)
{
    pthread_mutex_lock(&lock);
    lang = errorLanguage;
    logLine("SetErrorLang(%u)", errorLanguage);
    pthread_mutex_unlock(&lock);
    return 0;
}

EXPORT int BPOSLib_useLogging(unsigned char loggingLevel, const char *filePath)
{
    pthread_mutex_lock(&lock);
    if (logFile != NULL)
        fclose(logFile);
    logFile = NULL;
    int result = 0;
    if (loggingLevel > 0 && filePath != NULL)
    {
        logFile = fopen(filePath, "a");
        result = logFile == NULL;
        logLine("useLogging(%u, %s)", loggingLevel, filePath);
    }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int BPOSLib_CommOpen(const char *port, unsigned int baudRate)
{
    pthread_mutex_lock(&lock);
    logLine("CommOpen(%s, %u)", port != NULL ? port : "", baudRate);
    int result = openSerial(port, baudRate);
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int BPOSLib_CommOpenAuto(unsigned int baudRate)
{
    pthread_mutex_lock(&lock);
    logLine("CommOpenAuto(%u)", baudRate);
    int result = openSerial("/dev/ttyUSB0", baudRate);
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int BPOSLib_CommOpenTCP(const char *ip, const char *port)
{
    pthread_mutex_lock(&lock);
    logLine("CommOpenTCP(%s, %s)", ip != NULL ? ip : "", port != NULL ? port : "");
    linkOpen = 0;
    status(1, "Connecting to the terminal", "З'єднання з терміналом");
    struct in_addr address;
    char *end = NULL;
    unsigned long number = port != NULL ? strtoul(port, &end, 10) : 0;
    int result;
    if (ip == NULL || inet_pton(AF_INET, ip, &address) != 1 || end == port || *end != '\0' || number < 1 || number > 65535)
        result = fail(2, 0, tr("No connection with the terminal", "Немає зв'язку з терміналом"));
    else
    {
        snprintf(linkText, TEXT_MAX, "tcp %s:%lu", ip, number);
        linkTcpPort = (unsigned int)number;
        linkOpen = 1;
        result = done();
    }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int BPOSLib_CommClose(void)
{
    pthread_mutex_lock(&lock);
    logLine("CommClose() %s", linkText);
    linkOpen = 0;
    status(0, "", "");
    int result = done();
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT int BPOSLib_POSGetInfo(void)
{
    pthread_mutex_lock(&lock);
    logLine("POSGetInfo() %s", linkOpen ? linkText : "-");
    terminalId[0] = merchantId[0] = terminalInfo[0] = '\0';
    int result;
    if (!linkOpen)
        result = fail(2, 0, tr("No connection with the terminal", "Немає зв'язку з терміналом"));
    else
    {
        status(3, "Connecting to the host", "З'єднання з хостом");
        if (linkTcpPort > 4000 && linkTcpPort < 4100)
        {
            int code = (int)linkTcpPort - 4000;
            result = fail(4, code, hostText(code));
        }
        else
        {
            uint64_t hash = fnv1a(linkText);
            snprintf(terminalId, TEXT_MAX, "%08llu", (unsigned long long)(hash % 100000000ULL));
            snprintf(merchantId, TEXT_MAX, "%015llu", (unsigned long long)((hash >> 8) % 1000000000000000ULL));
            snprintf(terminalInfo, TEXT_MAX, "BPOS simulator; link %s; sn %08llX", linkText, (unsigned long long)(hash >> 32));
            logLine("  terminal %s, merchant %s", terminalId, merchantId);
            result = done();
        }
        status(4, "Done", "Виконано");
    }
    pthread_mutex_unlock(&lock);
    return result;
}

EXPORT unsigned char BPOSLib_LastResult(void)
{
    pthread_mutex_lock(&lock);
    unsigned char value = lastResult;
    pthread_mutex_unlock(&lock);
    return value;
}

EXPORT unsigned char BPOSLib_LastErrorCode(void)
{
    pthread_mutex_lock(&lock);
    unsigned char value = lastErrorCode;
    pthread_mutex_unlock(&lock);
    return value;
}

EXPORT int BPOSLib_ResponseCode(void)
{
    pthread_mutex_lock(&lock);
    int value = responseCode;
    pthread_mutex_unlock(&lock);
    return value;
}

EXPORT int BPOSLib_LastStatMsgCode(void)
{
    pthread_mutex_lock(&lock);
    int value = lastStatMsgCode;
    pthread_mutex_unlock(&lock);
    return value;
}

static int readText(char *buffer, const char *value)
{
    pthread_mutex_lock(&lock);
    int length = copyOut(buffer, value);
    pthread_mutex_unlock(&lock);
    return length;
}

EXPORT int BPOSLib_LastErrorDescription(char *value) { return readText(value, lastErrorDescription); }
EXPORT int BPOSLib_LastStatMsgDescription(char *value) { return readText(value, lastStatMsgDescription); }
EXPORT int BPOSLib_TerminalID(char *value) { return readText(value, terminalId); }
EXPORT int BPOSLib_MerchantID(char *value) { return readText(value, merchantId); }
EXPORT int BPOSLib_TerminalInfo(char *value) { return readText(value, terminalInfo); }
