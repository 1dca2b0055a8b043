/* Stand-in for the SVG renderer that the engine binds (libsvgren.so): documents parsed from SVG text
 * and rendered into the engine's bitmaps, handed on to Debian's librsvg and cairo. The renderer's
 * binary document form is not read (no document comes of it). */
#include <stddef.h>
#include <math.h>

typedef struct { int width; int height; unsigned char *buffer; } BitmapRec;
typedef struct { int width; int height; double em; double ex; } RsvgDimensionData;
typedef struct { double x; double y; double width; double height; } RsvgRectangle;

void *rsvg_handle_new_from_data(const unsigned char *data, size_t length, void **error);
void rsvg_handle_set_dpi(void *handle, double dpi);
void rsvg_handle_get_dimensions(void *handle, RsvgDimensionData *dimensions);
int rsvg_handle_render_document(void *handle, void *cr, const RsvgRectangle *viewport, void **error);
void g_object_unref(void *object);
void g_error_free(void *error);
void *cairo_image_surface_create_for_data(unsigned char *data, int format, int width, int height, int stride);
void *cairo_create(void *surface);
void cairo_destroy(void *cr);
void cairo_surface_flush(void *surface);
void cairo_surface_destroy(void *surface);

/* The document's own size is taken at 96 dpi; other dpi scale it. */
static const double BaseDpi = 96.0;

void *CreateDomFromXml(const unsigned char *src, int length)
{
    void *error = NULL;
    void *handle = rsvg_handle_new_from_data(src, (size_t)length, &error);
    if (error) g_error_free(error);
    if (handle) rsvg_handle_set_dpi(handle, BaseDpi);
    return handle;
}

void *CreateDomFromBin(const unsigned char *src, int length)
{
    (void)src;
    (void)length;
    return NULL;
}

void DestroyDom(void *dom)
{
    if (dom) g_object_unref(dom);
}

int GetWidth(void *dom, float dpi)
{
    RsvgDimensionData d;
    rsvg_handle_get_dimensions(dom, &d);
    return (int)lround(d.width * dpi / BaseDpi);
}

int GetHeight(void *dom, float dpi)
{
    RsvgDimensionData d;
    rsvg_handle_get_dimensions(dom, &d);
    return (int)lround(d.height * dpi / BaseDpi);
}

/* Premultiplied pixels, B G R A in memory as cairo draws them, or R G B A when bgra is 0. */
void Render(void *dom, BitmapRec *bitmap, float dpi, int bgra)
{
    RsvgRectangle viewport = { 0, 0, bitmap->width, bitmap->height };
    void *error = NULL;
    void *surface = cairo_image_surface_create_for_data(bitmap->buffer, 0 /* ARGB32 */, bitmap->width, bitmap->height, bitmap->width * 4);
    void *cr = cairo_create(surface);
    (void)dpi;
    rsvg_handle_render_document(dom, cr, &viewport, &error);
    if (error) g_error_free(error);
    cairo_destroy(cr);
    cairo_surface_flush(surface);
    cairo_surface_destroy(surface);
    if (!bgra) {
        int i, n = bitmap->width * bitmap->height * 4;
        for (i = 0; i < n; i += 4) {
            unsigned char b = bitmap->buffer[i];
            bitmap->buffer[i] = bitmap->buffer[i + 2];
            bitmap->buffer[i + 2] = b;
        }
    }
}
