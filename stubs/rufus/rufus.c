/*
 * Stand-in for the native USB formatting engine "rufus" that RentaZo's RufusHelper calls
 * through P/Invoke. No real drive is touched: each folder under the folder named by the
 * environment variable RUFUS_ROOT is a removable drive. A folder "E_MYSTICK" is drive E:
 * labelled MYSTICK ("E" alone gets the label "USB"). Formatting empties the folder; a
 * watcher thread reports folders that appear or vanish.
 *
 * Build: gcc -shared -fPIC -o librufus.so rufus.c -lpthread
 * Windows: x86_64-w64-mingw32-gcc -shared -static -o rufus.dll rufus.c -lpthread
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <dirent.h>
#include <ftw.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define MAX_DRIVES 26
#define NAME_LEN 256

/* Error ids reported with on_format_error. */
#define ERR_UNSUPPORTED_FS 1
#define ERR_NOT_EMPTIED 2

typedef void (*device_list_cb)(const char *name, const char *label, int index);
typedef void (*notify_cb)(void);
typedef void (*volume_cb)(const char *volume);
typedef void (*format_error_cb)(const char *msg, int id);

static device_list_cb on_device_list;
static notify_cb on_get_device_finish;
static notify_cb on_device_changed;
static volume_cb on_device_removed;
static volume_cb on_format_done;
static format_error_cb on_format_error;

static pthread_t watcher;
static int watching;

static const char *root(void)
{
    const char *dir = getenv("RUFUS_ROOT");
    return dir ? dir : ".";
}

static int by_name(const void *a, const void *b)
{
    return strcmp((const char *)a, (const char *)b);
}

/* The drive folders under the root, sorted by name; their position is the drive's index. */
static int list_drives(char names[MAX_DRIVES][NAME_LEN])
{
    int count = 0;
    DIR *dir = opendir(root());
    struct dirent *entry;
    if (!dir)
        return 0;
    while ((entry = readdir(dir)) != NULL && count < MAX_DRIVES) {
        char path[2 * NAME_LEN + 2];
        struct stat st;
        if (entry->d_name[0] == '.' || !isalpha((unsigned char)entry->d_name[0]))
            continue;
        snprintf(path, sizeof path, "%s/%s", root(), entry->d_name);
        if (stat(path, &st) == 0 && S_ISDIR(st.st_mode))
            snprintf(names[count++], NAME_LEN, "%s", entry->d_name);
    }
    closedir(dir);
    qsort(names, count, NAME_LEN, by_name);
    return count;
}

static void letter_of(const char *folder, char volume[2])
{
    volume[0] = (char)toupper((unsigned char)folder[0]);
    volume[1] = '\0';
}

static const char *label_of(const char *folder)
{
    const char *label = strchr(folder, '_');
    return label && label[1] ? label + 1 : "USB";
}

void rufus_get_devices(void)
{
    char names[MAX_DRIVES][NAME_LEN];
    int count = list_drives(names);
    for (int i = 0; i < count; i++) {
        char volume[2], name[NAME_LEN + 8];
        letter_of(names[i], volume);
        snprintf(name, sizeof name, "%s (%s:)", label_of(names[i]), volume);
        on_device_list(name, label_of(names[i]), i);
    }
    on_get_device_finish();
}

static int remove_entry(const char *path, const struct stat *st, int flag, struct FTW *ftw)
{
    (void)st;
    return ftw->level == 0 ? 0 : flag == FTW_DP ? rmdir(path) : remove(path);
}

/* Returns 0 when no drive has that index, else 1 with the result reported by callback. */
int rufus_format(int index, int type)
{
    char names[MAX_DRIVES][NAME_LEN], path[2 * NAME_LEN + 2], volume[2];
    int count = list_drives(names);
    if (index < 0 || index >= count)
        return 0;
    letter_of(names[index], volume);
    if (type != 1 && type != 4) {
        on_format_error("unsupported file system", ERR_UNSUPPORTED_FS);
        return 1;
    }
    snprintf(path, sizeof path, "%s/%s", root(), names[index]);
    if (nftw(path, remove_entry, 16, FTW_DEPTH | FTW_PHYS) != 0) {
        on_format_error("could not empty the drive", ERR_NOT_EMPTIED);
        return 1;
    }
    on_format_done(volume);
    return 1;
}

static int contains(char names[MAX_DRIVES][NAME_LEN], int count, const char *name)
{
    for (int i = 0; i < count; i++)
        if (strcmp(names[i], name) == 0)
            return 1;
    return 0;
}

static void *watch(void *arg)
{
    char before[MAX_DRIVES][NAME_LEN], now[MAX_DRIVES][NAME_LEN];
    int count = list_drives(before);
    (void)arg;
    for (;;) {
        usleep(300 * 1000);
        int count_now = list_drives(now);
        int changed = count_now != count;
        for (int i = 0; i < count; i++) {
            if (!contains(now, count_now, before[i])) {
                char volume[2];
                letter_of(before[i], volume);
                on_device_removed(volume);
                changed = 1;
            }
        }
        if (changed)
            on_device_changed();
        memcpy(before, now, sizeof now);
        count = count_now;
    }
    return NULL;
}

void rufus_init(device_list_cb device_list, notify_cb get_device_finish, notify_cb device_changed,
                volume_cb device_removed, volume_cb format_done, format_error_cb format_error)
{
    on_device_list = device_list;
    on_get_device_finish = get_device_finish;
    on_device_changed = device_changed;
    on_device_removed = device_removed;
    on_format_done = format_done;
    on_format_error = format_error;
    if (!watching && pthread_create(&watcher, NULL, watch, NULL) == 0) {
        pthread_detach(watcher);
        watching = 1;
    }
}
