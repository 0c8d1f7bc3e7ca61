/*
 * Stand-in: colour conversions of the stand-in for the maker's native media library
 * (libTelrorixMedia.so), written from the tree's calls. BT.601 limited range, computed for real.
 */
#include <stddef.h>
#include "telrorix_media.h"

static uint8_t clamp255(int value)
{
	if (value < 0)
	{
		return 0;
	}
	if (value > 255)
	{
		return 255;
	}
	return (uint8_t)value;
}

void tm_rgb_to_yuv(int r, int g, int b, uint8_t *y, uint8_t *u, uint8_t *v)
{
	if (y != NULL)
	{
		*y = clamp255(((66 * r + 129 * g + 25 * b + 128) >> 8) + 16);
	}
	if (u != NULL)
	{
		*u = clamp255(((-38 * r - 74 * g + 112 * b + 128) >> 8) + 128);
	}
	if (v != NULL)
	{
		*v = clamp255(((112 * r - 94 * g - 18 * b + 128) >> 8) + 128);
	}
}

static void yuv_to_rgba(int y, int u, int v, uint8_t *dst)
{
	int c = 298 * (y - 16);
	int d = u - 128;
	int e = v - 128;
	dst[0] = clamp255((c + 409 * e + 128) >> 8);
	dst[1] = clamp255((c - 100 * d - 208 * e + 128) >> 8);
	dst[2] = clamp255((c + 516 * d + 128) >> 8);
	dst[3] = 255;
}

/* Packed RGB (3 or 4 bytes a pixel) to YUV420P planes; chroma is taken from the 2x2 average. */
void tm_rgb_to_yuv420p(const uint8_t *src, int bytesPerPixel, int width, int height,
	uint8_t *y, int yStride, uint8_t *u, int uStride, uint8_t *v, int vStride)
{
	int row;
	int col;
	for (row = 0; row < height; row++)
	{
		const uint8_t *p = src + (size_t)row * width * bytesPerPixel;
		for (col = 0; col < width; col++, p += bytesPerPixel)
		{
			tm_rgb_to_yuv(p[0], p[1], p[2], y + (size_t)row * yStride + col, NULL, NULL);
		}
	}
	for (row = 0; row < height / 2; row++)
	{
		for (col = 0; col < width / 2; col++)
		{
			const uint8_t *p0 = src + ((size_t)(2 * row) * width + 2 * col) * bytesPerPixel;
			const uint8_t *p1 = p0 + (size_t)width * bytesPerPixel;
			int r = (p0[0] + p0[bytesPerPixel] + p1[0] + p1[bytesPerPixel] + 2) >> 2;
			int g = (p0[1] + p0[bytesPerPixel + 1] + p1[1] + p1[bytesPerPixel + 1] + 2) >> 2;
			int b = (p0[2] + p0[bytesPerPixel + 2] + p1[2] + p1[bytesPerPixel + 2] + 2) >> 2;
			tm_rgb_to_yuv(r, g, b, NULL, u + (size_t)row * uStride + col, v + (size_t)row * vStride + col);
		}
	}
}

static int chroma_index(int pos, int chromaSize)
{
	int index = pos / 2;
	return index < chromaSize ? index : chromaSize - 1;
}

TM_EXPORT void YUV420PtoRGBA32(const uint8_t *inYUV, uint8_t *outRGBA, int width, int height)
{
	int cw = width / 2;
	int ch = height / 2;
	const uint8_t *yPlane = inYUV;
	const uint8_t *uPlane;
	const uint8_t *vPlane;
	int row;
	int col;
	if (inYUV == NULL || outRGBA == NULL || cw <= 0 || ch <= 0)
	{
		return;
	}
	uPlane = yPlane + (size_t)width * height;
	vPlane = uPlane + (size_t)cw * ch;
	for (row = 0; row < height; row++)
	{
		int cr = chroma_index(row, ch);
		for (col = 0; col < width; col++)
		{
			int cc = chroma_index(col, cw);
			yuv_to_rgba(yPlane[(size_t)row * width + col], uPlane[(size_t)cr * cw + cc], vPlane[(size_t)cr * cw + cc],
				outRGBA + ((size_t)row * width + col) * 4);
		}
	}
}

