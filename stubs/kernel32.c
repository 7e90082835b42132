/*
 * Stand-in for Windows' kernel32, built as libkernel32.so beside Setup.exe when not on Windows,
 * so that Mono's DllImport("kernel32") binds. It holds only the four functions Setup calls.
 * Strings are UTF-16, as Mono marshals CharSet.Unicode; INI files are read as UTF-8.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef uint16_t wchar16;

#define LINE_MAX_CHARS 4096

static size_t length16(const wchar16 *s)
{
    size_t n = 0;
    while (s[n] != 0)
    {
        n++;
    }
    return n;
}

/* Decodes UTF-8 into UTF-16; returns the count of characters written, not counting the end. */
static size_t decode_utf8(const unsigned char *in, wchar16 *out, size_t max)
{
    size_t n = 0;
    while (*in != 0 && n + 2 < max)
    {
        uint32_t c = *in++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c = extra == 3 ? c & 0x07 : extra == 2 ? c & 0x0F : extra == 1 ? c & 0x1F : c;
        while (extra-- > 0 && (*in & 0xC0) == 0x80)
        {
            c = (c << 6) | (*in++ & 0x3F);
        }
        if (c >= 0x10000)
        {
            c -= 0x10000;
            out[n++] = (wchar16)(0xD800 + (c >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        out[n++] = (wchar16)c;
    }
    out[n] = 0;
    return n;
}

/* Encodes a UTF-16 path as UTF-8 for fopen; the caller frees it. */
static char *encode_utf8(const wchar16 *in)
{
    char *out = malloc(length16(in) * 3 + 1);
    char *p = out;
    for (; *in != 0; in++)
    {
        uint32_t c = *in;
        if (c >= 0xD800 && c < 0xDC00 && in[1] >= 0xDC00 && in[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++in - 0xDC00);
            *p++ = (char)(0xF0 | (c >> 18));
            *p++ = (char)(0x80 | ((c >> 12) & 0x3F));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
        }
        else if (c >= 0x800)
        {
            *p++ = (char)(0xE0 | (c >> 12));
            *p++ = (char)(0x80 | ((c >> 6) & 0x3F));
        }
        else if (c >= 0x80)
        {
            *p++ = (char)(0xC0 | (c >> 6));
        }
        *p++ = (char)(c >= 0x80 ? 0x80 | (c & 0x3F) : c);
    }
    *p = 0;
    return out;
}

static int is_space16(wchar16 c)
{
    return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == 0xFEFF;
}

/* Trims the span [*start, *end) of white space. */
static void trim16(const wchar16 **start, const wchar16 **end)
{
    while (*start < *end && is_space16(**start))
    {
        (*start)++;
    }
    while (*end > *start && is_space16((*end)[-1]))
    {
        (*end)--;
    }
}

static wchar16 fold16(wchar16 c)
{
    return c >= 'A' && c <= 'Z' ? (wchar16)(c + 32) : c;
}

/* Compares the span [start, end) with name, ignoring case. */
static int equals16(const wchar16 *start, const wchar16 *end, const wchar16 *name)
{
    for (; start < end; start++, name++)
    {
        if (*name == 0 || fold16(*start) != fold16(*name))
        {
            return 0;
        }
    }
    return *name == 0;
}

/*
 * Finds Key in Section of the file and copies its trimmed value into value (max characters with
 * the end). Returns 1 when found, 0 when the file, section or key is missing.
 */
static int find_value(const wchar16 *section, const wchar16 *key, const wchar16 *path, wchar16 *value, size_t max)
{
    char *name = encode_utf8(path);
    FILE *file = fopen(name, "rb");
    free(name);
    if (file == NULL)
    {
        return 0;
    }

    char raw[LINE_MAX_CHARS];
    wchar16 line[LINE_MAX_CHARS];
    int inSection = 0;
    int found = 0;
    while (!found && fgets(raw, sizeof raw, file) != NULL)
    {
        const wchar16 *start = line;
        const wchar16 *end = line + decode_utf8((const unsigned char *)raw, line, LINE_MAX_CHARS);
        trim16(&start, &end);
        if (start < end && *start == '[')
        {
            const wchar16 *close = start;
            while (close < end && *close != ']')
            {
                close++;
            }
            start++;
            trim16(&start, &close);
            inSection = equals16(start, close, section);
            continue;
        }

        const wchar16 *equal = start;
        while (equal < end && *equal != '=')
        {
            equal++;
        }
        if (!inSection || equal == end)
        {
            continue;
        }
        const wchar16 *keyEnd = equal;
        trim16(&start, &keyEnd);
        if (equals16(start, keyEnd, key))
        {
            start = equal + 1;
            trim16(&start, &end);
            size_t n = (size_t)(end - start) < max ? (size_t)(end - start) : max - 1;
            memcpy(value, start, n * sizeof(wchar16));
            value[n] = 0;
            found = 1;
        }
    }
    fclose(file);
    return found;
}

int GetPrivateProfileString(const wchar16 *Section, const wchar16 *Key, const wchar16 *Default, wchar16 *RetVal, int Size, const wchar16 *FilePath)
{
    static const wchar16 empty[1] = { 0 };
    wchar16 value[LINE_MAX_CHARS];
    if (Size <= 0)
    {
        return 0;
    }
    const wchar16 *source = find_value(Section, Key, FilePath, value, LINE_MAX_CHARS) ? value : Default != NULL ? Default : empty;

    size_t count = length16(source);
    if (count > (size_t)Size - 1)
    {
        count = (size_t)Size - 1;
    }
    memcpy(RetVal, source, count * sizeof(wchar16));
    RetVal[count] = 0;
    return (int)count;
}

int GetPrivateProfileInt(const wchar16 *Section, const wchar16 *Key, int Default, const wchar16 *FilePath)
{
    wchar16 value[LINE_MAX_CHARS];
    if (!find_value(Section, Key, FilePath, value, LINE_MAX_CHARS))
    {
        return Default;
    }

    const wchar16 *p = value;
    int negative = *p == '-';
    if (*p == '-' || *p == '+')
    {
        p++;
    }
    if (*p < '0' || *p > '9')
    {
        return Default;
    }
    long result = 0;
    for (; *p >= '0' && *p <= '9'; p++)
    {
        result = result * 10 + (*p - '0');
    }
    return (int)(negative ? -result : result);
}

/* This machine has no file-system redirection to switch: both calls report success. */
int Wow64DisableWow64FsRedirection(void **OldValue)
{
    *OldValue = NULL;
    return 1;
}

int Wow64RevertWow64FsRedirection(void *OldValue)
{
    (void)OldValue;
    return 1;
}
