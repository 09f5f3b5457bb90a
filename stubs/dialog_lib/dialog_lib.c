/*
 * Stand-in for the native dialog_lib.dll, which can't be had here. It exports the four functions
 * that cer_dialog's Log class imports: LogInit opens a log file for appending, and LogInfo,
 * LogWarn and LogError each append one line "YYYY-MM-DD HH:MM:SS LEVEL message" in UTF-8.
 * Strings arrive as UTF-16, as CharSet.Unicode passes them on every OS.
 */
#include <stdio.h>
#include <stdlib.h>
#include <time.h>

#ifdef _WIN32
#define DIALOG_EXPORT __declspec(dllexport)
#else
#define DIALOG_EXPORT __attribute__((visibility("default")))
#endif

typedef unsigned short utf16;

static FILE* m_logFile = NULL;

/* Returns the UTF-16 text as a new UTF-8 string, which the caller frees. A unit takes at most
 * three bytes, and a surrogate pair four. */
static char* ToUtf8( const utf16* text )
{
    size_t length = 0;
    char* result;
    char* out;
    while (text[length])
    {
        length++;
    }
    result = out = (char*)malloc(3 * length + 1);
    if (result == NULL)
    {
        return NULL;
    }
    while (*text)
    {
        unsigned long c = *text++;
        if (c >= 0xD800 && c < 0xDC00 && *text >= 0xDC00 && *text < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*text++ - 0xDC00);
        }
        if (c < 0x80)
        {
            *out++ = (char)c;
        }
        else if (c < 0x800)
        {
            *out++ = (char)(0xC0 | (c >> 6));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else if (c < 0x10000)
        {
            *out++ = (char)(0xE0 | (c >> 12));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
        else
        {
            *out++ = (char)(0xF0 | (c >> 18));
            *out++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *out++ = (char)(0x80 | ((c >> 6) & 0x3F));
            *out++ = (char)(0x80 | (c & 0x3F));
        }
    }
    *out = '\0';
    return result;
}

/* Appends one line, or drops it when no log file is open. */
static void WriteLine( const char* level, const utf16* msg )
{
    char stamp[32];
    char* text;
    time_t now = time(NULL);
    if (m_logFile == NULL || msg == NULL || (text = ToUtf8(msg)) == NULL)
    {
        return;
    }
    strftime(stamp, sizeof(stamp), "%Y-%m-%d %H:%M:%S", localtime(&now));
    fprintf(m_logFile, "%s %s %s\n", stamp, level, text);
    fflush(m_logFile);
    free(text);
}

DIALOG_EXPORT void LogInit( const utf16* logFilePath )
{
    if (m_logFile != NULL)
    {
        fclose(m_logFile);
        m_logFile = NULL;
    }
#ifdef _WIN32
    m_logFile = _wfopen((const wchar_t*)logFilePath, L"ab");
#else
    char* path = ToUtf8(logFilePath);
    if (path != NULL)
    {
        m_logFile = fopen(path, "ab");
        free(path);
    }
#endif
}

DIALOG_EXPORT void LogInfo( const utf16* msg )
{
    WriteLine("INFO", msg);
}

DIALOG_EXPORT void LogWarn( const utf16* msg )
{
    WriteLine("WARN", msg);
}

DIALOG_EXPORT void LogError( const utf16* msg )
{
    WriteLine("ERROR", msg);
}
