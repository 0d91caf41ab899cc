/*
 * Stand-in for the Windows DLLs that Alvaza imports: Kernel32 (file calls, VirtualAlloc,
 * VirtualFree), Netapi32 (shares) and mpr (network connections). Windows is the host that these
 * machines lack, so this library does the same work with POSIX calls. Alvaza.dll.config maps
 * kernel32.dll, netapi32.dll and mpr.dll to it. Only the functions that Alvaza calls are here.
 * The shares live in a table in the process, which the mpr part reads, so a share made through
 * NetShareAdd can be connected to through WNetAddConnection2.
 */
#define _GNU_SOURCE
#include <errno.h>
#include <fcntl.h>
#include <iconv.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/stat.h>
#include <unistd.h>

typedef uint32_t DWORD;
typedef int BOOL;
typedef uint16_t WCHAR;

/* ---- Kernel32 ---------------------------------------------------------------------------- */

#define GENERIC_READ 0x80000000u
#define GENERIC_WRITE 0x40000000u
#define FILE_FLAG_NO_BUFFERING 0x20000000u
#define INVALID_HANDLE_VALUE ((intptr_t)-1)
#define INVALID_SET_FILE_POINTER 0xFFFFFFFFu
#define MEM_RELEASE 0x8000u

static __thread DWORD last_error;

/* Keeps errno as the Win32 error code that GetLastError returns; returns FALSE. */
static BOOL fail(void)
{
	switch (errno) {
	case ENOENT: last_error = 2; break;                      /* ERROR_FILE_NOT_FOUND */
	case ENOTDIR: last_error = 3; break;                     /* ERROR_PATH_NOT_FOUND */
	case EACCES: case EPERM: case EROFS: last_error = 5; break; /* ERROR_ACCESS_DENIED */
	case EBADF: last_error = 6; break;                       /* ERROR_INVALID_HANDLE */
	case EEXIST: last_error = 80; break;                     /* ERROR_FILE_EXISTS */
	case ENOSPC: last_error = 112; break;                    /* ERROR_DISK_FULL */
	default: last_error = 87; break;                         /* ERROR_INVALID_PARAMETER */
	}
	return 0;
}

DWORD GetLastError(void)
{
	return last_error;
}

/* POSIX has no share modes, so the share mode is not enforced. */
intptr_t CreateFile(const char *name, DWORD access, DWORD share, void *security, DWORD disposition,
	DWORD flags, void *template_file)
{
	/* CREATE_NEW, CREATE_ALWAYS, OPEN_EXISTING, OPEN_ALWAYS, TRUNCATE_EXISTING */
	static const int create[] = { 0, O_CREAT | O_EXCL, O_CREAT | O_TRUNC, 0, O_CREAT, O_TRUNC };
	int mode = !(access & GENERIC_WRITE) ? O_RDONLY : (access & GENERIC_READ) ? O_RDWR : O_WRONLY;
	int fd;

	if (disposition < 1 || disposition > 5) {
		last_error = 87;
		return INVALID_HANDLE_VALUE;
	}
	mode |= create[disposition] | O_CLOEXEC;
	if (flags & FILE_FLAG_NO_BUFFERING)
		mode |= O_DIRECT;
	fd = open(name, mode, 0666);
	if (fd < 0) {
		fail();
		return INVALID_HANDLE_VALUE;
	}
	return fd;
}

BOOL ReadFile(intptr_t file, void *buffer, DWORD count, DWORD *done, void *overlapped)
{
	ssize_t n = read((int)file, buffer, count);

	*done = n < 0 ? 0 : (DWORD)n;
	return n < 0 ? fail() : 1;
}

BOOL WriteFile(intptr_t file, const void *buffer, DWORD count, DWORD *done, void *overlapped)
{
	ssize_t n = write((int)file, buffer, count);

	*done = n < 0 ? 0 : (DWORD)n;
	return n < 0 ? fail() : 1;
}

/* FILE_BEGIN, FILE_CURRENT and FILE_END are SEEK_SET, SEEK_CUR and SEEK_END. */
DWORD SetFilePointer(intptr_t file, int32_t low, int32_t *high, DWORD method)
{
	off_t distance = high ? (off_t)((uint64_t)(uint32_t)*high << 32 | (uint32_t)low) : low;
	off_t position = lseek((int)file, distance, (int)method);

	if (position < 0) {
		fail();
		return INVALID_SET_FILE_POINTER;
	}
	if (high)
		*high = (int32_t)(position >> 32);
	return (DWORD)position;
}

