/*
 * Stand-in: audio device with echo cancelling of the stand-in for the maker's native media library
 * (libTelrorixMedia.so), written from the tree's calls. There is one microphone and one speaker,
 * index 0, and no real device: once started, a thread calls the capture callback every 20 ms with a
 * frame of a quiet 440 Hz tone (16-bit mono at the asked rate; 320 bytes at 8 kHz) and then asks the
 * playback callback for a frame of the same size, which it drops, until stopped. The processing
 * options (gain, noise suppression, gain control, echo cancelling, voice detection) are taken and
 * change nothing.
 */
#include <errno.h>
#include <math.h>
#include <pthread.h>
#include <string.h>
#include <time.h>
#include "telrorix_media.h"

typedef void (*CbAudioIn)(void *audio, int32_t *length, int64_t timeStamp);
typedef void (*CbAudioOut)(void *audio, int32_t *length);

typedef struct
{
	int32_t MicrophoneValid;
	int32_t SpeakerValid;
} AudioDeviceState;

#define FRAME_MS 20
#define BUFFER_BYTES 8192
#define TONE_HZ 440.0
#define TONE_AMPLITUDE 300.0

static pthread_mutex_t audioLock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t audioWake;
static pthread_once_t audioOnce = PTHREAD_ONCE_INIT;
static pthread_t audioThread;
static int threadAlive;
static int running;
static CbAudioIn onAudioIn;
static CbAudioOut onAudioOut;
static int playbackDevice;
static int recordDevice;
static unsigned sampleRate = 8000;
static int16_t captureFrame[BUFFER_BYTES / 2];
static int16_t playbackFrame[BUFFER_BYTES / 2];

static void init_wake(void)
{
	pthread_condattr_t attributes;
	pthread_condattr_init(&attributes);
	pthread_condattr_setclock(&attributes, CLOCK_MONOTONIC);
	pthread_cond_init(&audioWake, &attributes);
	pthread_condattr_destroy(&attributes);
}

static int64_t milliseconds(const struct timespec *when)
{
	return (int64_t)when->tv_sec * 1000 + when->tv_nsec / 1000000;
}

static void *audio_loop(void *argument)
{
	struct timespec next;
	double phase = 0.0;
	(void)argument;
	clock_gettime(CLOCK_MONOTONIC, &next);
	pthread_mutex_lock(&audioLock);
	while (running)
	{
		CbAudioIn in = recordDevice == 0 ? onAudioIn : NULL;
		CbAudioOut out = playbackDevice == 0 ? onAudioOut : NULL;
		int samples = (int)(sampleRate * FRAME_MS / 1000);
		double step = 2.0 * M_PI * TONE_HZ / sampleRate;
		int32_t length;
		int i;
		pthread_mutex_unlock(&audioLock);
		for (i = 0; i < samples; i++)
		{
			captureFrame[i] = (int16_t)(TONE_AMPLITUDE * sin(phase));
			phase = fmod(phase + step, 2.0 * M_PI);
		}
		if (in != NULL)
		{
			length = samples * 2;
			in(captureFrame, &length, milliseconds(&next));
		}
		if (out != NULL)
		{
			length = samples * 2;
			out(playbackFrame, &length);
		}
		pthread_mutex_lock(&audioLock);
		next.tv_nsec += FRAME_MS * 1000000L;
		if (next.tv_nsec >= 1000000000L)
		{
			next.tv_nsec -= 1000000000L;
			next.tv_sec++;
		}
		while (running && pthread_cond_timedwait(&audioWake, &audioLock, &next) != ETIMEDOUT)
		{
		}
	}
	pthread_mutex_unlock(&audioLock);
	return NULL;
}

TM_EXPORT BOOL32 MyAudioAECSetOpitons(int GainLevel, BOOL32 denoise, BOOL32 agc, BOOL32 aec, BOOL32 vad)
{
	(void)GainLevel;
	(void)denoise;
	(void)agc;
	(void)aec;
	(void)vad;
	return 1;
}

/* Device index 0 is the only device of each kind; -1 leaves that kind out. */
TM_EXPORT BOOL32 MyAudioAECSetSoundDevices(int playbackDevIdx, int recordDevIdx, uint32_t recordSampleRate)
{
	if (playbackDevIdx < -1 || playbackDevIdx > 0 || recordDevIdx < -1 || recordDevIdx > 0
		|| recordSampleRate < 8000 || recordSampleRate > 48000)
	{
		return 0;
	}
	pthread_mutex_lock(&audioLock);
	playbackDevice = playbackDevIdx;
	recordDevice = recordDevIdx;
	sampleRate = recordSampleRate;
	pthread_mutex_unlock(&audioLock);
	return 1;
}

TM_EXPORT BOOL32 MyAudioAECInit(CbAudioIn audioIn, CbAudioOut requestAudioOut)
{
	pthread_mutex_lock(&audioLock);
	onAudioIn = audioIn;
	onAudioOut = requestAudioOut;
	pthread_mutex_unlock(&audioLock);
	return 1;
}

/* Starts the device thread; true when a microphone or a speaker runs. */
TM_EXPORT BOOL32 MyAudioAECStart(void)
{
	BOOL32 started;
	pthread_once(&audioOnce, init_wake);
	pthread_mutex_lock(&audioLock);
	if (!running && (recordDevice == 0 || playbackDevice == 0))
	{
		if (threadAlive)
		{
			pthread_mutex_unlock(&audioLock);
			pthread_join(audioThread, NULL);
			pthread_mutex_lock(&audioLock);
			threadAlive = 0;
		}
		running = 1;
		if (pthread_create(&audioThread, NULL, audio_loop, NULL) != 0)
		{
			running = 0;
		}
		else
		{
			threadAlive = 1;
		}
	}
	started = running;
	pthread_mutex_unlock(&audioLock);
	return started;
}

TM_EXPORT AudioDeviceState MyAudioAECStart2(void)
{
	AudioDeviceState state;
	BOOL32 started = MyAudioAECStart();
	pthread_mutex_lock(&audioLock);
	state.MicrophoneValid = started && recordDevice == 0;
	state.SpeakerValid = started && playbackDevice == 0;
	pthread_mutex_unlock(&audioLock);
	return state;
}

/* Stops the device thread; called from a callback itself it only asks the thread to end. */
TM_EXPORT BOOL32 MyAudioAECStop(void)
{
	int join;
	pthread_once(&audioOnce, init_wake);
	pthread_mutex_lock(&audioLock);
	running = 0;
	pthread_cond_broadcast(&audioWake);
	join = threadAlive && !pthread_equal(audioThread, pthread_self());
	if (join)
	{
		threadAlive = 0;
	}
	pthread_mutex_unlock(&audioLock);
	if (join)
	{
		pthread_join(audioThread, NULL);
	}
	return 1;
}

TM_EXPORT BOOL32 MyAudioAECExit(void)
{
	MyAudioAECStop();
	pthread_mutex_lock(&audioLock);
	onAudioIn = NULL;
	onAudioOut = NULL;
	pthread_mutex_unlock(&audioLock);
	return 1;
}

/* The name buffer is the managed char[], one byte a character. */
TM_EXPORT BOOL32 MyAudioGetInDeviceName(char *name)
{
	if (name == NULL)
	{
		return 0;
	}
	strcpy(name, "Stand-in microphone");
	return 1;
}

TM_EXPORT BOOL32 MyAudioGetOutDeviceName(char *name)
{
	if (name == NULL)
	{
		return 0;
	}
	strcpy(name, "Stand-in speaker");
	return 1;
}
