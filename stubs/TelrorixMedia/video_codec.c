/*
 * Stand-in: video encoder, video decoder and MJPEG decoder of the stand-in for the maker's native
 * media library (libTelrorixMedia.so), written from the tree's calls. It hands on to Debian's
 * libavcodec: H.264 through libx264 (Annex B, parameter sets repeated on each key frame), decoding
 * with the H.264 and MJPEG decoders, and libswscale for the decoded picture.
 *
 * Output lengths (outLen, outSize): a positive value on entry is the capacity of the output array;
 * on return it holds the number of bytes written.
 */
#include <stdlib.h>
#include <string.h>
#include <libavcodec/avcodec.h>
#include <libavutil/imgutils.h>
#include <libavutil/log.h>
#include <libavutil/opt.h>
#include <libswscale/swscale.h>
#include "telrorix_media.h"

typedef struct
{
	AVCodecContext *context;
	AVFrame *frame;
	AVPacket *packet;
	int64_t pts;
} VideoEncoder;

typedef struct
{
	AVCodecContext *context;
	AVFrame *frame;
	AVPacket *packet;
	struct SwsContext *toRgba;
	struct SwsContext *toYuv;
	uint8_t *input;
	int inputCapacity;
	int width;
	int height;
} VideoDecoder;

TM_EXPORT void DoInitial(void)
{
	av_log_set_level(AV_LOG_ERROR);
}

TM_EXPORT void *VideoEncoderOpen(int width, int height, int colorBits, int fps, int bitrate, int bitrateMode,
	int iFrameInterval, BOOL32 enableFrameDrop, BOOL32 eableCabac)
{
	const AVCodec *codec = avcodec_find_encoder_by_name("libx264");
	VideoEncoder *encoder;
	AVCodecContext *c;
	(void)colorBits;
	(void)enableFrameDrop;
	if (codec == NULL || width <= 0 || height <= 0)
	{
		return NULL;
	}
	if (fps <= 0)
	{
		fps = 25;
	}
	encoder = calloc(1, sizeof(VideoEncoder));
	c = avcodec_alloc_context3(codec);
	encoder->context = c;
	c->width = width;
	c->height = height;
	c->pix_fmt = AV_PIX_FMT_YUV420P;
	c->time_base = (AVRational){ 1, fps };
	c->framerate = (AVRational){ fps, 1 };
	c->gop_size = iFrameInterval > 0 ? iFrameInterval : fps * 10;
	c->max_b_frames = 0;
	if (bitrate > 0)
	{
		c->bit_rate = bitrate;
		if (bitrateMode != 0)
		{
			c->rc_max_rate = bitrate;
			c->rc_buffer_size = bitrate;
		}
	}
	av_opt_set(c->priv_data, "preset", "veryfast", 0);
	av_opt_set(c->priv_data, "tune", "zerolatency", 0);
	av_opt_set(c->priv_data, "coder", eableCabac ? "cabac" : "cavlc", 0);
	av_opt_set_int(c->priv_data, "forced-idr", 1, 0);
	encoder->frame = av_frame_alloc();
	encoder->packet = av_packet_alloc();
	encoder->frame->format = c->pix_fmt;
	encoder->frame->width = width;
	encoder->frame->height = height;
	if (avcodec_open2(c, codec, NULL) < 0 || av_frame_get_buffer(encoder->frame, 0) < 0)
	{
		avcodec_free_context(&encoder->context);
		av_frame_free(&encoder->frame);
		av_packet_free(&encoder->packet);
		free(encoder);
		return NULL;
	}
	return encoder;
}

TM_EXPORT void VideoEncoderClose(void *handle)
{
	VideoEncoder *encoder = handle;
	if (encoder == NULL)
	{
		return;
	}
	avcodec_free_context(&encoder->context);
	av_frame_free(&encoder->frame);
	av_packet_free(&encoder->packet);
	free(encoder);
}

/* Encodes the picture already in encoder->frame and copies the packets it yields to output. */
static BOOL32 encode_frame(VideoEncoder *encoder, BOOL32 forceKeyFrame, uint8_t *output, int32_t *outLen)
{
	int capacity = *outLen;
	int written = 0;
	int ret;
	*outLen = 0;
	encoder->frame->pts = encoder->pts++;
	encoder->frame->pict_type = forceKeyFrame ? AV_PICTURE_TYPE_I : AV_PICTURE_TYPE_NONE;
	if (avcodec_send_frame(encoder->context, encoder->frame) < 0)
	{
		return 0;
	}
	while ((ret = avcodec_receive_packet(encoder->context, encoder->packet)) == 0)
	{
		if (capacity > 0 && written + encoder->packet->size > capacity)
		{
			av_packet_unref(encoder->packet);
			return 0;
		}
		memcpy(output + written, encoder->packet->data, encoder->packet->size);
		written += encoder->packet->size;
		av_packet_unref(encoder->packet);
	}
	*outLen = written;
	return written > 0;
}

