/* Stand-in for the Netica C library, written for BNClassify's tests and runs.
 * It holds only the functions the add-in reaches (see src/BNetWrapper.cs), written from
 * how the add-in calls them. It reads .dne text networks and computes beliefs exactly by
 * enumerating the joint states of the nodes involved, so it suits small networks only.
 * Build: gcc -shared -fPIC -O2 -o libNetica.so stubs/Netica/netica.c -lm
 * (Mono maps DllImport("Netica.dll") to libNetica.so beside the assembly.)
 * No licence is checked and none is needed. C99, libc + libm only. */
#define _GNU_SOURCE
#include <ctype.h>
#include <locale.h>
#include <math.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>

#define API __attribute__((visibility("default")))
#define ERROR_SEV 5
#define MAX_ERRS 32
#define MAX_JOINT 1e8 /* largest number of joint states enumerated for one belief */

typedef struct report_ns { int severity; char msg[480]; } report_ns;
typedef struct environ_ns { report_ns errs[MAX_ERRS]; int nerr; } environ_ns;
typedef struct stream_ns { environ_ns *env; char *filename; } stream_ns;
typedef struct node_bn node_bn;
typedef struct nodelist_bn { int n; node_bn **v; } nodelist_bn;
typedef struct net_bn { char *name; environ_ns *env; nodelist_bn nodes; int autoupdate; } net_bn;

struct node_bn {
    char *name; int idx, kind, discrete;
    int nstates; char **states;       /* state names */
    int nlevels; double *levels;      /* interval bounds, or one level per discrete state */
    int npar; char **parnames;        /* parent names as read, resolved into parents */
    nodelist_bn parents;
    int nrows; float *table;          /* nrows * nstates, last parent fastest; -1 = unset */
    int nraw; double *raw;            /* probs as read from the file */
    int finding;                      /* found state, or -1 */
    float *likelihood;                /* likelihood finding, one weight per state, or NULL */
    float *beliefs;                   /* belief buffer handed out by GetNodeBeliefs_bn */
    char *equation;
    net_bn *net;
};

static environ_ns *last_env; /* used when a failing call gives no way to reach its environment */

static void seterr(environ_ns *env, const char *fmt, ...) {
    if (!env) env = last_env;
    if (!env || env->nerr >= MAX_ERRS) return;
    report_ns *r = &env->errs[env->nerr++];
    r->severity = ERROR_SEV;
    va_list ap;
    va_start(ap, fmt);
    vsnprintf(r->msg, sizeof r->msg, fmt, ap);
    va_end(ap);
}
/* Numbers in .dne files and equations use '.', whatever the process's locale. */
static locale_t c_numeric(void) {
    static locale_t c;
    if (!c) c = newlocale(LC_NUMERIC_MASK, "C", (locale_t)0);
    return c;
}
static environ_ns *node_env(const node_bn *nd) { return nd && nd->net ? nd->net->env : NULL; }
static char *dupstr(const char *s) { return strcpy(malloc(strlen(s) + 1), s); }

/* ---------------------------------------------------------------- environment, errors */

API environ_ns *NewNeticaEnviron_ns(const char *lic, void *env, const char *locn) {
    (void)lic; (void)env; (void)locn;
    return last_env = calloc(1, sizeof(environ_ns));
}

API int InitNetica2_bn(environ_ns *env, char *mesg) {
    if (mesg)
        snprintf(mesg, 256, "%s", env ? "Netica stand-in for BNClassify: running without a licence (none is checked)."
                                      : "Netica stand-in: no environment.");
    return env ? 0 : -1;
}

/* The environment is not freed: finalizers may still use it afterwards, in any order. */
API int CloseNetica_bn(environ_ns *env, char *mesg) {
    (void)env;
    if (mesg) snprintf(mesg, 256, "Netica stand-in closed.");
    return 0;
}

API void ClearErrors_ns(environ_ns *env, int severity) {
    if (!env) return;
    int k = 0;
    for (int i = 0; i < env->nerr; i++)
        if (env->errs[i].severity > severity) env->errs[k++] = env->errs[i];
    env->nerr = k;
}

