/*
 * Stand-in: camera of the stand-in for the maker's native media library (libTelrorixMedia.so),
 * written from the tree's calls. There is one camera, index 0, and no real device: once started it
 * delivers a moving test pattern (scrolling colour bars) as YUV420P frames of the asked size through
 * the frame callback, at the asked rate, on its own thread until stopped.
 */
#include <errno.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "telrorix_media.h"

typedef void (*FrameCallback)(void *frame, int32_t length);

typedef struct
{
	int32_t Width;
	int32_t Height;
	int32_t Fps;
	int32_t CameraImageType;
	int32_t PixelFormat;
} CameraCapacity;

typedef struct
{
	pthread_mutex_t lock;
	pthread_cond_t wake;
	pthread_t thread;
	int threadAlive;
	int running;
	int rate;
	int width;
	int height;
	FrameCallback onFrame;
	uint8_t *buffer;
	int length;
	unsigned frameNumber;
} Camera;

static const uint8_t BarColours[8][3] =
{
	{ 235, 235, 235 }, { 235, 235, 16 }, { 16, 235, 235 }, { 16, 235, 16 },
	{ 235, 16, 235 }, { 235, 16, 16 }, { 16, 16, 235 }, { 16, 16, 16 }
};

static const int CapacitySizes[][2] =
{
	{ 160, 120 }, { 176, 144 }, { 320, 240 }, { 352, 288 }, { 640, 360 }, { 640, 480 },
	{ 800, 600 }, { 1280, 720 }, { 1920, 1080 }
};

static void draw_pattern(Camera *camera)
{
	int width = camera->width;
	int height = camera->height;
	int cw = width / 2;
	int shift = (int)(camera->frameNumber * 4u % (unsigned)width);
	uint8_t *yPlane = camera->buffer;
	uint8_t *uPlane = yPlane + (size_t)width * height;
	uint8_t *vPlane = uPlane + (size_t)cw * (height / 2);
	uint8_t yBar[8];
	uint8_t uBar[8];
	uint8_t vBar[8];
	int x;
	int row;
	for (x = 0; x < 8; x++)
	{
		tm_rgb_to_yuv(BarColours[x][0], BarColours[x][1], BarColours[x][2], &yBar[x], &uBar[x], &vBar[x]);
	}
	for (x = 0; x < width; x++)
	{
		yPlane[x] = yBar[(size_t)((x + shift) % width) * 8 / width];
	}
	for (row = 1; row < height; row++)
	{
		memcpy(yPlane + (size_t)row * width, yPlane, width);
	}
	for (x = 0; x < cw; x++)
	{
		int bar = (int)((size_t)((2 * x + shift) % width) * 8 / width);
		uPlane[x] = uBar[bar];
		vPlane[x] = vBar[bar];
	}
	for (row = 1; row < height / 2; row++)
	{
		memcpy(uPlane + (size_t)row * cw, uPlane, cw);
		memcpy(vPlane + (size_t)row * cw, vPlane, cw);
	}
}

static void add_nanoseconds(struct timespec *when, long nanoseconds)
{
	when->tv_nsec += nanoseconds;
	while (when->tv_nsec >= 1000000000L)
	{
		when->tv_nsec -= 1000000000L;
		when->tv_sec++;
	}
}

/* A late frame moves the schedule on instead of sending a burst of frames. */
static void catch_up(struct timespec *next)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	if (next->tv_sec < now.tv_sec || (next->tv_sec == now.tv_sec && next->tv_nsec < now.tv_nsec))
	{
		*next = now;
	}
}

static void *capture_loop(void *argument)
{
	Camera *camera = argument;
	struct timespec next;
	clock_gettime(CLOCK_MONOTONIC, &next);
	pthread_mutex_lock(&camera->lock);
	while (camera->running)
	{
		FrameCallback onFrame = camera->onFrame;
		pthread_mutex_unlock(&camera->lock);
		draw_pattern(camera);
		camera->frameNumber++;
		if (onFrame != NULL)
		{
			onFrame(camera->buffer, camera->length);
		}
		pthread_mutex_lock(&camera->lock);
		add_nanoseconds(&next, 1000000000L / camera->rate);
		catch_up(&next);
		while (camera->running && pthread_cond_timedwait(&camera->wake, &camera->lock, &next) != ETIMEDOUT)
		{
		}
	}
	pthread_mutex_unlock(&camera->lock);
	return NULL;
}

