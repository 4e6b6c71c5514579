/*
 * macOS の代わり（stand-in）。Linux で動かすための小さな置き換えで、本物の macOS ではない。
 * ApplicationServices・CoreFoundation・Carbon のうち、このアプリが呼ぶものだけを持つ。
 * install が、この一つのライブラリを三つのフレームワークの場所に置く。
 *
 * プライバシーとセキュリティのスイッチは /tmp/macos-standin のファイル（あればオン）：
 *   accessibility     … アクセシビリティ
 *   input-monitoring  … 入力監視
 * システムの確認（要求）は、その名前を prompts.log に一行足し、スイッチの状態を答える。
 */
#include <stdbool.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define STANDIN_DIR "/tmp/macos-standin"

/* ---- CoreFoundation ---- */

enum { TypeBoolean = 21, TypeDictionary = 18, TypeString = 7 };

typedef struct { unsigned long type; long refs; } Object;     /* refs < 0 は解放しない定数 */
typedef struct { Object head; char *text; } String;
typedef struct { Object head; long count; const void **keys, **values; } Dictionary;     /* 中身は持ち主が保つ */
typedef struct { long version; const void *callbacks[5]; } DictionaryCallBacks;

static Object trueValue = { TypeBoolean, -1 };
const void *kCFBooleanTrue = &trueValue;
const DictionaryCallBacks kCFTypeDictionaryKeyCallBacks = { 0 }, kCFTypeDictionaryValueCallBacks = { 0 };

void CFRelease(const void *cf)
{
    Object *o = (Object *)cf;
    if (!o || o->refs < 0 || --o->refs > 0) return;
    if (o->type == TypeString) free(((String *)o)->text);
    if (o->type == TypeDictionary) { free(((Dictionary *)o)->keys); free(((Dictionary *)o)->values); }
    free(o);
}

unsigned long CFGetTypeID(const void *cf) { return ((const Object *)cf)->type; }
unsigned long CFStringGetTypeID(void) { return TypeString; }

const void *CFStringCreateWithCString(const void *allocator, const char *text, uint32_t encoding)
{
    String *s = malloc(sizeof *s);
    s->head = (Object){ TypeString, 1 };
    s->text = strdup(text);
    return s;
}

bool CFStringGetCString(const void *cf, char *buffer, long size, uint32_t encoding)
{
    const String *s = cf;
    size_t n = strlen(s->text) + 1;
    if ((long)n > size) return false;
    memcpy(buffer, s->text, n);
    return true;
}

const void *CFDictionaryCreate(const void *allocator, const void **keys, const void **values, long count,
    const DictionaryCallBacks *keyCallBacks, const DictionaryCallBacks *valueCallBacks)
{
    Dictionary *d = malloc(sizeof *d);
    d->head = (Object){ TypeDictionary, 1 };
    d->count = count;
    d->keys = malloc(sizeof(void *) * (count ? count : 1));
    d->values = malloc(sizeof(void *) * (count ? count : 1));
    memcpy(d->keys, keys, sizeof(void *) * count);
    memcpy(d->values, values, sizeof(void *) * count);
    return d;
}

/* ---- ApplicationServices（アクセシビリティと、入力の投稿・監視の許可） ---- */

static String promptKey = { { TypeString, -1 }, "AXTrustedCheckOptionPrompt" };
const void *kAXTrustedCheckOptionPrompt = &promptKey;

static bool SwitchOn(const char *name)
{
    char path[256];
    snprintf(path, sizeof path, STANDIN_DIR "/%s", name);
    return access(path, F_OK) == 0;
}

/* システムの確認ダイアログの代わり：記録して、スイッチの状態を答える */
static bool Prompt(const char *request, const char *name)
{
    mkdir(STANDIN_DIR, 0777);
    FILE *log = fopen(STANDIN_DIR "/prompts.log", "a");
    if (log) { fprintf(log, "%s\n", request); fclose(log); }
    return SwitchOn(name);
}

bool AXIsProcessTrusted(void) { return SwitchOn("accessibility"); }

