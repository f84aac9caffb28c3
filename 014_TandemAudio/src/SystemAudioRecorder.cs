/*
 * Captures whatever the system is playing through WASAPI loopback, turns it into mono 16-bit PCM
 * with automatic gain, and sends it out as base64 chunks through an event. SystemAudioRecorder
 * creates a LoopbackRecorder and passes its own DataReady as the output callback. On each capture
 * callback, the raw bytes go into a buffer. They are then pulled through the ToMonoSampleProvider,
 * AGCSampleProvider and 16-bit conversion chain into a final buffer, which is drained into
 * DataReady. After starting, a background task polls for up to 4.5 s for real audio, then reports
 * either the sample rate or a recording error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Diagnostics;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Microsoft.Extensions.Logging;

namespace Tandem.Audio;

// Simple sliding RMS power meter
internal class SlidingWindowMeter
{
/// <summary>
/// Ring buffer of the most recent samples; squaredSum is the running sum of squares of the samples
/// currently held in it.
/// </summary>
private float[] window;
private float squaredSum;
private int position;
private bool isFull;


public SlidingWindowMeter(int windowSize)
{
	window = new float[windowSize];
}

public void AddSample(float sample)
{
	// Once the ring has wrapped, the sample at position is about to be overwritten, so its square
	// leaves the sum. Before that, the slots are still zero and there is nothing to remove.
	if (isFull)
	{
		squaredSum -= window[position] * window[position];
	}

	squaredSum += sample * sample;

	window[position] = sample;
	position++;

	if (position == window.Length)
	{
		position = 0;
		isFull = true;
	}

	// Any value below 1e-6, including small negative drift from repeated float subtraction,
	// becomes 0, so Rms never takes the square root of a negative number.
	if (squaredSum < 0.000001f)
		squaredSum = 0f; // avoid causing denormals
}

public float Rms
{
	get
	{
		// Divides by the full window length even before the window fills, so early readings run
		// low. With a 4800-sample window and 480 samples of 0.5, the sum is 120 and 120/4800 =
		// 0.025, giving RMS 0.158 rather than 0.5.
		return (float)Math.Sqrt(squaredSum / window.Length);
	}
}

// Root mean square to dB
public float AmplitudeDecibels
{
	get
	{
		// Rms 0.1 gives -20 dB. Rms 0 gives negative infinity, which is why AGCSampleProvider
		// checks Rms before reading this.
		return (float)(20f * Math.Log10(Rms));
	}
}
}


/**
* Simple Automatic Gain Control, targets around -27 dB
*/
internal class AGCSampleProvider : ISampleProvider
{
const float targetAmplitudeDecibels = -27f;
const float slidingWindowDurationSeconds = 0.1f;
const float attackSeconds = 0.1f;
const float releaseSeconds = 5;
/// <summary>
/// Gain limits of 0.3 and 3.0 correspond to about -10.5 dB and +9.5 dB.
/// </summary>
const float minGain = 0.3f;
const float maxGain = 3.0f;

private ISampleProvider sourceProvider;
private SlidingWindowMeter powerMeter;
private float gain = 1.0f;


public AGCSampleProvider(ISampleProvider sourceProvider)
{
	if (sourceProvider.WaveFormat.Channels != 1)
	{
		throw new ArgumentException("Source must be mono");
	}

	if (sourceProvider.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
	{
		throw new ArgumentException("Source must be IEEE float");
	}

	this.sourceProvider = sourceProvider;
	// Window length in samples. At 48000 Hz, 0.1 s gives 4800.
	this.powerMeter = new(
		(int)(sourceProvider.WaveFormat.SampleRate * slidingWindowDurationSeconds)
	);
}


public WaveFormat WaveFormat
{
	get { return sourceProvider.WaveFormat; }
}

private float Clamp(float v, float min, float max)
{
	if (v < min)
		return min;
	else if (v > max)
		return max;
	else
		return v;
}

/// <summary>
/// Each sample is multiplied by the current gain and then fed to the meter. The meter therefore
/// measures the output, and the gain is corrected sample by sample in a feedback loop.
/// </summary>
public int Read(float[] buffer, int offset, int count)
{
	var previousGain = this.gain;

	var read = sourceProvider.Read(buffer, offset, count);
	var deltaTime = 1f / (sourceProvider.WaveFormat.SampleRate);

	for (int i = 0; i < read; i++)
	{
		buffer[offset + i] *= this.gain;

		this.powerMeter.AddSample(buffer[offset + i]);

		// A silent window restores the gain held at the start of this call and skips adjustment,
		// so silence never drives the gain toward maxGain.
		if (this.powerMeter.Rms <= 0)
		{
			// Very quiet, no need to attack or release
			this.gain = previousGain;

			continue;
		}

		var sampleAmplitudeDecibels = this.powerMeter.AmplitudeDecibels;

		// The dB difference is added straight to the linear gain, scaled by time. At 48 kHz a
		// level of -37 dB gives +10, adding 10/48000/5 per sample, or 2.0 per second. A level of
		// -17 dB gives -10, which removes 100 per second, so the gain falls to minGain almost at
		// once.
		var gainChangeTargetDb = targetAmplitudeDecibels - sampleAmplitudeDecibels;

		if (gainChangeTargetDb > 0)
		{
			this.gain += (gainChangeTargetDb * deltaTime) / releaseSeconds;
		}
		else
		{
			this.gain += (gainChangeTargetDb * deltaTime) / attackSeconds;
		}

		// Keeps the gain within 0.3 to 3.0 after every sample, whatever the step size.
		this.gain = Clamp(this.gain, minGain, maxGain);
	}

	return read;
}
}

/// <summary>
/// Contract polled by SystemAudioRecorder: after StartRecording, IsRecording is checked repeatedly
/// to learn whether audio is actually arriving.
/// </summary>
internal interface IRecorder: IDisposable
{
void StartRecording();
void StopRecording();

public bool IsRecording { get; }

WaveFormat WaveFormat { get; }
}


/// <summary>
/// Wraps one WASAPI loopback capture. Each DataAvailable event is processed synchronously and
/// forwarded through outputReadyHandler as mono 16-bit bytes.
/// </summary>
internal class LoopbackRecorder : IRecorder
{
private Action<byte[]> outputReadyHandler;
private WasapiLoopbackCapture? loopbackCapture;

private BufferedWaveProvider? rawLoopbackBuffer;
private IWaveProvider? loopbackStream;
private BufferedWaveProvider? finalLoopbackBuffer;

/// <summary>
/// Set on the first non-empty capture callback and never cleared; IsRecording depends on it.
/// </summary>
private bool gotLoopbackBytes;
private bool disposed;

private ILogger<LoopbackRecorder>? logger = null;

public LoopbackRecorder(Action<byte[]> outputReadyHandler, ILogger<LoopbackRecorder>? logger)
{
	this.logger = logger;
	this.outputReadyHandler = outputReadyHandler;
	this.loopbackCapture = new WasapiLoopbackCapture();
	this.loopbackCapture.DataAvailable += Loopback_DataAvailable;

	rawLoopbackBuffer = new BufferedWaveProvider(loopbackCapture.WaveFormat);
	// With ReadFully off, Read returns only the bytes actually buffered instead of padding with
	// silence, so downstream stages see true counts.
	rawLoopbackBuffer.ReadFully = false;

	// Chain: raw capture bytes become float samples, then a channel average, then AGC, then
	// 16-bit. AGCSampleProvider requires mono float, which ToMonoSampleProvider guarantees.
	var agcInput = new ToMonoSampleProvider(
		rawLoopbackBuffer.ToSampleProvider()
	);
	var agcOut = new AGCSampleProvider(agcInput);
	this.loopbackStream = agcOut.ToWaveProvider16();

	// Holds mono 16-bit output at the capture sample rate until outputFinalMix drains it.
	this.finalLoopbackBuffer = new BufferedWaveProvider(loopbackStream.WaveFormat);
	this.finalLoopbackBuffer.ReadFully = false;

	var _mixedOutputFormat = this.loopbackStream.WaveFormat;
}

~LoopbackRecorder()
{
	Dispose(false);
}

public void Dispose()
{
	Dispose(true);
	GC.SuppressFinalize(this);
}

protected virtual void Dispose(bool disposing)
{
	if (disposed)
		return;

	if (disposing)
	{
		// Dispose of managed resources
		this.StopRecording();
		// StopRecording above runs before disposed is set at the end of this method; otherwise its
		// early return would skip it.
		loopbackCapture?.Dispose();
		rawLoopbackBuffer?.ClearBuffer();
		finalLoopbackBuffer?.ClearBuffer();
	}

	// Dispose of unmanaged resources
	else
	{
		try
		{
			loopbackCapture?.StopRecording();
			loopbackCapture?.Dispose();
		}catch{
			// Ignore any exceptions during disposal
		}
	}

	disposed = true;
}

public void StartRecording()
{
	if (disposed)
		throw new ObjectDisposedException("LoopbackRecorder");

	loopbackCapture!.StartRecording();
}

public void StopRecording()
{
	if (disposed)
		return;

	loopbackCapture?.StopRecording();
}

/// <summary>
/// Runs on the capture's callback thread. Exceptions are logged rather than rethrown so they do not
/// propagate out of the capture callback.
/// </summary>
private void Loopback_DataAvailable(object? sender, WaveInEventArgs e)
{
	if (e.BytesRecorded == 0)
		return;

	this.gotLoopbackBytes = true;

	try
	{
		this.rawLoopbackBuffer!.AddSamples(e.Buffer, 0, e.BytesRecorded);
		this.convert(this.rawLoopbackBuffer, this.loopbackStream!, this.finalLoopbackBuffer!);

		this.outputFinalMix();
	}
	catch (Exception ex)
	{
		logger?.LogWarning(ex, "Error when handling audio data");
	}
}

public bool IsRecording
{
	// A Capturing state alone is not enough; at least one non-empty callback must also have
	// arrived.
	get { return !disposed && this.loopbackCapture?.CaptureState == CaptureState.Capturing && this.gotLoopbackBytes; }
}

public WaveFormat WaveFormat
{
	get
	{
		if (disposed)
			throw new ObjectDisposedException("LoopbackRecorder");
		return this.finalLoopbackBuffer!.WaveFormat;
	}
}

private void convert(BufferedWaveProvider source, IWaveProvider stream, BufferedWaveProvider destination)
{
	// Convert to the output format
	if (source.BufferedBytes == 0)
		return;

	// Scales the buffered source bytes into output bytes. A 48 kHz stereo float source runs at
	// 384000 B/s and mono 16-bit at 96000 B/s, a ratio of 0.25. So 3840 buffered bytes (480
	// frames) request 960 bytes (480 samples).
	var resampleRatio = (double)destination.WaveFormat.AverageBytesPerSecond / (double)source.WaveFormat.AverageBytesPerSecond;

	var bytesToTake = (int)((source.BufferedBytes) * resampleRatio);

	var bytes = new byte[bytesToTake];

	// Reading the 16-bit stream pulls samples back through the AGC and mono stages out of the
	// source buffer, and may return fewer bytes than requested.
	var read = stream.Read(bytes, 0, bytesToTake);

	destination.AddSamples(bytes, 0, read);
}

/**
* Write data to the outputBuffer and invoke the outputReady handler
*/
private void outputFinalMix()
{
	var bytes = this.finalLoopbackBuffer!.BufferedBytes;
	if (bytes == 0)
		return;

	var buffer = new byte[bytes];
	var bytesRead = this.finalLoopbackBuffer.Read(buffer, 0, buffer.Length);

	// Take trims the array in case Read returned fewer bytes than were buffered.
	this.outputReadyHandler.Invoke(buffer.Take(bytesRead).ToArray());
}
}

public class SystemAudioRecorder : IDisposable
{
/// <summary>
/// Payloads are anonymous objects whose messageType is recording_info, recording_error or
/// audio_data.
/// </summary>
public event EventHandler<object>? OnSendMessageToWeb;

private ILoggerFactory? loggerFactory;
private ILogger<SystemAudioRecorder>? logger;

private IRecorder? soundRecorder;
private bool disposed;
private CancellationTokenSource? cancellationTokenSource;

public SystemAudioRecorder(ILoggerFactory? loggerFactory)
{
    this.loggerFactory = loggerFactory;
    this.logger = loggerFactory?.CreateLogger<SystemAudioRecorder>();
    
    logger?.LogInformation("Initializing SystemAudioRecorder");
}

public void StartRecording() 
{
	if (disposed)
		throw new ObjectDisposedException("SystemAudioRecorder");

	// Cancel any existing recording task
	cancellationTokenSource?.Cancel();
	// Cancelling first lets the previous polling task exit before its token source is replaced.
	cancellationTokenSource?.Dispose();
	cancellationTokenSource = new CancellationTokenSource();

	// Release any previous recorder; Dispose also stops its capture
	soundRecorder?.Dispose();
	soundRecorder = new LoopbackRecorder(this.DataReady, loggerFactory?.CreateLogger<LoopbackRecorder>());
	logger?.LogInformation("Starting recording");
	soundRecorder.StartRecording();
	
	// The lambda reads the soundRecorder and cancellationTokenSource fields when it runs, so it
	// sees whichever instances are current at that moment.
	Task.Run(() => {
		var stopwatch = Stopwatch.StartNew();
		var cancellationToken = cancellationTokenSource.Token;
		
		// Checks about every 100 ms, roughly 45 times, before giving up at 4.5 s.
		while (!soundRecorder.IsRecording && stopwatch.ElapsedMilliseconds < 4500) {
			if (cancellationToken.IsCancellationRequested) {
				return;
			}
			Thread.Sleep(100);
			
			// Dispose sets soundRecorder to null, which ends the wait early.
			if (soundRecorder == null) {
				logger?.LogWarning("Recording stopped before it could be started, cancelling");
				return;
			}
		}
		if (soundRecorder.IsRecording)
		{
			logger?.LogInformation("Recording started successfully, sending recording_info");
			// The reported rate comes from the final buffer's format, which keeps the capture's
			// sample rate.
			OnSendMessageToWeb?.Invoke(this, new { messageType = "recording_info", sampleRate = soundRecorder.WaveFormat.SampleRate });
		}
		else
		{
			logger?.LogError("Loopback not recording");
			OnSendMessageToWeb?.Invoke(this, 
				new { messageType = "recording_error", errorType = "loopback_not_recording" });
			
			// Stop the recording since it failed to start
			soundRecorder.StopRecording();
		}
	});
}

~SystemAudioRecorder()
{
    Dispose(false);
}

public void Dispose()
{
    Dispose(true);
    GC.SuppressFinalize(this);
}

protected virtual void Dispose(bool disposing)
{
	if (disposed)
		return;

	if (disposing)
	{
		// Dispose of managed resources
		 // Cancel any running recording task
        cancellationTokenSource?.Cancel();
		
		logger?.LogInformation("Stopping recording");
		if (soundRecorder != null) {
			try {
				soundRecorder.StopRecording();
				
				// Use a short timeout and don't wait for disposal if it takes too long
				// This prevents hanging while still ensuring proper cleanup in most cases
				if (!Task.Run(() => 
				{
					try 
					{
						soundRecorder?.Dispose(); // Null check inside task too
					}
					catch (Exception ex)
					{
						logger?.LogWarning(ex, "Exception during recorder disposal");
					}
				}).Wait(TimeSpan.FromSeconds(1)))
				{
					logger?.LogWarning("Recorder disposal timed out after 1 second, continuing without waiting. Background disposal may continue, but application won't hang.");
					// Note: The task continues running in background, but we don't wait for it
				}
				else
				{
					logger?.LogDebug("Recorder disposed successfully");
				}
			} catch (Exception ex) {
				logger?.LogWarning(ex, "Exception during recording stop");
			} finally {
				// Cleared in finally so the polling task's null check sees it even if disposal
				// failed or timed out.
				soundRecorder = null;
			}
		}
		
		// Dispose of CancellationTokenSource
		cancellationTokenSource?.Dispose();
	}

	// Dispose of unmanaged resources
	else
	{
    try 
    {
        // The finalizer path cancels and stops the recorder, waits at most 500 ms for its
        // disposal, and swallows all errors.
        cancellationTokenSource?.Cancel();
        
        // For unmanaged dispose, use even shorter timeout since it might be during critical cleanup
        if (soundRecorder != null) 
        {
            soundRecorder.StopRecording();
            Task.Run(() => 
            {
                try 
                {
                    soundRecorder?.Dispose();
                }
                catch 
                {
                }
            }).Wait(TimeSpan.FromMilliseconds(500)); // Very short timeout for unmanaged cleanup
        }
    }catch{
        // Ignore any exceptions during disposal
    }
}

	disposed = true;
}

private void DataReady(byte[] bytes)
{
	// Each full 32768-byte chunk becomes 43692 base64 characters. For example, 100000 bytes are
	// sent as three full chunks and one of 1696 bytes.
	const int chunkSize = 32 * 1024; // 32 KiB chunks
	
	for (int i = 0; i < bytes.Length; i += chunkSize)
	{
		int length = Math.Min(chunkSize, bytes.Length - i);
		string base64Data = Convert.ToBase64String(bytes, i, length);
		
		try
		{
			// An ObjectDisposedException from a receiver stops only the remaining chunks of this
			// buffer; the next callback tries again.
			OnSendMessageToWeb?.Invoke(this, new { messageType = "audio_data", base64Data = base64Data });
		}
		catch (ObjectDisposedException)
		{
			// Receiver has been closed, stop sending data
			break;
		}
	}
}
}

internal class ToMonoSampleProvider : ISampleProvider
{
readonly ISampleProvider sourceProvider;
float[] sourceBuffer;

public ToMonoSampleProvider(ISampleProvider sourceProvider)
{
	if (sourceProvider.WaveFormat.Encoding != WaveFormatEncoding.IeeeFloat)
	{
		throw new ArgumentException("Source must be ieee float");
	}

	this.sourceProvider = sourceProvider;
	this.sourceBuffer = Array.Empty<float>();

	// Output keeps the source sample rate but has one float channel.
	WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(sourceProvider.WaveFormat.SampleRate, 1);
}

public WaveFormat WaveFormat { get; }

/**
* Read samples. count is assumed to be number of samples * WaveFormat.Channels, populated starting at offset
*/
public int Read(float[] buffer, int offset, int count)
{
	var sourceChannels = sourceProvider.WaveFormat.Channels;

	if (sourceChannels == 1)
	{
		return sourceProvider.Read(buffer, offset, count);
	}

	// Source needs mixing, preallocate buffer of the correct size

	var sourceCount = count * sourceChannels;

	// count is in output mono samples, so the source needs count times its channel count. For
	// stereo with count 480, that is 960 floats. The buffer only grows and is reused across calls.
	if (sourceBuffer == null || sourceBuffer.Length < sourceCount)
		sourceBuffer = new float[sourceCount];

	var read = sourceProvider.Read(sourceBuffer, 0, sourceCount);

	int outIndex = 0;
	for (int sourceIndex = 0; sourceIndex < read && outIndex < count; sourceIndex += sourceChannels)
	{
		float mix = 0;

		// Mix channels
		for (int mixIndex = 0; mixIndex < sourceChannels; mixIndex++)
		{
			mix += sourceBuffer[sourceIndex + mixIndex];
		}

		// Plain average of the channels. Stereo samples 0.4 and 0.2 give 0.3.
		mix /= sourceChannels;

		buffer[offset + outIndex] = mix;

		outIndex++;
	}

	// Returns the number of mono samples written, not the number of source floats read.
	return outIndex;
}
}