/* faultCode gets the image type of the frames (TM_IMAGE_I420), or -1 when there is no such camera. */
TM_EXPORT void *VideoCapInit(int index, int rate, int width, int height, FrameCallback onFetchRgba,
	int32_t *faultCode)
{
	Camera *camera;
	pthread_condattr_t attributes;
	if (index != 0 || width < 2 || height < 2)
	{
		if (faultCode != NULL)
		{
			*faultCode = -1;
		}
		return NULL;
	}
	camera = calloc(1, sizeof(Camera));
	pthread_mutex_init(&camera->lock, NULL);
	pthread_condattr_init(&attributes);
	pthread_condattr_setclock(&attributes, CLOCK_MONOTONIC);
	pthread_cond_init(&camera->wake, &attributes);
	pthread_condattr_destroy(&attributes);
	camera->rate = rate > 0 ? rate : 30;
	camera->width = width;
	camera->height = height;
	camera->onFrame = onFetchRgba;
	camera->length = width * height + 2 * (width / 2) * (height / 2);
	camera->buffer = malloc((size_t)camera->length);
	if (faultCode != NULL)
	{
		*faultCode = TM_IMAGE_I420;
	}
	return camera;
}

TM_EXPORT BOOL32 VideoCapStart(void *context)
{
	Camera *camera = context;
	BOOL32 started = 1;
	if (camera == NULL)
	{
		return 0;
	}
	pthread_mutex_lock(&camera->lock);
	if (!camera->running)
	{
		if (camera->threadAlive)
		{
			pthread_mutex_unlock(&camera->lock);
			pthread_join(camera->thread, NULL);
			pthread_mutex_lock(&camera->lock);
			camera->threadAlive = 0;
		}
		camera->running = 1;
		if (pthread_create(&camera->thread, NULL, capture_loop, camera) != 0)
		{
			camera->running = 0;
			started = 0;
		}
		else
		{
			camera->threadAlive = 1;
		}
	}
	pthread_mutex_unlock(&camera->lock);
	return started;
}

/* Stops the frames; called from the frame callback itself it only asks the thread to end. */
TM_EXPORT void VideoCapStop(void *context)
{
	Camera *camera = context;
	int join;
	if (camera == NULL)
	{
		return;
	}
	pthread_mutex_lock(&camera->lock);
	camera->running = 0;
	pthread_cond_broadcast(&camera->wake);
	join = camera->threadAlive && !pthread_equal(camera->thread, pthread_self());
	if (join)
	{
		camera->threadAlive = 0;
	}
	pthread_mutex_unlock(&camera->lock);
	if (join)
	{
		pthread_join(camera->thread, NULL);
	}
}

TM_EXPORT void VideoCapRelease(void *context)
{
	Camera *camera = context;
	if (camera == NULL)
	{
		return;
	}
	VideoCapStop(camera);
	if (camera->threadAlive)
	{
		pthread_join(camera->thread, NULL);
	}
	pthread_mutex_destroy(&camera->lock);
	pthread_cond_destroy(&camera->wake);
	free(camera->buffer);
	free(camera);
}

TM_EXPORT void VideoChangeFps(void *context, int rate)
{
	Camera *camera = context;
	if (camera == NULL || rate <= 0)
	{
		return;
	}
	pthread_mutex_lock(&camera->lock);
	camera->rate = rate;
	pthread_mutex_unlock(&camera->lock);
}

/* Fills up to *length entries for camera 0 and sets *length to the number filled. */
TM_EXPORT BOOL32 GetCameraCapacity(int index, CameraCapacity *capacities, int32_t *length)
{
	int count = (int)(sizeof(CapacitySizes) / sizeof(CapacitySizes[0]));
	int i;
	if (length == NULL)
	{
		return 0;
	}
	if (index != 0 || capacities == NULL)
	{
		*length = 0;
		return 0;
	}
	if (count > *length)
	{
		count = *length;
	}
	for (i = 0; i < count; i++)
	{
		capacities[i].Width = CapacitySizes[i][0];
		capacities[i].Height = CapacitySizes[i][1];
		capacities[i].Fps = 30;
		capacities[i].CameraImageType = TM_IMAGE_I420;
		capacities[i].PixelFormat = TM_FOURCC_YU12;
	}
	*length = count;
	return 1;
}
