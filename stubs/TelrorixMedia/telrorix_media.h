/*
 * Stand-in: shared declarations of the stand-in for the maker's native media library
 * (libTelrorixMedia.so), written from the tree's calls (004_SOLTADEX MediaInterop/MediaNativeBridge.cs
 * and ScreenCapture/FrameGrabber.cs).
 *
 * A C# bool crosses P/Invoke as a 4-byte BOOL, so every bool parameter and result here is an int32_t.
 * Pixel layouts: RGBA32 is R,G,B,A bytes; RGB24 is R,G,B bytes; YUV420P is the Y plane (w*h), then
 * the U plane and the V plane ((w/2)*(h/2) each), BT.601 limited range; YUY2 is Y0,U,Y1,V.
 */
#ifndef TELRORIX_MEDIA_H
#define TELRORIX_MEDIA_H

#include <stdint.h>

#define TM_EXPORT __attribute__((visibility("default")))

typedef int32_t BOOL32;

/* Image type the camera reports through VideoCapInit's fault code and CameraCapacity.CameraImageType:
 * the frames it delivers are YUV420P (I420). The managed CameraImageType enum must give I420 this
 * value; -1 means the format is not usable. */
#define TM_IMAGE_I420 3
/* V4L2 fourcc of YUV420P ('YU12'), reported in CameraCapacity.PixelFormat. */
#define TM_FOURCC_YU12 0x32315559

void tm_rgb_to_yuv420p(const uint8_t *src, int bytesPerPixel, int width, int height,
	uint8_t *y, int yStride, uint8_t *u, int uStride, uint8_t *v, int vStride);
void tm_rgb_to_yuv(int r, int g, int b, uint8_t *y, uint8_t *u, uint8_t *v);

#endif