API report_ns *GetError_ns(environ_ns *env, int severity, const report_ns *after) {
    int i = after && env ? (int)(after - env->errs) + 1 : 0;
    for (; env && i < env->nerr; i++)
        if (env->errs[i].severity >= severity) return &env->errs[i];
    return NULL;
}

API const char *ErrorMessage_ns(const report_ns *err) { return err ? err->msg : ""; }

/* ---------------------------------------------------------------- reading .dne files */

typedef struct { char kind; char *s; int line; } tok; /* kind: 'w' word, 's' string, punctuation, 0 end */
typedef struct { tok *t; int n, pos; char err[400]; const char *file; } parser;

static int perr(parser *p, const char *fmt, const char *arg) {
    if (!p->err[0]) {
        char m[300];
        snprintf(m, sizeof m, fmt, arg ? arg : "");
        snprintf(p->err, sizeof p->err, "ReadNet_bn: %s, line %d: %s", p->file, p->t[p->pos].line, m);
    }
    return -1;
}

/* Splits text into tokens; their text is copied, NUL-terminated, into store (2 * len + 2 bytes). */
static int tokenize(parser *p, const char *c, char *store) {
    int cap = 256, line = 1;
    p->t = malloc(cap * sizeof(tok));
    p->n = 0;
    for (;;) {
        while (*c && isspace((unsigned char)*c)) { if (*c == '\n') line++; c++; }
        if (c[0] == '/' && c[1] == '/') { while (*c && *c != '\n') c++; continue; }
        if (p->n + 1 >= cap) p->t = realloc(p->t, (cap *= 2) * sizeof(tok));
        tok *t = &p->t[p->n];
        t->line = line; t->s = store;
        if (!*c) { t->kind = 0; *store = 0; return 0; }
        p->n++;
        if (strchr("{}();,=", *c)) t->kind = *c, *store++ = *c++;
        else if (*c == '"') {
            t->kind = 's';
            for (c++; *c && *c != '"'; c++) {
                if (*c == '\\' && c[1]) c++;
                if (*c == '\n') line++;
                *store++ = *c;
            }
            if (!*c) { p->pos = --p->n; t->kind = 0; return perr(p, "unterminated string", NULL); }
            c++;
        } else {
            t->kind = 'w';
            while (*c && !isspace((unsigned char)*c) && !strchr("{}();,=\"", *c) && !(c[0] == '/' && c[1] == '/'))
                *store++ = *c++;
        }
        *store++ = 0;
    }
}

static int num(const char *s, double *out) { char *end; *out = strtod_l(s, &end, c_numeric()); return end != s && !*end; }

/* Collects the words (want_nums: the numbers) of tokens [a,b), skipping brackets and commas. */
static int collect(parser *p, int a, int b, int want_nums, char ***words, double **nums, int *count, const char *what) {
    *count = 0; /* kept up to date, so a half-read list is still freed */
    if (want_nums) *nums = malloc((b - a + 1) * sizeof(double));
    else *words = malloc((b - a + 1) * sizeof(char *));
    for (int i = a; i < b; i++) {
        tok *t = &p->t[i];
        if (t->kind == '(' || t->kind == ')' || t->kind == ',') continue;
        p->pos = i;
        if (t->kind != 'w') return perr(p, "unexpected item in %s", what);
        if (want_nums) { if (!num(t->s, &(*nums)[*count])) return perr(p, "bad number '%s'", t->s); }
        else (*words)[*count] = dupstr(t->s);
        ++*count;
    }
    return 0;
}