DWORD GetFileSize(intptr_t file, DWORD *high)
{
	struct stat st;

	if (fstat((int)file, &st) < 0) {
		fail();
		return 0xFFFFFFFFu;
	}
	if (high)
		*high = (DWORD)((uint64_t)st.st_size >> 32);
	return (DWORD)st.st_size;
}

/* Cuts the file, or lengthens it, at the current position. */
BOOL SetEndOfFile(intptr_t file)
{
	off_t position = lseek((int)file, 0, SEEK_CUR);

	return position < 0 || ftruncate((int)file, position) < 0 ? fail() : 1;
}

BOOL CloseHandle(intptr_t file)
{
	return close((int)file) < 0 ? fail() : 1;
}

void *VirtualAlloc(void *address, size_t size, DWORD type, DWORD protect)
{
	void *memory;

	if (posix_memalign(&memory, (size_t)sysconf(_SC_PAGESIZE), size) != 0) {
		last_error = 8; /* ERROR_NOT_ENOUGH_MEMORY */
		return NULL;
	}
	return memset(memory, 0, size);
}

BOOL VirtualFree(void *address, size_t size, DWORD type)
{
	if (type != MEM_RELEASE) {
		last_error = 87;
		return 0;
	}
	free(address);
	return 1;
}

/* ---- Netapi32: this machine's shares ------------------------------------------------------ */

#define ERROR_BAD_NETPATH 53
#define ERROR_BAD_NET_NAME 67
#define ERROR_INVALID_LEVEL 124
#define ERROR_SESSION_CREDENTIAL_CONFLICT 1219
#define NERR_UnknownDevDir 2116
#define NERR_DuplicateShare 2118
#define ERROR_NOT_CONNECTED 2250
#define NERR_NetNameNotFound 2310

typedef struct {
	WCHAR *netname;
	DWORD type;
	WCHAR *remark;
	DWORD permissions;
	DWORD max_uses;
	DWORD current_uses;
	WCHAR *path;
	WCHAR *passwd;
	DWORD reserved;
	void *security_descriptor;
} SHARE_INFO_502;

struct share {
	SHARE_INFO_502 info;
	char *name;
	struct share *next;
};

static struct share *shares;

/* The UTF-8 text of a UTF-16 string, which the caller frees. */
static char *utf8(const WCHAR *text)
{
	size_t in = 0, out;
	char *result, *to, *from = (char *)text;
	iconv_t cd;

	if (text == NULL)
		return NULL;
	while (text[in])
		in++;
	in *= sizeof(WCHAR);
	out = 2 * in;
	result = to = calloc(out + 1, 1);
	cd = iconv_open("UTF-8", "UTF-16LE");
	iconv(cd, &from, &in, &to, &out);
	iconv_close(cd);
	return result;
}

static WCHAR *wide_copy(const WCHAR *text)
{
	size_t n = 0;

	if (text == NULL)
		return NULL;
	while (text[n++])
		;
	return memcpy(malloc(n * sizeof(WCHAR)), text, n * sizeof(WCHAR));
}

/* None, empty, localhost or this machine's host name, with or without the leading \\. */
static int local_server(const char *server)
{
	char host[256];

	if (server == NULL)
		return 1;
	while (*server == '\\')
		server++;
	if (*server == 0 || strcasecmp(server, "localhost") == 0)
		return 1;
	return gethostname(host, sizeof host) == 0 && strcasecmp(server, host) == 0;
}

static int local_wide_server(const WCHAR *server)
{
	char *name = utf8(server);
	int local = local_server(name);

	free(name);
	return local;
}

/* The link that holds the share of that name, or the null link at the end of the table. */
static struct share **find_share(const char *name)
{
	struct share **link = &shares;

	while (*link && strcasecmp((*link)->name, name) != 0)
		link = &(*link)->next;
	return link;
}

static struct share **find_wide_share(const WCHAR *netname)
{
	char *name = utf8(netname);
	struct share **link = find_share(name);

	free(name);
	return link;
}

DWORD NetShareAdd(const WCHAR *server, DWORD level, const SHARE_INFO_502 *info, DWORD *parm_err)
{
	struct stat st;
	struct share *share;
	char *path;
	int folder;

	if (!local_wide_server(server))
		return ERROR_BAD_NETPATH;
	if (level != 502)
		return ERROR_INVALID_LEVEL;
	if (*find_wide_share(info->netname))
		return NERR_DuplicateShare;
	path = utf8(info->path);
	folder = stat(path, &st) == 0 && S_ISDIR(st.st_mode);
	free(path);
	if (!folder)
		return NERR_UnknownDevDir;

	share = calloc(1, sizeof *share);
	share->info = *info;
	share->info.netname = wide_copy(info->netname);
	share->info.remark = wide_copy(info->remark);
	share->info.path = wide_copy(info->path);
	share->info.passwd = NULL;
	share->name = utf8(info->netname);
	share->next = shares;
	shares = share;
	return 0;
}