TM_EXPORT BOOL32 VideoEncodeRGBA32(void *handle, const uint8_t *image, int fps, BOOL32 forceKeyFrame,
	uint8_t *outputBuffer, int32_t *outLen)
{
	VideoEncoder *encoder = handle;
	AVFrame *frame;
	(void)fps;
	if (encoder == NULL || image == NULL || outputBuffer == NULL || outLen == NULL)
	{
		return 0;
	}
	frame = encoder->frame;
	if (av_frame_make_writable(frame) < 0)
	{
		return 0;
	}
	tm_rgb_to_yuv420p(image, 4, frame->width, frame->height, frame->data[0], frame->linesize[0],
		frame->data[1], frame->linesize[1], frame->data[2], frame->linesize[2]);
	return encode_frame(encoder, forceKeyFrame, outputBuffer, outLen);
}

TM_EXPORT BOOL32 VideoEncodeYUV420P(void *handle, const uint8_t *image, int fps, BOOL32 forceKeyFrame,
	uint8_t *outputBuffer, int32_t *outLen)
{
	VideoEncoder *encoder = handle;
	AVFrame *frame;
	int width;
	int height;
	int cw;
	int row;
	(void)fps;
	if (encoder == NULL || image == NULL || outputBuffer == NULL || outLen == NULL)
	{
		return 0;
	}
	frame = encoder->frame;
	if (av_frame_make_writable(frame) < 0)
	{
		return 0;
	}
	width = frame->width;
	height = frame->height;
	cw = width / 2;
	for (row = 0; row < height; row++)
	{
		memcpy(frame->data[0] + (size_t)row * frame->linesize[0], image + (size_t)row * width, width);
	}
	for (row = 0; row < height / 2; row++)
	{
		const uint8_t *u = image + (size_t)width * height + (size_t)row * cw;
		memcpy(frame->data[1] + (size_t)row * frame->linesize[1], u, cw);
		memcpy(frame->data[2] + (size_t)row * frame->linesize[2], u + (size_t)cw * (height / 2), cw);
	}
	return encode_frame(encoder, forceKeyFrame, outputBuffer, outLen);
}

static VideoDecoder *open_decoder(enum AVCodecID id, int width, int height)
{
	const AVCodec *codec = avcodec_find_decoder(id);
	VideoDecoder *decoder;
	if (codec == NULL)
	{
		return NULL;
	}
	decoder = calloc(1, sizeof(VideoDecoder));
	decoder->context = avcodec_alloc_context3(codec);
	decoder->frame = av_frame_alloc();
	decoder->packet = av_packet_alloc();
	decoder->width = width;
	decoder->height = height;
	if (avcodec_open2(decoder->context, codec, NULL) < 0)
	{
		avcodec_free_context(&decoder->context);
		av_frame_free(&decoder->frame);
		av_packet_free(&decoder->packet);
		free(decoder);
		return NULL;
	}
	return decoder;
}

TM_EXPORT void *VideoDecoderOpen(int width, int height, int outPixFmt, int colorBits, BOOL32 isJpeg, BOOL32 isHW)
{
	(void)outPixFmt;
	(void)colorBits;
	(void)isHW;
	return open_decoder(isJpeg ? AV_CODEC_ID_MJPEG : AV_CODEC_ID_H264, width, height);
}

/* The GPU type picks no hardware here: decoding is always done in software. */
TM_EXPORT void *VideoDecoderOpen2(int which, int width, int height, int outPixFmt, int colorBits,
	BOOL32 isJpeg, BOOL32 isHW)
{
	(void)which;
	return VideoDecoderOpen(width, height, outPixFmt, colorBits, isJpeg, isHW);
}

TM_EXPORT void VideoDecoderClose(void *handle)
{
	VideoDecoder *decoder = handle;
	if (decoder == NULL)
	{
		return;
	}
	avcodec_free_context(&decoder->context);
	av_frame_free(&decoder->frame);
	av_packet_free(&decoder->packet);
	sws_freeContext(decoder->toRgba);
	sws_freeContext(decoder->toYuv);
	free(decoder->input);
	free(decoder);
}