static int node_attr(parser *p, node_bn *nd, const char *name, int a, int b) {
    static const char *kinds[] = {"NATURE", "CONSTANT", "DECISION", "UTILITY", "DISCONNECTED", "ADVERSARY"};
    const char *v = (b == a + 1 && p->t[a].kind == 'w') ? p->t[a].s : NULL;
    p->pos = a;
    if (!strcmp(name, "kind")) {
        for (int k = 0; k < 6; k++)
            if (v && !strcasecmp(v, kinds[k])) { nd->kind = k + 1; return 0; }
        return perr(p, "unknown node kind '%s'", v);
    }
    if (!strcmp(name, "discrete")) {
        if (!v || (strcasecmp(v, "TRUE") && strcasecmp(v, "FALSE")))
            return perr(p, "discrete must be TRUE or FALSE", NULL);
        nd->discrete = !strcasecmp(v, "TRUE");
        return 0;
    }
    if (!strcmp(name, "states")) return collect(p, a, b, 0, &nd->states, NULL, &nd->nstates, "states");
    if (!strcmp(name, "parents")) return collect(p, a, b, 0, &nd->parnames, NULL, &nd->npar, "parents");
    if (!strcmp(name, "levels")) return collect(p, a, b, 1, NULL, &nd->levels, &nd->nlevels, "levels");
    if (!strcmp(name, "probs")) return collect(p, a, b, 1, NULL, &nd->raw, &nd->nraw, "probs");
    return 0; /* every other attribute is skipped */
}

static node_bn *find_node(net_bn *net, const char *name) {
    for (int i = 0; i < net->nodes.n; i++)
        if (!strcmp(net->nodes.v[i]->name, name)) return net->nodes.v[i];
    return NULL;
}

static int skip_block(parser *p) { /* at '{'; consumes through the matching '}' */
    int depth = 0;
    do {
        char k = p->t[p->pos].kind;
        if (!k) return perr(p, "unexpected end of file", NULL);
        depth += (k == '{') - (k == '}');
        p->pos++;
    } while (depth > 0);
    return 0;
}

/* Reads statements after a '{' up to and including its '}'. */
static int parse_block(parser *p, net_bn *net, node_bn *nd) {
    for (;;) {
        tok *a = &p->t[p->pos];
        if (a->kind == '}') { p->pos++; return 0; }
        if (a->kind == ';') { p->pos++; continue; }
        if (a->kind == 0) return perr(p, "unexpected end of file", NULL);
        if (a->kind != 'w') return perr(p, "expected a name", NULL);
        tok *b = a + 1;
        if (b->kind == '=') {
            int start = p->pos + 2, end = start, depth = 0;
            while (p->t[end].kind && !(depth == 0 && (p->t[end].kind == ';' || p->t[end].kind == '}'))) {
                depth += (p->t[end].kind == '(') - (p->t[end].kind == ')');
                end++;
            }
            if (p->t[end].kind != ';') { p->pos = end; return perr(p, "expected ';' after %s", a->s); }
            if (nd && node_attr(p, nd, a->s, start, end) < 0) return -1;
            p->pos = end + 1;
        } else if (b->kind == 'w' && b[1].kind == '{') {
            p->pos += 2;
            if (!nd && !strcmp(a->s, "node")) {
                if (find_node(net, b->s)) return perr(p, "node %s defined twice", b->s);
                node_bn *n = calloc(1, sizeof *n);
                n->name = dupstr(b->s); n->kind = 1; n->discrete = 1; n->finding = -1; n->net = net;
                net->nodes.v = realloc(net->nodes.v, (net->nodes.n + 1) * sizeof(node_bn *));
                n->idx = net->nodes.n;
                net->nodes.v[net->nodes.n++] = n;
                p->pos++;
                if (parse_block(p, net, n) < 0) return -1;
            } else if (skip_block(p) < 0) return -1;
        } else if (b->kind == '{') {
            p->pos++;
            if (skip_block(p) < 0) return -1;
        } else {
            p->pos++;
            return perr(p, "unexpected text after '%s'", a->s);
        }
    }
}

