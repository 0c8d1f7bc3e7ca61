using System.Collections.Generic;

/// <summary>
/// Mixes several PCM frames of one length into one frame; Gain scales the result.
/// </summary>
interface IAudioMixer
{
	float Gain { get; set; }

	byte[] Mix(IList<byte[]> samples);
}