TM_EXPORT void RGBA32toYUV420P(int width, int height, const uint8_t *inRGB, uint8_t *outYUV)
{
	int cw = width / 2;
	if (inRGB == NULL || outYUV == NULL || width < 2 || height < 2)
	{
		return;
	}
	tm_rgb_to_yuv420p(inRGB, 4, width, height, outYUV, width,
		outYUV + (size_t)width * height, cw,
		outYUV + (size_t)width * height + (size_t)cw * (height / 2), cw);
}

TM_EXPORT void RGB24toYUV420P(int width, int height, const uint8_t *inRGB, uint8_t *outYUV)
{
	int cw = width / 2;
	if (inRGB == NULL || outYUV == NULL || width < 2 || height < 2)
	{
		return;
	}
	tm_rgb_to_yuv420p(inRGB, 3, width, height, outYUV, width,
		outYUV + (size_t)width * height, cw,
		outYUV + (size_t)width * height + (size_t)cw * (height / 2), cw);
}

/* YUY2 to packed RGB, 3 or 4 bytes a pixel. */
static void yuy2_to_rgb(int width, int height, const uint8_t *in, uint8_t *out, int bytesPerPixel)
{
	uint8_t rgba[4];
	size_t i;
	size_t pixels = (size_t)width * height;
	for (i = 0; i < pixels; i++)
	{
		const uint8_t *pair = in + (i / 2) * 4;
		yuv_to_rgba(in[i * 2], pair[1], pair[3], rgba);
		out[i * bytesPerPixel] = rgba[0];
		out[i * bytesPerPixel + 1] = rgba[1];
		out[i * bytesPerPixel + 2] = rgba[2];
		if (bytesPerPixel == 4)
		{
			out[i * bytesPerPixel + 3] = 255;
		}
	}
}

TM_EXPORT void ConvertYUY2toRGB24(int width, int height, const uint8_t *inYUV, uint8_t *outRGB,
	BOOL32 useOpenGL, BOOL32 useMMX)
{
	(void)useOpenGL;
	(void)useMMX;
	if (inYUV == NULL || outRGB == NULL || width <= 0 || height <= 0)
	{
		return;
	}
	yuy2_to_rgb(width, height, inYUV, outRGB, 3);
}

/* YUY2 to RGBA32 (outRGBA) and to YUV420P (auxData); the callers pass a null array for an output they
 * don't want. */
TM_EXPORT void ConvertYUY2toRGBA32(int width, int height, const uint8_t *inYUV, uint8_t *outRGBA,
	uint8_t *auxData, BOOL32 useOpenGL, BOOL32 useMMX, BOOL32 useAlpha)
{
	int cw = width / 2;
	int row;
	int col;
	(void)useOpenGL;
	(void)useMMX;
	(void)useAlpha;
	if (inYUV == NULL || width < 2 || height < 2)
	{
		return;
	}
	if (outRGBA != NULL)
	{
		yuy2_to_rgb(width, height, inYUV, outRGBA, 4);
	}
	if (auxData != NULL)
	{
		uint8_t *u = auxData + (size_t)width * height;
		uint8_t *v = u + (size_t)cw * (height / 2);
		for (row = 0; row < height; row++)
		{
			const uint8_t *line = inYUV + (size_t)row * width * 2;
			for (col = 0; col < width; col++)
			{
				auxData[(size_t)row * width + col] = line[col * 2];
			}
		}
		for (row = 0; row < height / 2; row++)
		{
			const uint8_t *line0 = inYUV + (size_t)(2 * row) * width * 2;
			const uint8_t *line1 = line0 + (size_t)width * 2;
			for (col = 0; col < cw; col++)
			{
				u[(size_t)row * cw + col] = (uint8_t)((line0[col * 4 + 1] + line1[col * 4 + 1] + 1) >> 1);
				v[(size_t)row * cw + col] = (uint8_t)((line0[col * 4 + 3] + line1[col * 4 + 3] + 1) >> 1);
			}
		}
	}
}