/* Resolves parents, names interval states, and checks and converts the tables. */
#define FAIL(...) return snprintf(err, errlen, __VA_ARGS__), -1
static int finish_net(net_bn *net, char *err, size_t errlen) {
    for (int i = 0; i < net->nodes.n; i++) {
        node_bn *nd = net->nodes.v[i];
        nd->parents.v = calloc(nd->npar + 1, sizeof(node_bn *));
        for (int k = 0; k < nd->npar; k++) {
            node_bn *par = find_node(net, nd->parnames[k]);
            if (!par) FAIL("node %s: unknown parent %s", nd->name, nd->parnames[k]);
            nd->parents.v[nd->parents.n++] = par;
        }
        if (!nd->discrete) {
            if (nd->nlevels < 2) FAIL("continuous node %s needs at least 2 levels", nd->name);
            if (nd->nstates && nd->nstates != nd->nlevels - 1)
                FAIL("node %s: %d states for %d levels", nd->name, nd->nstates, nd->nlevels);
            if (!nd->nstates) { /* states named after their intervals, e.g. 0_to_500 */
                nd->states = malloc((nd->nstates = nd->nlevels - 1) * sizeof(char *));
                for (int s = 0; s < nd->nstates; s++) {
                    char buf[64];
                    locale_t old = uselocale(c_numeric());
                    snprintf(buf, sizeof buf, "%g_to_%g", nd->levels[s], nd->levels[s + 1]);
                    uselocale(old);
                    nd->states[s] = dupstr(buf);
                }
            }
        } else {
            if (!nd->nstates) FAIL("node %s has no states", nd->name);
            if (nd->nlevels && nd->nlevels != nd->nstates)
                FAIL("node %s: %d levels for %d states", nd->name, nd->nlevels, nd->nstates);
        }
        nd->beliefs = calloc(nd->nstates, sizeof(float));
    }
    /* the parents' state counts are all known only now */
    for (int i = 0; i < net->nodes.n; i++) {
        node_bn *nd = net->nodes.v[i];
        nd->nrows = 1;
        for (int k = 0; k < nd->parents.n; k++) nd->nrows *= nd->parents.v[k]->nstates;
        if (!nd->raw) continue;
        if (nd->nraw != nd->nrows * nd->nstates)
            FAIL("node %s: probs has %d numbers, %d expected", nd->name, nd->nraw, nd->nrows * nd->nstates);
        nd->table = malloc(nd->nraw * sizeof(float));
        for (int k = 0; k < nd->nraw; k++) nd->table[k] = (float)nd->raw[k];
    }
    return 0;
}

API int DeleteNet_bn(net_bn *net) {
    if (!net) return 0;
    for (int i = 0; i < net->nodes.n; i++) {
        node_bn *nd = net->nodes.v[i];
        for (int s = 0; s < nd->nstates; s++) free(nd->states[s]);
        for (int k = 0; k < nd->npar; k++) free(nd->parnames[k]);
        free(nd->states); free(nd->parnames); free(nd->parents.v); free(nd->levels); free(nd->raw);
        free(nd->table); free(nd->beliefs); free(nd->equation); free(nd->likelihood); free(nd->name); free(nd);
    }
    free(net->nodes.v); free(net->name); free(net);
    return 0;
}

API stream_ns *NewFileStream_ns(const char *filename, environ_ns *env, int access) {
    (void)access;
    if (!filename) { seterr(env, "NewFileStream_ns: no file name"); return NULL; }
    stream_ns *s = calloc(1, sizeof *s);
    s->env = env;
    s->filename = dupstr(filename);
    return s;
}

API void DeleteStream_ns(stream_ns *file) {
    if (!file) return;
    free(file->filename);
    free(file);
}