bool AXIsProcessTrustedWithOptions(const void *options)
{
    const Dictionary *d = options;
    for (long i = 0; d && i < d->count; i++)
        if (d->keys[i] == kAXTrustedCheckOptionPrompt && d->values[i] == kCFBooleanTrue)
            return Prompt("AXIsProcessTrustedWithOptions", "accessibility");
    return SwitchOn("accessibility");
}

bool CGPreflightPostEventAccess(void) { return SwitchOn("accessibility"); }
bool CGRequestPostEventAccess(void) { return Prompt("CGRequestPostEventAccess", "accessibility"); }
bool CGPreflightListenEventAccess(void) { return SwitchOn("input-monitoring"); }
bool CGRequestListenEventAccess(void) { return Prompt("CGRequestListenEventAccess", "input-monitoring"); }

/* ---- Carbon（ホットキー） ---- */

enum
{
    KindPressed = 5, KindReleased = 6, OptionExclusive = 1,
    ParamDirectObject = 0x2D2D2D2D, TypeHotKeyId = 0x686B6964,                  /* '----' 'hkid' */
    EventNotHandled = -9874, ParameterNotFound = -9870, HotKeyExists = -9878, ParamErr = -50
};

typedef struct { uint32_t signature, id; } EventHotKeyID;
typedef struct { uint32_t eventClass, eventKind; } EventTypeSpec;
typedef int32_t (*EventHandlerUPP)(void *callRef, void *event, void *userData);
typedef struct { uint32_t kind; EventHotKeyID id; } Event;
typedef struct { bool used; uint32_t key, modifiers; EventHotKeyID id; } HotKey;

static HotKey hotKeys[64];
static EventHandlerUPP handler;
static void *handlerData;
static int applicationTarget;

void *GetApplicationEventTarget(void) { return &applicationTarget; }

int32_t InstallEventHandler(void *target, EventHandlerUPP proc, unsigned long count, const EventTypeSpec *types,
    void *userData, void **handlerRef)
{
    handler = proc;
    handlerData = userData;
    *handlerRef = &handler;
    return 0;
}

int32_t RegisterEventHotKey(uint32_t key, uint32_t modifiers, EventHotKeyID id, void *target, uint32_t options, void **hotKeyRef)
{
    HotKey *slot = NULL;
    *hotKeyRef = NULL;
    for (int i = 0; i < 64; i++)
    {
        if (!hotKeys[i].used) { if (!slot) slot = &hotKeys[i]; continue; }
        if ((options & OptionExclusive) && hotKeys[i].key == key && hotKeys[i].modifiers == modifiers) return HotKeyExists;
    }
    if (!slot) return ParamErr;
    *slot = (HotKey){ true, key, modifiers, id };
    *hotKeyRef = slot;
    return 0;
}

int32_t UnregisterEventHotKey(void *hotKeyRef)
{
    ((HotKey *)hotKeyRef)->used = false;
    return 0;
}

uint32_t GetEventKind(void *event) { return ((Event *)event)->kind; }

int32_t GetEventParameter(void *event, uint32_t name, uint32_t desiredType, uint32_t *actualType, unsigned long bufferSize,
    unsigned long *actualSize, void *data)
{
    if (name != ParamDirectObject || desiredType != TypeHotKeyId) return ParameterNotFound;
    memcpy(data, &((Event *)event)->id, sizeof(EventHotKeyID));
    return 0;
}

/* システムの役：Mac のキーコードと Carbon の修飾キーが押された（離された）ときに、
   そのホットキーのイベントをハンドラに渡す。登録が無ければ何もしない */
int32_t StandinHotKeyEvent(uint32_t key, uint32_t modifiers, bool pressed)
{
    for (int i = 0; i < 64; i++)
        if (hotKeys[i].used && hotKeys[i].key == key && hotKeys[i].modifiers == modifiers && handler)
        {
            Event event = { pressed ? KindPressed : KindReleased, hotKeys[i].id };
            return handler(NULL, &event, handlerData);
        }
    return EventNotHandled;
}
