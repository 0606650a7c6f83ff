// Stand-in for the DirectShow capture of the DShowCLR wrapper that SourceCaptor uses: the device
// enumerator (video and audio capture devices), the capture graph on the chosen devices with its
// sample grabbers, the IEEE1394 deck control (IAMExtTransport) and writing to and from tape. It
// keeps what it is handed (the device names chosen, the transport command, the file paths, the
// output texture and audio packet) and answers from that. No capture device is connected here:
// the device lists are empty, so no device can be chosen and no frame, packet or analysis is ever
// reported through its events.
using System;
using System.Collections.Generic;

namespace melvimex
{
	/// <summary>
	/// What the capture graph reads from the chosen devices.
	/// </summary>
	public struct DShowCaptureGrabInfo
	{
		public string videoDevice;
		public string audioDevice;
		public ColorFmt colorFmt;
		public AudioSetting audioSetting;
	}

	/// <summary>
	/// DirectShow のキャプチャ
	/// </summary>
	public unsafe class DShowCapture : IDisposable
	{
		public event CaptureSourceOnAnalyzed OnAnalyzed;
		public event CaptureSourceOnRenderedVideoData OnRenderedVideoData;
		public event CaptureSourceOnRenderedAudioData OnRenderedAudioData;
		public event CaptureSourceOnResolutionChanged OnResolutionChangedEvt;

		// name -> device path, as the enumerator lists them
		public readonly SortedList<string, string> ConnectedVideoDevicesNameList = new SortedList<string, string>();
		public readonly SortedList<string, string> ConnectedAudioDevicesNameList = new SortedList<string, string>();

		DShowCaptureGrabInfo grabInfo;
		bool isOpen = true;
		bool isChosen;
		CaptureDeviceMode deviceMode = CaptureDeviceMode.Stop;

		public string writingFilePath;
		public bool isWritingToDevice;
		public Texture outputTexture;
		public AudioPacket outputAudioPacket;

		/// <summary>
		/// Only listed devices can be chosen; the names are kept either way.
		/// </summary>
		public bool ChooseDevice(string video_device, string audio_device)
		{
			grabInfo.videoDevice = video_device;
			grabInfo.audioDevice = audio_device;
			isChosen = (video_device != null && ConnectedVideoDevicesNameList.ContainsKey(video_device))
				|| (audio_device != null && ConnectedAudioDevicesNameList.ContainsKey(audio_device));
			return isChosen;
		}

		public bool HasInterfaceToDevices()
		{
			return isOpen;
		}

		// A deck controller belongs to a chosen device.
		public bool HasDeviceController()
		{
			return isOpen && isChosen;
		}

		public void TransferDeviceCommand(CaptureDeviceMode cmd)
		{
			deviceMode = cmd;
		}

		public CaptureDeviceMode GetCaptureDeviceMode()
		{
			return deviceMode;
		}

		public void WriteDeviceToFile(string file_path)
		{
			writingFilePath = file_path;
			isWritingToDevice = false;
		}

		public void WriteFileToDevice(string file_path)
		{
			writingFilePath = file_path;
			isWritingToDevice = true;
		}

		public void CancelWriting()
		{
			writingFilePath = null;
			isWritingToDevice = false;
		}

		public ColorFmt GetColorFmt()
		{
			return grabInfo.colorFmt;
		}

		public void GetAudioSetting(AudioSetting* setting)
		{
			*setting = grabInfo.audioSetting;
		}

		public void SetOutputTexture(Texture texture)
		{
			outputTexture = texture;
		}

		public void SetOutputAudioPacket(AudioPacket packet)
		{
			outputAudioPacket = packet;
		}

		public CaptureOutputFormat GetOutputFormat()
		{
			return CaptureOutputFormat.unknown;
		}

		public CapturePreviewVideoRenderFormat GetPreviewVideoRenderFormat()
		{
			return CapturePreviewVideoRenderFormat.unknown;
		}

		public object GetGrabInfo()
		{
			return grabInfo;
		}

		public void Dispose()
		{
			isOpen = false;
			isChosen = false;
			outputTexture = null;
			outputAudioPacket = null;
		}
	}
}