API net_bn *ReadNet_bn(stream_ns *file, int visual) {
    (void)visual;
    if (!file) { seterr(NULL, "ReadNet_bn: no file stream"); return NULL; }
    FILE *f = fopen(file->filename, "rb");
    if (!f) { seterr(file->env, "ReadNet_bn: cannot open file '%s'", file->filename); return NULL; }
    size_t len = strlen(file->filename);
    if (len >= 5 && !strcasecmp(file->filename + len - 5, ".neta")) {
        fclose(f);
        seterr(file->env, "ReadNet_bn: '%s' is a binary .neta file, which this Netica stand-in cannot read; save it as .dne", file->filename);
        return NULL;
    }
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    rewind(f);
    size_t n = size > 0 ? (size_t)size : 0;
    char *text = malloc(n + 1);
    int bad = size < 0 || fread(text, 1, n, f) != n;
    fclose(f);
    text[n] = 0;
    if (bad || strlen(text) != n) {
        free(text);
        seterr(file->env, "ReadNet_bn: cannot read '%s' as a .dne text file", file->filename);
        return NULL;
    }
    char *store = malloc(2 * n + 2);
    parser p = {0};
    p.file = file->filename;
    net_bn *net = NULL;
    if (tokenize(&p, text, store) == 0) {
        while (p.t[p.pos].kind) {
            tok *t = &p.t[p.pos];
            if (t->kind == ';') { p.pos++; continue; }
            if (net || t->kind != 'w' || strcmp(t->s, "bnet") || t[1].kind != 'w' || t[2].kind != '{') {
                perr(&p, net ? "text after the bnet block" : "expected 'bnet NAME {'", NULL);
                break;
            }
            net = calloc(1, sizeof *net);
            net->name = dupstr(t[1].s); net->env = file->env; net->autoupdate = 1;
            p.pos += 3;
            if (parse_block(&p, net, NULL) < 0) break;
        }
        if (!p.err[0] && !net) perr(&p, "no bnet in file", NULL);
    }
    if (!p.err[0]) {
        char e[300];
        if (finish_net(net, e, sizeof e) < 0) snprintf(p.err, sizeof p.err, "ReadNet_bn: %s: %s", file->filename, e);
    }
    free(p.t); free(text); free(store);
    if (p.err[0]) { seterr(file->env, "%s", p.err); DeleteNet_bn(net); return NULL; }
    return net;
}

/* ---------------------------------------------------------------- nets and node lists */

API int SetNetAutoUpdate_bn(net_bn *net, int autoupdate) {
    if (!net) { seterr(NULL, "SetNetAutoUpdate_bn: no net"); return 0; }
    int old = net->autoupdate;
    net->autoupdate = autoupdate;
    return old;
}

static int table_complete(const node_bn *nd) {
    if (!nd->table) return 0;
    for (int i = 0; i < nd->nrows * nd->nstates; i++)
        if (!(nd->table[i] >= 0)) return 0;
    return 1;
}

API void CompileNet_bn(net_bn *net) {
    if (!net) { seterr(NULL, "CompileNet_bn: no net"); return; }
    for (int i = 0; i < net->nodes.n; i++)
        if (!table_complete(net->nodes.v[i])) {
            seterr(net->env, "CompileNet_bn: node %s has %s table", net->nodes.v[i]->name,
                   net->nodes.v[i]->table ? "an incomplete" : "no");
            return;
        }
}

API node_bn *GetNodeNamed_bn(const char *name, net_bn *net) { return net && name ? find_node(net, name) : NULL; }
API nodelist_bn *GetNetNodes_bn(net_bn *net) { return net ? &net->nodes : NULL; }
API nodelist_bn *GetNodeParents_bn(node_bn *node) { return node ? &node->parents : NULL; }
API int LengthNodeList_bn(const nodelist_bn *nodes) { return nodes ? nodes->n : 0; }

API node_bn *NthNode_bn(const nodelist_bn *nodes, int index) {
    if (!nodes || index < 0 || index >= nodes->n) {
        seterr(NULL, "NthNode_bn: index %d out of range", index);
        return NULL;
    }
    return nodes->v[index];
}

/* ---------------------------------------------------------------- nodes */

API const char *GetNodeName_bn(node_bn *node) { return node ? node->name : NULL; }
API int GetNodeNumberStates_bn(node_bn *node) { return node ? node->nstates : 0; }
API int GetNodeType_bn(node_bn *node) { return node ? (node->discrete ? 2 : 1) : 0; }
API int GetNodeKind_bn(node_bn *node) { return node ? node->kind : 0; }

API int GetStateNamed_bn(const char *name, node_bn *node) {
    if (node && name)
        for (int s = 0; s < node->nstates; s++)
            if (!strcmp(node->states[s], name)) return s;
    return -3;
}

API const char *GetNodeStateName_bn(node_bn *node, int state) {
    if (!node || state < 0 || state >= node->nstates) {
        seterr(node_env(node), "GetNodeStateName_bn: state %d out of range for node %s", state, node ? node->name : "?");
        return "";
    }
    return node->states[state];
}

API int HasNodeTable_bn(node_bn *node, char *complete) {
    if (complete) *complete = (char)table_complete(node);
    return node && node->table ? 1 : 0;
}