/* Sends one packet and keeps the last picture it yields in decoder->frame. */
static int decode_packet(VideoDecoder *decoder, const uint8_t *data, int size)
{
	int got = 0;
	AVFrame *scratch;
	if (data == NULL || size <= 0)
	{
		return 0;
	}
	if (decoder->inputCapacity < size)
	{
		free(decoder->input);
		decoder->input = malloc((size_t)size + AV_INPUT_BUFFER_PADDING_SIZE);
		decoder->inputCapacity = size;
	}
	memcpy(decoder->input, data, size);
	memset(decoder->input + size, 0, AV_INPUT_BUFFER_PADDING_SIZE);
	decoder->packet->data = decoder->input;
	decoder->packet->size = size;
	if (avcodec_send_packet(decoder->context, decoder->packet) < 0)
	{
		return 0;
	}
	scratch = av_frame_alloc();
	while (avcodec_receive_frame(decoder->context, scratch) == 0)
	{
		av_frame_unref(decoder->frame);
		av_frame_move_ref(decoder->frame, scratch);
		got = 1;
	}
	av_frame_free(&scratch);
	return got;
}

static int output_width(VideoDecoder *decoder)
{
	return decoder->width > 0 ? decoder->width : decoder->frame->width;
}

static int output_height(VideoDecoder *decoder)
{
	return decoder->height > 0 ? decoder->height : decoder->frame->height;
}

/* Scales the decoded picture to the size the decoder was opened with (its own size when none was
 * given) in the asked pixel format. */
static void scale_picture(VideoDecoder *decoder, struct SwsContext **sws, enum AVPixelFormat format, uint8_t *output)
{
	AVFrame *frame = decoder->frame;
	int width = output_width(decoder);
	int height = output_height(decoder);
	uint8_t *planes[4];
	int strides[4];
	*sws = sws_getCachedContext(*sws, frame->width, frame->height, (enum AVPixelFormat)frame->format, width, height, format,
		SWS_BILINEAR, NULL, NULL, NULL);
	if (format == AV_PIX_FMT_YUV420P)
	{
		planes[0] = output;
		planes[1] = output + (size_t)width * height;
		planes[2] = planes[1] + (size_t)(width / 2) * (height / 2);
		planes[3] = NULL;
		strides[0] = width;
		strides[1] = width / 2;
		strides[2] = width / 2;
		strides[3] = 0;
	}
	else
	{
		av_image_fill_arrays(planes, strides, output, format, width, height, 1);
	}
	sws_scale(*sws, (const uint8_t * const *)frame->data, frame->linesize, 0, frame->height, planes, strides);
}

TM_EXPORT BOOL32 VideoDecodeToRGBA32(void *handle, const uint8_t *frameData, int frameSize, uint8_t *outImage,
	int32_t *outSize)
{
	VideoDecoder *decoder = handle;
	int needed;
	if (decoder == NULL || outImage == NULL || outSize == NULL)
	{
		return 0;
	}
	if (!decode_packet(decoder, frameData, frameSize))
	{
		*outSize = 0;
		return 0;
	}
	needed = output_width(decoder) * output_height(decoder) * 4;
	if (*outSize > 0 && *outSize < needed)
	{
		*outSize = 0;
		return 0;
	}
	scale_picture(decoder, &decoder->toRgba, AV_PIX_FMT_RGBA, outImage);
	*outSize = needed;
	return 1;
}

TM_EXPORT void *OpenMJpegDecoder(int width, int height, BOOL32 useOpenGL, BOOL32 isStandalone)
{
	(void)useOpenGL;
	(void)isStandalone;
	return open_decoder(AV_CODEC_ID_MJPEG, width, height);
}

/* Decodes one JPEG picture to RGBA32 (outImage) and to YUV420P (auxImage) at the opened size; the
 * callers pass a null array for an output they don't want. */
TM_EXPORT BOOL32 DecodeMJpegToRGBA32(void *handle, const uint8_t *frameData, int frameSize, BOOL32 requireKeyFrame,
	uint8_t *outImage, uint8_t *auxImage)
{
	VideoDecoder *decoder = handle;
	(void)requireKeyFrame;
	if (decoder == NULL || !decode_packet(decoder, frameData, frameSize))
	{
		return 0;
	}
	if (outImage != NULL)
	{
		scale_picture(decoder, &decoder->toRgba, AV_PIX_FMT_RGBA, outImage);
	}
	if (auxImage != NULL)
	{
		scale_picture(decoder, &decoder->toYuv, AV_PIX_FMT_YUV420P, auxImage);
	}
	return 1;
}

TM_EXPORT void CloseMJpegDecoder(void *handle)
{
	VideoDecoderClose(handle);
}
