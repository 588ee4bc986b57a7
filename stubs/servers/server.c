/* Stand-in for the bundle's Apache (httpd.exe), Nginx (nginx.exe) and PHP FastCGI (php-cgi.exe)
 * servers. One program, copied under each of these names by stubs/setup. Invocations:
 *   httpd.exe   -f "<httpd.conf>"                    (Listen, ServerRoot, PidFile, DocumentRoot)
 *   nginx.exe   -p "<prefix>" -c "<nginx.conf>"      (listen, pid, root; relative pid under -p)
 *   php-cgi.exe -b [host:]port [-c php.ini]          (no pid file)
 * Paths may hold backslashes; they are turned into slashes. It writes its pid to the pid file,
 * listens on the port, forks one child of the same name and waits for it. The child answers
 * HTTP GET with files from the document root (web servers) or accepts and closes connections
 * (php-cgi). SIGTERM ends either process. Needs only libc. */
#define _GNU_SOURCE
#include <ctype.h>
#include <errno.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/stat.h>
#include <sys/wait.h>
#include <unistd.h>

#define MAXP 4096

static char pidfile[MAXP], docroot[MAXP], host[256] = "0.0.0.0", exedir[MAXP];
static int port = -1;
static pid_t child = 0;

static void slashes(char *s) { for (; *s; s++) if (*s == '\\') *s = '/'; }

/* Copy a value without surrounding quotes/spaces/semicolons; backslashes become slashes. */
static void value(char *dst, const char *src) {
    while (*src == ' ' || *src == '\t' || *src == '"' || *src == '\'') src++;
    snprintf(dst, MAXP, "%s", src);
    size_t n = strlen(dst);
    while (n && strchr(" \t\r\n\";'", dst[n - 1])) dst[--n] = 0;
    slashes(dst);
}

static void join(char *dst, const char *base, const char *rel) {
    char tmp[MAXP];
    if (rel[0] == '/' || !base[0]) { snprintf(dst, MAXP, "%s", rel); return; }
    snprintf(tmp, MAXP, "%s/%s", base, rel);
    snprintf(dst, MAXP, "%s", tmp);
}

static int isdir(const char *p) { struct stat st; return stat(p, &st) == 0 && S_ISDIR(st.st_mode); }

/* "8888", "127.0.0.1:8888", "*:8888", "[::]:8888" */
static void setport(const char *v) {
    const char *c = strrchr(v, ':');
    if (c) {
        size_t n = (size_t)(c - v);
        if (n && n < sizeof host && isdigit((unsigned char)v[0])) { memcpy(host, v, n); host[n] = 0; }
        v = c + 1;
    }
    port = atoi(v);
}

static int directive(const char *line, const char *name, const char **rest) {
    size_t n = strlen(name);
    while (*line == ' ' || *line == '\t') line++;
    if (strncasecmp(line, name, n) || (line[n] != ' ' && line[n] != '\t')) return 0;
    *rest = line + n;
    while (**rest == ' ' || **rest == '\t') (*rest)++;
    return 1;
}

static void read_conf(const char *path, int nginx, const char *prefix) {
    char line[MAXP], v[MAXP], serverroot[MAXP] = "", pid[MAXP] = "", root[MAXP] = "";
    const char *r;
    FILE *f = fopen(path, "r");
    if (!f) { fprintf(stderr, "cannot open conf %s: %s\n", path, strerror(errno)); exit(1); }
    while (fgets(line, sizeof line, f)) {
        char *hash = strchr(line, '#');
        if (hash) *hash = 0;
        if (!nginx) {
            if (port < 0 && directive(line, "Listen", &r)) { value(v, r); setport(v); }
            else if (!serverroot[0] && directive(line, "ServerRoot", &r)) value(serverroot, r);
            else if (!pid[0] && directive(line, "PidFile", &r)) value(pid, r);
            else if (!root[0] && directive(line, "DocumentRoot", &r)) value(root, r);
        } else {
            if (port < 0 && directive(line, "listen", &r)) {
                char *sp; value(v, r); if ((sp = strpbrk(v, " \t"))) *sp = 0; setport(v);
            }
            else if (!pid[0] && directive(line, "pid", &r)) value(pid, r);
            else if (!root[0] && directive(line, "root", &r)) value(root, r);
        }
    }
    fclose(f);
    if (isalpha((unsigned char)pid[0]) && pid[1] == ':') pid[0] = 0;  /* "C:/..." : use the default */
    if (!nginx) {
        /* ServerRoot defaults to bin/apache, the folder above the program's bin folder */
        if (!isdir(serverroot)) { snprintf(v, MAXP, "%s/..", exedir); realpath(v, serverroot); }
        join(pidfile, serverroot, pid[0] ? pid : "logs/httpd.pid");
        snprintf(v, MAXP, "%s/../../../htdocs", exedir);
    } else {
        join(pidfile, prefix[0] ? prefix : exedir, pid[0] ? pid : "logs/nginx.pid");
        snprintf(v, MAXP, "%s/../../htdocs", exedir);
    }
    if (root[0] && isdir(root)) snprintf(docroot, MAXP, "%s", root);
    else if (!realpath(v, docroot)) snprintf(docroot, MAXP, "%s", root);
}

static void mkdirs(const char *file) {
    char d[MAXP];
    snprintf(d, MAXP, "%s", file);
    for (char *p = d + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(d, 0755); *p = '/'; }
}