API int IsNodeDeterministic_bn(node_bn *node) {
    if (!node || !node->table) return 0;
    for (int i = 0; i < node->nrows * node->nstates; i++)
        if (node->table[i] != 0.0f && node->table[i] != 1.0f) return 0;
    return 1;
}

static int row_of(const node_bn *nd, const int *parent_states, const char *fn) {
    int row = 0;
    for (int k = 0; k < nd->parents.n; k++) {
        int s = parent_states[k], ns = nd->parents.v[k]->nstates;
        if (s < 0 || s >= ns) {
            seterr(node_env(nd), "%s: state %d out of range for parent %s of node %s", fn, s, nd->parents.v[k]->name, nd->name);
            return -1;
        }
        row = row * ns + s;
    }
    return row;
}

API void SetNodeProbs_bn(node_bn *node, const int *parent_states, const float *probs) {
    if (!node || !probs) { seterr(node_env(node), "SetNodeProbs_bn: no node or no probabilities"); return; }
    for (int s = 0; s < node->nstates; s++)
        if (!(probs[s] >= 0 && probs[s] <= 1.0001f)) {
            seterr(node->net->env, "SetNodeProbs_bn: bad probability %g for node %s", probs[s], node->name);
            return;
        }
    int row = 0;
    if (parent_states && node->parents.n && (row = row_of(node, parent_states, "SetNodeProbs_bn")) < 0) return;
    if (!node->table) {
        node->table = malloc(node->nrows * node->nstates * sizeof(float));
        for (int i = 0; i < node->nrows * node->nstates; i++) node->table[i] = -1.0f;
    }
    for (int r = 0; r < node->nrows; r++)
        if (!parent_states || !node->parents.n || r == row)
            memcpy(node->table + r * node->nstates, probs, node->nstates * sizeof(float));
}

API const float *GetNodeProbs_bn(node_bn *node, const int *parent_states) {
    if (!node || !node->table) {
        seterr(node_env(node), "GetNodeProbs_bn: node %s has no table", node ? node->name : "?");
        return NULL;
    }
    if (node->parents.n && !parent_states) {
        seterr(node->net->env, "GetNodeProbs_bn: node %s needs its parents' states", node->name);
        return NULL;
    }
    int row = node->parents.n ? row_of(node, parent_states, "GetNodeProbs_bn") : 0;
    return row < 0 ? NULL : node->table + row * node->nstates;
}

/* ---------------------------------------------------------------- inference */

static void mark(const node_bn *nd, char *rel) {
    if (rel[nd->idx]) return;
    rel[nd->idx] = 1;
    for (int k = 0; k < nd->parents.n; k++) mark(nd->parents.v[k], rel);
}

/* Sums the joint probability, weighted by any likelihood findings, over every state combination
 * of q, the nodes with findings and all their ancestors (other nodes sum out to 1). acc gets
 * q's unnormalised marginal and *total the probability of the findings. Returns 0, or 1 with
 * *bad naming a node whose table is missing or incomplete, or 2 when the network is too large
 * to enumerate. */
static int enumerate(net_bn *net, node_bn *q, double *acc, double *total, node_bn **bad) {
    int n = net->nodes.n, m = 0, rc = 0;
    char *rel = calloc(n, 1);
    int *st = calloc(n, sizeof(int)), *ord = malloc(n * sizeof(int));
    double size = 1;
    mark(q, rel);
    for (int i = 0; i < n; i++)
        if (net->nodes.v[i]->finding >= 0 || net->nodes.v[i]->likelihood) mark(net->nodes.v[i], rel);
    for (int i = 0; i < n && !rc; i++) {
        node_bn *nd = net->nodes.v[i];
        if (!rel[i]) continue;
        if (!table_complete(nd)) { *bad = nd; rc = 1; }
        st[i] = nd->finding >= 0 ? nd->finding : 0;
        if (nd->finding < 0) size *= nd->nstates;
        ord[m++] = i;
    }
    if (!rc && size > MAX_JOINT) rc = 2;
    memset(acc, 0, q->nstates * sizeof(double));
    *total = 0;
    while (!rc) {
        double pr = 1;
        for (int k = 0; k < m && pr > 0; k++) {
            node_bn *nd = net->nodes.v[ord[k]];
            int row = 0;
            for (int j = 0; j < nd->parents.n; j++) row = row * nd->parents.v[j]->nstates + st[nd->parents.v[j]->idx];
            pr *= nd->table[row * nd->nstates + st[ord[k]]];
            if (nd->likelihood && nd->finding < 0) pr *= nd->likelihood[st[ord[k]]];
        }
        acc[st[q->idx]] += pr;
        *total += pr;
        int k = m - 1; /* next combination; nodes with findings stay fixed */
        for (; k >= 0; k--) {
            node_bn *nd = net->nodes.v[ord[k]];
            if (nd->finding >= 0) continue;
            if (++st[ord[k]] < nd->nstates) break;
            st[ord[k]] = 0;
        }
        if (k < 0) break;
    }
    free(rel); free(st); free(ord);
    return rc;
}

