/* Stand-in for ezxml, the XML library that the engine's Evtero.Xml binds (libezXml.so): its tree of
 * nodes (the struct layout the engine reads), parsing of elements, attributes, text, CDATA and
 * character references (comments, declarations and processing instructions are skipped), child
 * and attribute lookup, new nodes, attributes set, nodes cut and inserted, and freeing. */
#include <stdlib.h>
#include <string.h>

typedef struct ezxml *ezxml_t;
struct ezxml {
    char *name;      /* NULL on a root that failed to parse */
    char **attr;     /* name, value, ..., NULL */
    char *txt;       /* character data of the tag, children's left out */
    size_t off;      /* where the tag starts in its parent's txt */
    ezxml_t next;    /* next tag of the same name in the parent */
    ezxml_t sibling; /* first tag of the next name in the parent */
    ezxml_t ordered; /* next tag in the parent, in document order */
    ezxml_t child;   /* first child tag */
    ezxml_t parent;
    short flags;
    char *err;       /* the root's parse error, "" when none */
};

static char *copy(const char *s, size_t n)
{
    char *r = malloc(n + 1);
    memcpy(r, s, n);
    r[n] = 0;
    return r;
}

static ezxml_t node(const char *name, size_t n)
{
    ezxml_t x = calloc(1, sizeof(struct ezxml));
    x->name = name ? copy(name, n) : NULL;
    x->attr = calloc(1, sizeof(char *));
    x->txt = copy("", 0);
    x->err = copy("", 0);
    return x;
}

/* The next and sibling chains follow the ordered list: each name's tags in order, names in the
 * order of their first tag. */
static void relink(ezxml_t parent)
{
    ezxml_t c, h, last = NULL;
    for (c = parent->child; c; c = c->ordered)
        c->next = c->sibling = NULL;
    for (c = parent->child; c; c = c->ordered) {
        for (h = parent->child; h != c && h && strcmp(h->name, c->name); h = h->sibling)
            ;
        if (!h || h == c) {
            if (last) last->sibling = c;
            last = c;
        } else {
            while (h->next) h = h->next;
            h->next = c;
        }
    }
}

ezxml_t ezxml_insert(ezxml_t xml, ezxml_t dest, size_t off)
{
    ezxml_t *p;
    if (!xml || !dest) return xml;
    xml->parent = dest;
    xml->off = off;
    for (p = &dest->child; *p && (*p)->off <= off; p = &(*p)->ordered)
        ;
    xml->ordered = *p;
    *p = xml;
    relink(dest);
    return xml;
}

ezxml_t ezxml_cut(ezxml_t xml)
{
    ezxml_t *p;
    if (!xml || !xml->parent) return xml;
    for (p = &xml->parent->child; *p && *p != xml; p = &(*p)->ordered)
        ;
    if (*p) *p = xml->ordered;
    relink(xml->parent);
    xml->parent = xml->ordered = xml->next = xml->sibling = NULL;
    return xml;
}