static void on_term(int sig) {
    (void)sig;
    if (child > 0) unlink(pidfile);
    _exit(0);
}

static void sendall(int fd, const char *buf, size_t n) {
    while (n) { ssize_t w = write(fd, buf, n); if (w <= 0) return; buf += w; n -= (size_t)w; }
}

static void respond(int fd, const char *status, const char *type, const char *body, size_t len) {
    char head[512];
    int n = snprintf(head, sizeof head, "HTTP/1.0 %s\r\nContent-Type: %s\r\nContent-Length: %zu\r\n"
                     "Connection: close\r\n\r\n", status, type, len);
    sendall(fd, head, (size_t)n);
    if (body) sendall(fd, body, len);
}

static void serve_http(int fd) {
    char req[8192], path[MAXP], file[2 * MAXP];
    ssize_t n = read(fd, req, sizeof req - 1);
    if (n <= 0) return;
    req[n] = 0;
    if (sscanf(req, "%*s %4095s", path) != 1 || strncmp(req, "GET", 3)) {
        respond(fd, "400 Bad Request", "text/plain", "bad request\n", 12); return;
    }
    char *q = strpbrk(path, "?#"); if (q) *q = 0;
    if (strstr(path, "..")) { respond(fd, "404 Not Found", "text/plain", "not found\n", 10); return; }
    size_t l = strlen(path);
    const char *candidates[2] = { "", NULL };
    if (path[l - 1] == '/') { candidates[0] = "index.html"; candidates[1] = "index.php"; }
    for (int i = 0; i < 2 && candidates[i]; i++) {
        snprintf(file, sizeof file, "%s%s%s", docroot, path, candidates[i]);
        FILE *f = fopen(file, "rb");
        struct stat st;
        if (!f) continue;
        if (fstat(fileno(f), &st) || !S_ISREG(st.st_mode)) { fclose(f); continue; }
        char *body = malloc((size_t)st.st_size + 1);
        size_t got = body ? fread(body, 1, (size_t)st.st_size, f) : 0;
        fclose(f);
        const char *ext = strrchr(file, '.');
        const char *type = ext && !strcmp(ext, ".html") ? "text/html" : "text/plain";
        respond(fd, "200 OK", type, body, got);
        free(body);
        return;
    }
    respond(fd, "404 Not Found", "text/plain", "not found\n", 10);
}

int main(int argc, char **argv) {
    char conf[MAXP] = "", prefix[MAXP] = "", self[MAXP];
    int web = 0, nginx = 0, php = 0;
    ssize_t sl = readlink("/proc/self/exe", self, sizeof self - 1);
    if (sl > 0) { self[sl] = 0; snprintf(exedir, MAXP, "%s", self); *strrchr(exedir, '/') = 0; }

    for (int i = 1; i < argc; i++) {
        const char *a = argv[i], *v = i + 1 < argc ? argv[i + 1] : NULL;
        if (!strcmp(a, "-f") && v) { value(conf, v); web = 1; nginx = 0; i++; }
        else if (!strcmp(a, "-c") && v) { if (!web) { value(conf, v); nginx = 1; } i++; }
        else if (!strcmp(a, "-p") && v) { value(prefix, v); i++; }
        else if (!strcmp(a, "-b") && v) { char b[MAXP]; value(b, v); setport(b); php = 1; i++; }
    }
    if (php) { conf[0] = 0; web = 0; nginx = 0; }
    else if (conf[0]) { web = 1; read_conf(conf, nginx, prefix); }
    if (port <= 0 || port > 65535) {
        fprintf(stderr, "%s: no port: use -f httpd.conf, -p prefix -c nginx.conf or -b host:port\n", argv[0]);
        return 2;
    }

    signal(SIGPIPE, SIG_IGN);
    int s = socket(AF_INET, SOCK_STREAM, 0), one = 1;
    struct sockaddr_in sa;
    memset(&sa, 0, sizeof sa);
    sa.sin_family = AF_INET;
    sa.sin_port = htons((unsigned short)port);
    if (inet_pton(AF_INET, host, &sa.sin_addr) != 1) sa.sin_addr.s_addr = htonl(INADDR_ANY);
    setsockopt(s, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(s, (struct sockaddr *)&sa, sizeof sa) || listen(s, 64)) {
        fprintf(stderr, "%s: cannot listen on %s:%d: %s\n", argv[0], host, port, strerror(errno));
        return 1;
    }

    if (web) {
        mkdirs(pidfile);
        FILE *f = fopen(pidfile, "w");
        if (!f) { fprintf(stderr, "cannot write pid file %s: %s\n", pidfile, strerror(errno)); return 1; }
        fprintf(f, "%d\n", (int)getpid());
        fclose(f);
    }

    fflush(NULL);
    child = fork();
    if (child < 0) { perror("fork"); return 1; }
    if (child == 0) {               /* child: serve */
        signal(SIGTERM, SIG_DFL);
        for (;;) {
            int c = accept(s, NULL, NULL);
            if (c < 0) { if (errno == EINTR) continue; sleep(1); continue; }
            if (web) serve_http(c);
            close(c);
        }
    }
    /* parent: wait for the child and stay alive */
    signal(SIGTERM, on_term);
    close(s);
    for (;;) {
        if (waitpid(child, NULL, 0) < 0 && errno == ECHILD) pause();
    }
}