API const float *GetNodeBeliefs_bn(node_bn *node) {
    if (!node) { seterr(NULL, "GetNodeBeliefs_bn: no node"); return NULL; }
    double acc[node->nstates], total;
    node_bn *bad = NULL;
    int rc = enumerate(node->net, node, acc, &total, &bad);
    if (rc == 1)
        seterr(node->net->env, "GetNodeBeliefs_bn: node %s has %s table", bad->name, bad->table ? "an incomplete" : "no");
    else if (rc == 2)
        seterr(node->net->env, "GetNodeBeliefs_bn: network too large for the Netica stand-in");
    else if (!(total > 0))
        seterr(node->net->env, "GetNodeBeliefs_bn: the findings entered are impossible (probability zero)");
    else
        for (int s = 0; s < node->nstates; s++)
            node->beliefs[s] = node->finding >= 0 ? (s == node->finding ? 1.0f : 0.0f) : (float)(acc[s] / total);
    return rc || !(total > 0) ? NULL : node->beliefs;
}

static int enter_state(node_bn *node, int state, const char *fn) {
    if (state < 0 || state >= node->nstates) {
        seterr(node->net->env, "%s: state %d out of range for node %s", fn, state, node->name);
        return -1;
    }
    node->finding = state;
    /* an impossible finding is refused at once when the tables allow the check */
    double acc[node->nstates], total;
    node_bn *bad;
    if (enumerate(node->net, node, acc, &total, &bad) == 0 && !(total > 0)) {
        node->finding = -1;
        seterr(node->net->env, "%s: finding %s = %s is impossible given the other findings", fn, node->name, node->states[state]);
    }
    return 0;
}

API void RetractNodeFindings_bn(node_bn *node) {
    if (!node) { seterr(NULL, "RetractNodeFindings_bn: no node"); return; }
    node->finding = -1;
    free(node->likelihood);
    node->likelihood = NULL;
}

/* Weights each state of the node by its likelihood, in place of any finding on it. */
API void EnterNodeLikelihood_bn(node_bn *node, const float *likelihood) {
    if (!node || !likelihood) { seterr(node_env(node), "EnterNodeLikelihood_bn: no node or no likelihood"); return; }
    float sum = 0;
    for (int s = 0; s < node->nstates; s++) {
        if (!(likelihood[s] >= 0)) {
            seterr(node->net->env, "EnterNodeLikelihood_bn: bad likelihood %g for node %s", likelihood[s], node->name);
            return;
        }
        sum += likelihood[s];
    }
    if (!(sum > 0)) { seterr(node->net->env, "EnterNodeLikelihood_bn: likelihood of node %s is all zero", node->name); return; }
    RetractNodeFindings_bn(node);
    node->likelihood = malloc(node->nstates * sizeof(float));
    memcpy(node->likelihood, likelihood, node->nstates * sizeof(float));
}

API void EnterFinding_bn(node_bn *node, int state) {
    if (!node) { seterr(NULL, "EnterFinding_bn: no node"); return; }
    enter_state(node, state, "EnterFinding_bn");
}

