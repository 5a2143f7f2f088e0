/* Stand-in for the Windows Installer (msi.dll) so RemoveExistingPCST.exe runs under Mono on Linux;
   built as libmsi.so next to the exe. Installed products: the text file named by $MSI_REGISTRY, one per
   line "<UpgradeCode> <ProductCode> <Context> [<UserSid>]", context 1|usermanaged, 2|userunmanaged,
   4|machine; '#' lines are comments. Exports the names Mono resolves: A for Ansi/Auto imports, W for Unicode. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

enum { OK = 0, BAD_PARAM = 87, MORE_DATA = 234, NO_MORE_ITEMS = 259, INSTALL_FAILURE = 1603,
       UNKNOWN_PRODUCT = 1605, BAD_CONFIGURATION = 1610, INSTALLSTATE_ABSENT = 2 };
typedef struct { char up[64], pc[64], sid[128]; unsigned ctx; } Entry;

static int guid(const char *s) { return s && strlen(s) == 38 && s[0] == '{' && s[37] == '}'; }

static unsigned context(const char *s)
{
    if (!strcasecmp(s, "usermanaged") || !strcmp(s, "1")) return 1;
    if (!strcasecmp(s, "userunmanaged") || !strcmp(s, "2")) return 2;
    if (!strcasecmp(s, "machine") || !strcmp(s, "4")) return 4;
    return 0;
}

/* Reads the registry afresh; *n = -1 when $MSI_REGISTRY is unset or a line is malformed. */
static Entry *load(int *n)
{
    const char *f = getenv("MSI_REGISTRY");
    FILE *fp = f ? fopen(f, "r") : NULL;
    Entry *e = NULL;
    char l[512], ctx[32];
    *n = f ? 0 : -1;
    while (fp && fgets(l, sizeof l, fp)) {
        Entry x = { "", "", "", 0 };
        if (sscanf(l, "%63s", x.up) != 1 || x.up[0] == '#') continue;
        if (sscanf(l, "%63s %63s %31s %127s", x.up, x.pc, ctx, x.sid) < 3 || !(x.ctx = context(ctx))) { *n = -1; break; }
        e = realloc(e, (*n + 1) * sizeof *e);
        e[(*n)++] = x;
    }
    if (fp) fclose(fp);
    return e;
}

static void from16(const uint16_t *w, char *s, size_t n)
{
    size_t i = 0;
    for (; w && w[i] && i + 1 < n; i++) s[i] = w[i] < 128 ? (char)w[i] : '?';
    s[i] = 0;
}

static void to16(uint16_t *w, const char *s) { do *w++ = (unsigned char)*s; while (*s++); }

unsigned MsiEnumRelatedProductsA(const char *up, unsigned reserved, unsigned index, char *buf)
{
    int n, i, k, r = NO_MORE_ITEMS;
    if (!guid(up) || reserved || !buf) return BAD_PARAM;
    Entry *e = load(&n);
    if (n < 0) r = BAD_CONFIGURATION;
    for (i = 0; i < n && r == NO_MORE_ITEMS; i++) {
        if (strcasecmp(e[i].up, up)) continue;
        for (k = 0; k < i && (strcasecmp(e[k].up, up) || strcasecmp(e[k].pc, e[i].pc)); k++) ;
        if (k == i && index-- == 0) { strcpy(buf, e[i].pc); r = OK; }
    }
    free(e);
    return r;
}

unsigned MsiEnumProductsExW(const uint16_t *product, const uint16_t *userSid, unsigned ctx, unsigned index,
                            uint16_t *installedProduct, unsigned *installedContext, uint16_t *sid, unsigned *sidLen)
{
    char pc[64];
    int n, i, r = NO_MORE_ITEMS;
    (void)userSid; /* every user's products are visible */
    from16(product, pc, sizeof pc);
    if (!ctx || ctx > 7 || (product && !guid(pc)) || (sid && !sidLen)) return BAD_PARAM;
    Entry *e = load(&n);
    if (n < 0) r = BAD_CONFIGURATION;
    for (i = 0; i < n && r == NO_MORE_ITEMS; i++) {
        if ((product && strcasecmp(e[i].pc, pc)) || !(e[i].ctx & ctx) || index-- != 0) continue;
        r = OK;
        if (installedProduct) to16(installedProduct, e[i].pc);
        if (installedContext) *installedContext = e[i].ctx;
        if (sid && *sidLen <= strlen(e[i].sid)) r = MORE_DATA;
        else if (sid) to16(sid, e[i].sid);
        if (sidLen) *sidLen = strlen(e[i].sid);
    }
    free(e);
    return r;
}

unsigned MsiConfigureProductA(const char *product, int level, int state)
{
    int n, i, r = UNKNOWN_PRODUCT;
    char l[512], pc[64], tmp[4096];
    (void)level;
    if (!guid(product)) return BAD_PARAM;
    Entry *e = load(&n);
    if (n < 0) r = BAD_CONFIGURATION;
    for (i = 0; i < n && r == UNKNOWN_PRODUCT; i++) if (!strcasecmp(e[i].pc, product)) r = OK;
    free(e);
    if (r != OK || state != INSTALLSTATE_ABSENT) return r;
    /* uninstall: drop the first line of that product and rewrite the file */
    const char *f = getenv("MSI_REGISTRY");
    snprintf(tmp, sizeof tmp, "%s.tmp", f);
    FILE *in = fopen(f, "r"), *out = fopen(tmp, "w");
    if (!in || !out) r = INSTALL_FAILURE;
    for (int gone = 0; r == OK && fgets(l, sizeof l, in);)
        if (!gone && l[strspn(l, " \t")] != '#' && sscanf(l, "%*s %63s", pc) == 1 && !strcasecmp(pc, product)) gone = 1;
        else fputs(l, out);
    if (in) fclose(in);
    if (out && fclose(out)) r = INSTALL_FAILURE;
    return r == OK && rename(tmp, f) ? INSTALL_FAILURE : r;
}
