#pragma warning disable 618
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace RenderHeads.Media.AVProMovieCapture
{
	/// <summary>
	/// Each value is the factor its name gives: Half on 1920x1080 records 960x540. Custom is 100
	/// and is not a factor; the size then comes from maxVideoSize.
	/// </summary>
	public enum DownScale
	{
		Original = 1,
		Half = 2,
		Quarter = 4,
		Eighth = 8,
		Sixteenth = 16,
		/// <summary>
		/// This parameter will use a custom size calculated based on your capture resolution (using CaptureBase.GetMaxVideoSizeForOutputResolution) and MaxSize parameter.
		/// </summary>
		Custom = 100, 
	}

	/// <summary>
	/// How to output the video data for saving
	/// </summary>
	public enum OutputType
	{
		/// <summary>
		/// VideoFile is zero, so an unset OutputType writes to a file.
		/// </summary>
		VideoFile,
		NamedPipe,
	}

	/// <summary>
	/// The anti-aliasing level to use for recording the video.
	/// </summary>
	public enum AntiAliasingLevel
	{
		/// <summary>
		/// UseCurrent is zero, so an unset level keeps the current anti-aliasing.
		/// </summary>
		UseCurrent,
		ForceNone,
		ForceSample2,
		ForceSample4,
		ForceSample8,
	}

	/// <summary>
	/// Frame and second counters are uint, so they can never go negative.
	/// </summary>
	public interface ICaptureBase
	{
		/// <summary>
		/// Path the last recording was saved to
		/// </summary>
		string LastFilePath
		{
			get;
		}

		/// <summary>
		/// Total number of recorded frames which were discarded
		/// </summary>
		uint NumDroppedFrames
		{
			get;
		}

		/// <summary>
		/// Total number of recorded frames which were discarded by the native encoder
		/// </summary>
		uint NumDroppedEncoderFrames
		{
			get;
		}

		/// <summary>
		/// Total number of recorded frames
		/// </summary>
		uint NumEncodedFrames
		{
			get;
		}

		/// <summary>
		/// Total number of seconds encoded so far
		/// </summary>
		uint TotalEncodedSeconds
		{
			get;
		}

		/// <summary>
		/// Select one of the available video codecs
		/// </summary>
		/// <param name="listCodecs">Set to true, this will list all avaiable video codecs in the console</param>
		void SelectCodec(bool listCodecs);

		/// <summary>
		/// Select one of the available audio codecs
		/// </summary>
		/// <param name="listCodecs">Set to true, this will list all avaiable audio codecs in the console</param>
		void SelectAudioCodec(bool listCodecs);

		/// <summary>
		/// Select one of the available audio devices
		/// </summary>
		/// <param name="display">Set to true, this will list all avaiable audio devices in the console</param>
		void SelectAudioDevice(bool display);

		/// <summary>
		/// Returns the downscaled recording resolution from the destination resolution
		/// </summary>
		/// <param name="width"></param>
		/// <param name="height"></param>
		/// <param name="downscale"></param>
		/// <param name="maxVideoSize">Only used if CaptureScale is set to Custom. This is the maximum allowed size, e.g. GIF is 800x600</param>
		/// <returns></returns>
		Vector2 GetRecordingResolution(int width, int height, DownScale downscale, Vector2 maxVideoSize);

		/// <summary>
		/// Override the default automatic resolution with the supplied one
		/// </summary>
		void SelectRecordingResolution(int width, int height);

		/// <summary>
		/// Force the next video frame to be the contents of the pointer.  Can be used to add texture data that's generated or used in another plugin without further copying.  (Buffer must be 4byte aligned, raw, uncompressed)
		/// </summary>
		/// <param name="ptr">Pointer to the texture data</param>
		void EncodePointer(System.IntPtr ptr);

		/// <summary>
		/// Returns true if the recorder is capturing
		/// </summary>
		bool IsCapturing();

		/// <summary>
		/// Returns true if the recording is paused
		/// </summary>
		bool IsPaused();

		/// <summary>
		/// Returns the output recording width
		/// </summary>
		int GetRecordingWidth();

		/// <summary>
		/// Returns the output recording height
		/// </summary>
		int GetRecordingHeight();

		/// <summary>
		/// Start encoding with the encoder but prevent capturing the frames.  UnprepareCapture must be called after capturing
		/// </summary>
		/// <param name="resolution"></param>
		/// <returns></returns>
		bool PrepareCapture(Vector2 resolution = default(Vector2));

		/// <summary>
		/// Queue the recording
		/// </summary>
		void QueueStartCapture();

		/// <summary>
		/// Start recording the main camera
		/// </summary>
		/// <param name="resolution">The resolution to record in if you don't want downscaling</param>
		bool StartCapture(Vector2 resolution = default(Vector2));

		/// <summary>
		/// Pause a recording if it's active.  Leaves temporary files open.
		/// </summary>
		void PauseCapture();

		/// <summary>
		/// Resume a recording if it's paused.
		/// </summary>
		void ResumeCapture();
			
		/// <summary>
		/// Cancel recording.  Deletes temporary files.  Destroys encoder.
		/// </summary>
		void CancelCapture();

		/// <summary>
		/// End encoding, but don't stop the recording
		/// </summary>
		void UnprepareCapture();

		/// <summary>
		/// skipPendingFrames defaults to false, so a plain StopCapture call does not skip frames
		/// still pending.
		/// </summary>
		void StopCapture(bool skipPendingFrames = false);

		/// <summary>
		/// Returns the render progress in range 0-100
		/// </summary>
		/// <returns></returns>
		float GetProgress();

		/// <summary>
		/// Returns the render texture that we're recording from
		/// </summary>
		/// <returns></returns>
		Texture GetPreviewTexture();

		void UpdateFrame();

		void UpdateFPS();

		/// <summary>
		/// Returns the last file size
		/// </summary>
		/// <returns></returns>
		long GetCaptureFileSize();

		/// <summary>
		/// Results come back through ref parameters, which C# requires to be assigned before the
		/// call.
		/// </summary>
		void GetResolution(Resolution res, ref int width, ref int height);
	}

	/// <summary>
	/// Both SetCamera overloads replace the default Camera.main. The first takes a flag for
	/// contributing cameras, the second an explicit array.
	/// </summary>
	public interface ICaptureFromCamera : ICaptureBase
	{
		/// <summary>
		/// Set the main camera to use - by default we use Camera.main
		/// </summary>
		void SetCamera(Camera mainCamera, bool useContributingCameras = true);

		/// <summary>
		/// Set the main camera to use, as well as any other contributing cameras - by default we use Camera.main
		/// </summary>
		void SetCamera(Camera mainCamera, Camera[] contributingCameras);
	}
}
#pragma warning restore 618
