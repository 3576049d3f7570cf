/*
 * Stand-in for SQLite.Interop.dll, the native part of System.Data.SQLite 1.0.115.5, on Linux machines for which
 * that package ships none (linux-arm64). Built by the library project with gcc against the machine's libsqlite3.
 *
 * System.Data.SQLite.dll binds its native calls by hashed names (entrypoints.h). The plain sqlite3_* ones jump
 * straight to libsqlite3; the *_interop ones, which return lengths beside pointers or wrap a call, are written
 * below. Each opened connection also gets the SQL functions that the EF6 provider's SQL calls:
 * last_rows_affected() and charindex().
 */
#include <string.h>
#include <sqlite3.h>

#if defined(__aarch64__)
#define SI_JUMP(target) "b " #target
#elif defined(__x86_64__)
#define SI_JUMP(target) "jmp " #target "@PLT"
#else
#error "SQLite.Interop stand-in: unsupported processor"
#endif

#define SI_ENTRY(hash, target) __asm__(".text\n.globl " #hash "\n.type " #hash ", %function\n" #hash ":\n\t" \
    SI_JUMP(target) "\n.size " #hash ", .-" #hash "\n");

/* last_rows_affected(): the rows that the connection's last INSERT, UPDATE or DELETE changed. */
static void last_rows_affected(sqlite3_context *context, int argc, sqlite3_value **argv)
{
    sqlite3_result_int(context, sqlite3_changes(sqlite3_context_db_handle(context)));
}

/* charindex(needle, haystack [, start]): 1-based character position of needle in haystack from start, 0 if absent. */
static void charindex(sqlite3_context *context, int argc, sqlite3_value **argv)
{
    const unsigned char *needle = sqlite3_value_text(argv[0]);
    const unsigned char *haystack = sqlite3_value_text(argv[1]);
    int start = argc > 2 ? sqlite3_value_int(argv[2]) : 1;
    int position = 0;
    size_t needle_length;
    const unsigned char *p;

    if (needle == NULL || haystack == NULL)
    {
        sqlite3_result_null(context);
        return;
    }
    needle_length = strlen((const char *)needle);
    for (p = haystack; *p; p++)
    {
        if ((*p & 0xC0) == 0x80)
            continue;
        position++;
        if (position >= start && strncmp((const char *)p, (const char *)needle, needle_length) == 0)
        {
            sqlite3_result_int(context, position);
            return;
        }
    }
    sqlite3_result_int(context, 0);
}

static const char *with_length(const void *text, int *len)
{
    *len = text ? (int)strlen(text) : 0;
    return text;
}

int sqlite3_open_interop(const char *filename, const char *vfs, int flags, int extFuncs, sqlite3 **db)
{
    int rc = sqlite3_open_v2(filename, db, flags, vfs);
    if (rc == SQLITE_OK)
    {
        sqlite3_create_function(*db, "last_rows_affected", 0, SQLITE_UTF8, NULL, last_rows_affected, NULL, NULL);
        sqlite3_create_function(*db, "charindex", 2, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL, charindex, NULL, NULL);
        sqlite3_create_function(*db, "charindex", 3, SQLITE_UTF8 | SQLITE_DETERMINISTIC, NULL, charindex, NULL, NULL);
    }
    return rc;
}

int sqlite3_close_interop(sqlite3 *db)
{
    return sqlite3_close_v2(db);
}

int sqlite3_prepare_interop(sqlite3 *db, const char *sql, int nBytes, sqlite3_stmt **stmt, const char **remain, int *nRemain)
{
    int rc = sqlite3_prepare_v2(db, sql, nBytes, stmt, remain);
    *nRemain = *remain ? nBytes - (int)(*remain - sql) : 0;
    return rc;
}

int sqlite3_finalize_interop(sqlite3_stmt *stmt)
{
    return sqlite3_finalize(stmt);
}

int sqlite3_reset_interop(sqlite3_stmt *stmt)
{
    return sqlite3_reset(stmt);
}

int sqlite3_changes_interop(sqlite3 *db)
{
    return sqlite3_changes(db);
}

const char *sqlite3_errmsg_interop(sqlite3 *db, int *len)
{
    return with_length(sqlite3_errmsg(db), len);
}

const char *sqlite3_column_name_interop(sqlite3_stmt *stmt, int index, int *len)
{
    return with_length(sqlite3_column_name(stmt, index), len);
}

const char *sqlite3_column_decltype_interop(sqlite3_stmt *stmt, int index, int *len)
{
    return with_length(sqlite3_column_decltype(stmt, index), len);
}

const char *sqlite3_column_text_interop(sqlite3_stmt *stmt, int index, int *len)
{
    const unsigned char *text = sqlite3_column_text(stmt, index);
    *len = sqlite3_column_bytes(stmt, index);
    return (const char *)text;
}

const char *sqlite3_bind_parameter_name_interop(sqlite3_stmt *stmt, int index, int *len)
{
    return with_length(sqlite3_bind_parameter_name(stmt, index), len);
}

const char *interop_libversion(void)
{
    return sqlite3_libversion();
}

#include "entrypoints.h"
