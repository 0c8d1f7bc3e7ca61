/*
 * Stand-in: Speex encoder and decoder of the stand-in for the maker's native media library
 * (libTelrorixMedia.so), written from the tree's calls. It hands on to Debian's libspeex.
 *
 * PCM is 16-bit little-endian. frameSize is the number of samples a call takes (encoder, per channel)
 * or gives (decoder); zero or less means one Speex frame (160 samples at 8 kHz, 320 at 16 kHz, 640 at
 * 32 kHz). The sample rate picks the Speex mode. The decoder gives mono, so the encoder mixes more
 * channels down to one.
 */
#include <stdlib.h>
#include <string.h>
#include <speex/speex.h>
#include "telrorix_media.h"

typedef struct
{
	void *state;
	SpeexBits bits;
	int channels;
	int speexFrame;
	int callSamples;
	spx_int16_t *mono;
} SpeexCodec;

static const SpeexMode *mode_for_rate(int sampleRate)
{
	if (sampleRate <= 8000)
	{
		return speex_lib_get_mode(SPEEX_MODEID_NB);
	}
	if (sampleRate <= 16000)
	{
		return speex_lib_get_mode(SPEEX_MODEID_WB);
	}
	return speex_lib_get_mode(SPEEX_MODEID_UWB);
}

static SpeexCodec *new_codec(void *state, int channels, int sampleRate, int frameSize, int isEncoder)
{
	SpeexCodec *codec = calloc(1, sizeof(SpeexCodec));
	spx_int32_t rate = sampleRate;
	codec->state = state;
	codec->channels = channels > 0 ? channels : 1;
	speex_bits_init(&codec->bits);
	if (isEncoder)
	{
		speex_encoder_ctl(state, SPEEX_GET_FRAME_SIZE, &codec->speexFrame);
		speex_encoder_ctl(state, SPEEX_SET_SAMPLING_RATE, &rate);
	}
	else
	{
		speex_decoder_ctl(state, SPEEX_GET_FRAME_SIZE, &codec->speexFrame);
		speex_decoder_ctl(state, SPEEX_SET_SAMPLING_RATE, &rate);
	}
	codec->callSamples = frameSize > 0 ? frameSize : codec->speexFrame;
	codec->mono = calloc((size_t)codec->speexFrame, sizeof(spx_int16_t));
	return codec;
}

static void free_codec(SpeexCodec *codec, int isEncoder)
{
	if (codec == NULL)
	{
		return;
	}
	if (isEncoder)
	{
		speex_encoder_destroy(codec->state);
	}
	else
	{
		speex_decoder_destroy(codec->state);
	}
	speex_bits_destroy(&codec->bits);
	free(codec->mono);
	free(codec);
}

TM_EXPORT void *SpeexEncoderInitialize2(int channels, int sampleRate, int quality, int frameSize, BOOL32 useVad,
	BOOL32 useMono)
{
	void *state = speex_encoder_init(mode_for_rate(sampleRate));
	spx_int32_t value;
	(void)useMono;
	if (state == NULL)
	{
		return NULL;
	}
	value = quality;
	speex_encoder_ctl(state, SPEEX_SET_QUALITY, &value);
	value = useVad ? 1 : 0;
	speex_encoder_ctl(state, SPEEX_SET_VAD, &value);
	return new_codec(state, channels, sampleRate, frameSize, 1);
}

TM_EXPORT void SpeexEncoderDispose(void *encoder)
{
	free_codec(encoder, 1);
}

/* Encodes frameSize samples (per channel) from input and returns the number of bytes written to
 * encodedData. */
TM_EXPORT int SpeexEncode2(void *handle, const uint8_t *input, uint8_t *encodedData)
{
	SpeexCodec *codec = handle;
	const spx_int16_t *pcm = (const spx_int16_t *)input;
	int frames;
	int f;
	int i;
	int c;
	if (codec == NULL || input == NULL || encodedData == NULL)
	{
		return 0;
	}
	frames = codec->callSamples / codec->speexFrame;
	speex_bits_reset(&codec->bits);
	for (f = 0; f < frames; f++)
	{
		const spx_int16_t *src = pcm + (size_t)f * codec->speexFrame * codec->channels;
		for (i = 0; i < codec->speexFrame; i++)
		{
			int sum = 0;
			for (c = 0; c < codec->channels; c++)
			{
				sum += src[i * codec->channels + c];
			}
			codec->mono[i] = (spx_int16_t)(sum / codec->channels);
		}
		speex_encode_int(codec->state, codec->mono, &codec->bits);
	}
	return speex_bits_write(&codec->bits, (char *)encodedData, speex_bits_nbytes(&codec->bits));
}

TM_EXPORT void *SpeexDecoderInitialize2(int sampleRate, int frameSize)
{
	void *state = speex_decoder_init(mode_for_rate(sampleRate));
	spx_int32_t enhance = 1;
	if (state == NULL)
	{
		return NULL;
	}
	speex_decoder_ctl(state, SPEEX_SET_ENH, &enhance);
	return new_codec(state, 1, sampleRate, frameSize, 0);
}

TM_EXPORT void SpeexDecoderDispose(void *decoder)
{
	free_codec(decoder, 0);
}

/* Decodes dataSize bytes into frameSize mono samples in outData; what the data doesn't cover is
 * silence. Empty data conceals a lost packet. */
TM_EXPORT void SpeexDecode2(void *handle, const uint8_t *encodedData, int dataSize, uint8_t *outData)
{
	SpeexCodec *codec = handle;
	spx_int16_t *pcm = (spx_int16_t *)outData;
	int frames;
	int f;
	if (codec == NULL || outData == NULL)
	{
		return;
	}
	frames = codec->callSamples / codec->speexFrame;
	memset(outData, 0, (size_t)codec->callSamples * sizeof(spx_int16_t));
	if (encodedData == NULL || dataSize <= 0)
	{
		for (f = 0; f < frames; f++)
		{
			speex_decode_int(codec->state, NULL, pcm + (size_t)f * codec->speexFrame);
		}
		return;
	}
	speex_bits_read_from(&codec->bits, (const char *)encodedData, dataSize);
	for (f = 0; f < frames; f++)
	{
		if (speex_decode_int(codec->state, &codec->bits, pcm + (size_t)f * codec->speexFrame) != 0)
		{
			memset(pcm + (size_t)f * codec->speexFrame, 0, (size_t)codec->speexFrame * sizeof(spx_int16_t));
			break;
		}
	}
}