API void EnterNodeValue_bn(node_bn *node, double value) {
    if (!node) { seterr(NULL, "EnterNodeValue_bn: no node"); return; }
    int s = -1;
    if (!node->discrete) {
        for (int i = 0; i + 1 < node->nlevels && s < 0; i++)
            if (value >= node->levels[i] && (value < node->levels[i + 1] || (i + 2 == node->nlevels && value == node->levels[i + 1])))
                s = i;
    } else {
        for (int i = 0; i < node->nlevels && s < 0; i++)
            if (value == node->levels[i]) s = i;
    }
    if (s < 0) {
        seterr(node->net->env, "EnterNodeValue_bn: value %g %s node %s", value,
               node->nlevels ? "does not fall in any state of" : "cannot be entered: no levels on", node->name);
        return;
    }
    enter_state(node, s, "EnterNodeValue_bn");
}

/* ---------------------------------------------------------------- equations */

API void SetNodeEquation_bn(node_bn *node, const char *eqn) {
    if (!node) { seterr(NULL, "SetNodeEquation_bn: no node"); return; }
    free(node->equation);
    node->equation = eqn ? dupstr(eqn) : NULL;
}

/* Skips blanks, then matches lit at *c (or, with lit NULL, a number into *v). */
static int eat(const char **c, const char *lit, double *v) {
    char *end;
    while (isspace((unsigned char)**c)) (*c)++;
    if (!lit) { *v = strtod_l(*c, &end, c_numeric()); return end != *c ? (*c = end, 1) : 0; }
    return strncmp(*c, lit, strlen(lit)) ? 0 : (*c += strlen(lit), 1);
}

/* Upper tail of the standard normal, P(Z > z). */
static double upper(double z) { return 0.5 * erfc(z / sqrt(2.0)); }

/* Only the form BNClassify writes is understood: p(X) = NormalDist(X, mean, sd). It is
 * integrated exactly over each interval; the sampling arguments are not needed. */
API void EquationToTable_bn(node_bn *node, int num_samples, char samp_unc, char add_exist) {
    (void)num_samples; (void)samp_unc; (void)add_exist;
    if (!node) { seterr(NULL, "EquationToTable_bn: no node"); return; }
    environ_ns *env = node->net->env;
    if (!node->equation) { seterr(env, "EquationToTable_bn: node %s has no equation", node->name); return; }
    if (node->discrete || node->nlevels != node->nstates + 1) {
        seterr(env, "EquationToTable_bn: node %s has no intervals for a NormalDist", node->name);
        return;
    }
    const char *c = node->equation;
    double mean, sd;
    int ok = (eat(&c, "p(", 0) || eat(&c, "P(", 0)) && eat(&c, node->name, 0) && eat(&c, ")", 0) && eat(&c, "=", 0) &&
             eat(&c, "NormalDist", 0) && eat(&c, "(", 0) && eat(&c, node->name, 0) && eat(&c, ",", 0) &&
             eat(&c, NULL, &mean) && eat(&c, ",", 0) && eat(&c, NULL, &sd) && eat(&c, ")", 0) && eat(&c, "", 0);
    if (!ok || *c || !isfinite(mean) || !(sd > 0) || !isfinite(sd)) {
        seterr(env, "EquationToTable_bn: cannot use '%s' for node %s (need p(X) = NormalDist(X, mean, sd), sd > 0)",
               node->equation, node->name);
        return;
    }
    double mass[node->nstates], sum = 0;
    float row[node->nstates];
    for (int s = 0; s < node->nstates; s++) {
        double a = (node->levels[s] - mean) / sd, b = (node->levels[s + 1] - mean) / sd;
        if (a > b) { double t = a; a = b; b = t; }
        /* use the tail on the interval's side of the mean, for accuracy far out */
        mass[s] = a > 0 ? upper(a) - upper(b) : upper(-b) - upper(-a);
        if (mass[s] < 0) mass[s] = 0;
        sum += mass[s];
    }
    if (!(sum > 0)) {
        seterr(env, "EquationToTable_bn: NormalDist(%g, %g) puts no mass on the intervals of node %s", mean, sd, node->name);
        return;
    }
    for (int s = 0; s < node->nstates; s++) row[s] = (float)(mass[s] / sum);
    SetNodeProbs_bn(node, NULL, row);
}