/* Text with its character references and the five predefined entities decoded, in place. */
static size_t decode(char *s, size_t n)
{
    static const char *names[] = { "lt;", "gt;", "amp;", "quot;", "apos;" };
    static const char chars[] = "<>&\"'";
    size_t i = 0, o = 0, k;
    while (i < n) {
        if (s[i] == '&' && i + 2 < n && s[i + 1] == '#') {
            char *end;
            unsigned long c = s[i + 2] == 'x' ? strtoul(s + i + 3, &end, 16) : strtoul(s + i + 2, &end, 10);
            if (*end == ';') {
                if (c < 0x80) s[o++] = (char)c;
                else if (c < 0x800) { s[o++] = (char)(0xC0 | (c >> 6)); s[o++] = (char)(0x80 | (c & 0x3F)); }
                else if (c < 0x10000) { s[o++] = (char)(0xE0 | (c >> 12)); s[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
                else { s[o++] = (char)(0xF0 | (c >> 18)); s[o++] = (char)(0x80 | ((c >> 12) & 0x3F)); s[o++] = (char)(0x80 | ((c >> 6) & 0x3F)); s[o++] = (char)(0x80 | (c & 0x3F)); }
                i = (size_t)(end - s) + 1;
                continue;
            }
        }
        if (s[i] == '&') {
            for (k = 0; k < 5; k++) {
                size_t len = strlen(names[k]);
                if (i + 1 + len <= n && !strncmp(s + i + 1, names[k], len)) break;
            }
            if (k < 5) {
                s[o++] = chars[k];
                i += 1 + strlen(names[k]);
                continue;
            }
        }
        s[o++] = s[i++];
    }
    return o;
}

static void append_txt(ezxml_t x, const char *s, size_t n, int decoded)
{
    size_t len = strlen(x->txt);
    x->txt = realloc(x->txt, len + n + 1);
    memcpy(x->txt + len, s, n);
    if (decoded) n = decode(x->txt + len, n);
    x->txt[len + n] = 0;
}

static int is_space(char c) { return c == ' ' || c == '\t' || c == '\r' || c == '\n'; }

static int is_name(char c) { return c && !is_space(c) && !strchr("/>=\"'<?!", c); }

static void add_attr(ezxml_t x, const char *name, size_t nn, const char *value, size_t vn)
{
    size_t count = 0;
    while (x->attr[count]) count++;
    x->attr = realloc(x->attr, (count + 3) * sizeof(char *));
    x->attr[count] = copy(name, nn);
    x->attr[count + 1] = copy(value, vn);
    x->attr[count + 1][decode(x->attr[count + 1], vn)] = 0;
    x->attr[count + 2] = NULL;
}

static ezxml_t fail(ezxml_t root, const char *message)
{
    free(root->err);
    root->err = copy(message, strlen(message));
    return root;
}

void ezxml_free(ezxml_t xml);

ezxml_t ezxml_parse_str(char *s, size_t len)
{
    char *text = copy(s, len), *p = text, *end = text + len;
    ezxml_t root = node(NULL, 0), cur = NULL;
    while (p < end) {
        if (*p != '<') {
            char *q = memchr(p, '<', (size_t)(end - p));
            if (!q) q = end;
            if (cur) append_txt(cur, p, (size_t)(q - p), 1);
            p = q;
        } else if (!strncmp(p, "<!--", 4)) {
            char *q = strstr(p + 4, "-->");
            if (!q) { free(text); return fail(root, "unclosed comment"); }
            p = q + 3;
        } else if (!strncmp(p, "<![CDATA[", 9)) {
            char *q = strstr(p + 9, "]]>");
            if (!q) { free(text); return fail(root, "unclosed CDATA"); }
            if (cur) append_txt(cur, p + 9, (size_t)(q - p - 9), 0);
            p = q + 3;
        } else if (p[1] == '?') {
            char *q = strstr(p + 2, "?>");
            if (!q) { free(text); return fail(root, "unclosed processing instruction"); }
            p = q + 2;
        } else if (p[1] == '!') {
            int depth = 0;
            for (p++; p < end && (*p != '>' || depth); p++) {
                if (*p == '[') depth++;
                else if (*p == ']') depth--;
            }
            p++;
        } else if (p[1] == '/') {
            char *name = p + 2, *q = name;
            while (is_name(*q)) q++;
            if (!cur || strlen(cur->name) != (size_t)(q - name) || strncmp(cur->name, name, (size_t)(q - name))) {
                free(text);
                return fail(root, "unexpected closing tag");
            }
            q = strchr(q, '>');
            if (!q) { free(text); return fail(root, "unclosed tag"); }
            p = q + 1;
            cur = cur == root ? NULL : cur->parent;
        } else {
            char *name = ++p;
            ezxml_t x;
            while (is_name(*p)) p++;
            if (p == name) { free(text); return fail(root, "missing tag name"); }
            if (!cur) {
                if (root->name) { free(text); return fail(root, "more than one root tag"); }
                root->name = copy(name, (size_t)(p - name));
                x = root;
            } else {
                x = node(name, (size_t)(p - name));
                ezxml_insert(x, cur, strlen(cur->txt));
            }
            for (;;) {
                char *an, *ae, quote, *v;
                while (is_space(*p)) p++;
                if (*p == '>' || *p == '/' || !*p) break;
                an = p;
                while (is_name(*p)) p++;
                ae = p;
                while (is_space(*p)) p++;
                if (ae == an || *p != '=') { free(text); return fail(root, "bad attribute"); }
                p++;
                while (is_space(*p)) p++;
                quote = *p;
                if (quote != '"' && quote != '\'') { free(text); return fail(root, "unquoted attribute"); }
                v = ++p;
                while (*p && *p != quote) p++;
                if (!*p) { free(text); return fail(root, "unclosed attribute"); }
                add_attr(x, an, (size_t)(ae - an), v, (size_t)(p - v));
                p++;
            }
            if (*p == '/') {
                p++;
                if (*p != '>') { free(text); return fail(root, "bad empty tag"); }
                p++;
                if (x == root) cur = NULL;
            } else if (*p == '>') {
                p++;
                cur = x;
            } else {
                free(text);
                return fail(root, "unclosed tag");
            }
        }
    }
    free(text);
    if (!root->name) return fail(root, "no root tag");
    if (cur) return fail(root, "unclosed tag at the end");
    return root;
}

ezxml_t ezxml_child(ezxml_t xml, const char *name)
{
    for (xml = xml ? xml->child : NULL; xml && strcmp(name, xml->name); xml = xml->sibling)
        ;
    return xml;
}

ezxml_t ezxml_idx(ezxml_t xml, int idx)
{
    for (; xml && idx; idx--) xml = xml->next;
    return xml;
}

const char *ezxml_attr(ezxml_t xml, const char *attr)
{
    int i;
    if (!xml) return NULL;
    for (i = 0; xml->attr[i]; i += 2)
        if (!strcmp(xml->attr[i], attr)) return xml->attr[i + 1];
    return NULL;
}

const char *ezxml_error(ezxml_t xml)
{
    while (xml && xml->parent) xml = xml->parent;
    return xml ? xml->err : "";
}

ezxml_t ezxml_new(const char *name)
{
    return node(name, strlen(name));
}

ezxml_t ezxml_add_child(ezxml_t xml, const char *name, size_t off)
{
    return xml ? ezxml_insert(ezxml_new(name), xml, off) : NULL;
}

ezxml_t ezxml_set_txt(ezxml_t xml, const char *txt)
{
    if (!xml) return NULL;
    free(xml->txt);
    xml->txt = copy(txt, strlen(txt));
    return xml;
}

/* A NULL value removes the attribute. */
ezxml_t ezxml_set_attr(ezxml_t xml, const char *name, const char *value)
{
    int i, n;
    if (!xml) return NULL;
    for (i = 0; xml->attr[i] && strcmp(xml->attr[i], name); i += 2)
        ;
    if (!xml->attr[i]) {
        if (value) add_attr(xml, name, strlen(name), value, strlen(value));
        return xml;
    }
    free(xml->attr[i + 1]);
    if (value) {
        xml->attr[i + 1] = copy(value, strlen(value));
        return xml;
    }
    free(xml->attr[i]);
    for (n = i; xml->attr[n + 2]; n += 2) {
        xml->attr[n] = xml->attr[n + 2];
        xml->attr[n + 1] = xml->attr[n + 3];
    }
    xml->attr[n] = NULL;
    return xml;
}

ezxml_t ezxml_set_flag(ezxml_t xml, short flag)
{
    if (xml) xml->flags |= flag;
    return xml;
}

void ezxml_free(ezxml_t xml)
{
    ezxml_t c, following;
    int i;
    if (!xml) return;
    ezxml_cut(xml);
    for (c = xml->child; c; c = following) {
        following = c->ordered;
        c->parent = NULL;
        ezxml_free(c);
    }
    for (i = 0; xml->attr[i]; i++) free(xml->attr[i]);
    free(xml->attr);
    free(xml->name);
    free(xml->txt);
    free(xml->err);
    free(xml);
}