DWORD NetShareDel(const WCHAR *server, const WCHAR *netname, DWORD reserved)
{
	struct share **link, *share;

	if (!local_wide_server(server))
		return ERROR_BAD_NETPATH;
	link = find_wide_share(netname);
	if (*link == NULL)
		return NERR_NetNameNotFound;
	share = *link;
	*link = share->next;
	free(share->info.netname);
	free(share->info.remark);
	free(share->info.path);
	free(share->name);
	free(share);
	return 0;
}

/* The share of that name, at level 502 on this machine, or the error that says why there is none. */
static DWORD find_502_share(const WCHAR *server, const WCHAR *netname, DWORD level, struct share **share)
{
	if (!local_wide_server(server))
		return ERROR_BAD_NETPATH;
	if (level != 502)
		return ERROR_INVALID_LEVEL;
	*share = *find_wide_share(netname);
	return *share ? 0 : NERR_NetNameNotFound;
}

/* Writes into *buffer a pointer to a SHARE_INFO_502 of the share, as Windows does. */
DWORD NetShareGetInfo(const WCHAR *server, const WCHAR *netname, DWORD level, SHARE_INFO_502 **buffer)
{
	struct share *share;
	DWORD error = find_502_share(server, netname, level, &share);

	if (error == 0)
		*buffer = memcpy(malloc(sizeof(SHARE_INFO_502)), &share->info, sizeof(SHARE_INFO_502));
	return error;
}

/* Keeps the remark, permissions, maximum uses and security descriptor pointer. */
DWORD NetShareSetInfo(const WCHAR *server, const WCHAR *netname, DWORD level, const SHARE_INFO_502 *info,
	DWORD *parm_err)
{
	struct share *share;
	DWORD error = find_502_share(server, netname, level, &share);

	if (error != 0)
		return error;
	free(share->info.remark);
	share->info.remark = wide_copy(info->remark);
	share->info.permissions = info->permissions;
	share->info.max_uses = info->max_uses;
	share->info.security_descriptor = info->security_descriptor;
	return 0;
}

/* ---- mpr: connections to this machine's shares -------------------------------------------- */

typedef struct {
	int scope;
	int type;
	int display_type;
	int usage;
	char *local_name;
	char *remote_name;
	char *comment;
	char *provider;
} NETRESOURCE;

struct connection {
	char *remote;
	char *server;
	char *user;
	struct connection *next;
};

static struct connection *connections;

/* Connects to \\server\share where server is this machine and the share is in the table. Sign-in
 * is not rebuilt: the user and password are taken as given. */
DWORD WNetAddConnection2(const NETRESOURCE *resource, const char *password, const char *user, DWORD flags)
{
	const char *remote = resource->remote_name;
	char server[256], share[256];
	struct connection *connection;
	size_t n;

	if (remote == NULL || strncmp(remote, "\\\\", 2) != 0)
		return ERROR_BAD_NET_NAME;
	remote += 2;
	n = strcspn(remote, "\\");
	if (n >= sizeof server)
		return ERROR_BAD_NETPATH;
	memcpy(server, remote, n);
	server[n] = 0;
	if (!local_server(server))
		return ERROR_BAD_NETPATH;
	remote += n + (remote[n] == '\\');
	n = strcspn(remote, "\\");
	if (n == 0 || n >= sizeof share)
		return ERROR_BAD_NET_NAME;
	memcpy(share, remote, n);
	share[n] = 0;
	if (*find_share(share) == NULL)
		return ERROR_BAD_NET_NAME;

	if (user == NULL)
		user = "";
	for (connection = connections; connection; connection = connection->next)
		if (strcasecmp(connection->server, server) == 0 && strcasecmp(connection->user, user) != 0)
			return ERROR_SESSION_CREDENTIAL_CONFLICT;
	connection = malloc(sizeof *connection);
	connection->remote = strdup(resource->remote_name);
	connection->server = strdup(server);
	connection->user = strdup(user);
	connection->next = connections;
	connections = connection;
	return 0;
}

DWORD WNetCancelConnection2(const char *name, DWORD flags)
{
	struct connection **link = &connections, *connection;

	while (*link && strcasecmp((*link)->remote, name) != 0)
		link = &(*link)->next;
	if (*link == NULL)
		return ERROR_NOT_CONNECTED;
	connection = *link;
	*link = connection->next;
	free(connection->remote);
	free(connection->server);
	free(connection->user);
	free(connection);
	return 0;
}
