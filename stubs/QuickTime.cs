// Stand-in for Apple QuickTime for Windows as the QuickTime plugin calls it through Module1:
// QTML start/stop, the Movie Toolbox (movie files, movies, tracks, media, movie time),
// QuickDraw GWorlds, regions and rects, the Memory Manager (NewPtrClear/DisposePtr) and movie
// audio extraction.
// It keeps what it is handed (movie time, GWorld, rects, the extraction format and start time)
// and answers from that. It decodes, draws and plays nothing: a movie opened here has
// no tracks and its audio extraction gives no frames.
using System;
using System.IO;
using System.Runtime.InteropServices;
using QuickTime;

namespace QuickTime
{
	// QuickDraw Rect
	public struct Rect
	{
		public short top;
		public short left;
		public short bottom;
		public short right;
	}

	// Movie (a handle: MovieType**)
	public unsafe struct MovieType
	{
		public int timeScale;
		public int duration;
		public int time;
		public Rect box;
		public CGrafPort* gworld;
		public int trackCount;
	}

	// Track (a handle: TrackType**)
	public unsafe struct TrackType
	{
		public int duration;
		public MediaRecord** media;
	}

	// Media (a handle: MediaRecord**)
	public unsafe struct MediaRecord
	{
		public int sampleCount;
		public int duration;
		public int timeScale;
		public ComponentInstanceRecord* handler;
	}

	// MediaHandler
	public struct ComponentInstanceRecord
	{
		public uint characteristic;
	}

	// TimeRecord: a time value in a time scale
	public unsafe struct TimeRecord
	{
		public long value;
		public int scale;
		public void* @base;
	}

	// GWorld (an offscreen CGrafPort over a pixel buffer)
	public unsafe struct CGrafPort
	{
		public Rect portRect;
		public uint pixelFormat;
		public void* baseAddr;
		public int rowBytes;
	}

	// Region (a handle: MacRegion**)
	public struct MacRegion
	{
		public Rect rgnBBox;
	}

	// AudioStreamBasicDescription of movie audio extraction
	public struct AudioStreamBasicDescription
	{
		public double mSampleRate;
		public uint mFormatID;
		public uint mFormatFlags;
		public uint mBytesPerPacket;
		public uint mFramesPerPacket;
		public uint mBytesPerFrame;
		public uint mChannelsPerFrame;
		public uint mBitsPerChannel;
		public uint mReserved;
	}

	// MovieAudioExtractionRef
	public unsafe struct MovieAudioExtractionRefRecord
	{
		public MovieType** movie;
		public AudioStreamBasicDescription format;
		public TimeRecord currentTime;
	}
}

public static unsafe partial class Module1
{
	private static void* newClear(int size)
	{
		byte* p = (byte*)Marshal.AllocHGlobal(size);
		for (int i = 0; i < size; i++)
			p[i] = 0;
		return p;
	}

	//---------------------------------------------------------------------
	// QTML and the Movie Toolbox
	//---------------------------------------------------------------------
	// InitializeQTML
	public static short QTInitialize(int flags)
	{
		return 0;
	}

	// TerminateQTML
	public static void QTTerminate()
	{
	}

	public static short EnterMovies()
	{
		return 0;
	}

	public static void ExitMovies()
	{
	}

	// GetMoviesError: the calls here do not fail.
	public static short GetMediaResult()
	{
		return 0;
	}

	// NativePathNameToFSSpec + OpenMovieFile: a file that is not there is not opened.
	public static short OpenMovieFile(string path, short* refNum)
	{
		*refNum = (short)(File.Exists(path) ? 1 : 0);
		return (short)(*refNum != 0 ? 0 : -43); // fnfErr
	}

	public static short CloseMovieFile(short refNum)
	{
		return 0;
	}

	// NewMovieFromFile: a movie with no tracks, since nothing is decoded.
	public static short NewMovieFromFile(MovieType*** theMovie, short refNum, short* resId)
	{
		MovieType** h = (MovieType**)newClear(sizeof(MovieType*));
		*h = (MovieType*)newClear(sizeof(MovieType));
		*theMovie = h;
		if (resId != null)
			*resId = 0;
		return 0;
	}

	public static void DisposeMovie(MovieType** theMovie)
	{
		Marshal.FreeHGlobal((IntPtr)(*theMovie));
		Marshal.FreeHGlobal((IntPtr)theMovie);
	}

	public static int GetMovieTimeScale(MovieType** theMovie)
	{
		return (*theMovie)->timeScale;
	}

	public static int GetMovieDuration(MovieType** theMovie)
	{
		return (*theMovie)->duration;
	}

	public static void GetMovieBox(MovieType** theMovie, Rect* box)
	{
		*box = (*theMovie)->box;
	}

	public static void SetMovieGWorld(MovieType** theMovie, CGrafPort* port)
	{
		(*theMovie)->gworld = port;
	}

	public static void SetMovieTimeValue(MovieType** theMovie, int newTime)
	{
		(*theMovie)->time = newTime;
	}

	public static int GetMovieTime(MovieType** theMovie, TimeRecord* currentTime)
	{
		MovieType* m = *theMovie;
		if (currentTime != null)
		{
			currentTime->value = m->time;
			currentTime->scale = m->timeScale;
			currentTime->@base = null;
		}
		return m->time;
	}

	// Nothing is drawn here.
	public static void UpdateMovie(MovieType** theMovie)
	{
	}

	// Nothing is drawn here.
	public static void MoviesTask(MovieType** theMovie, int maxMilliSecToUse)
	{
	}

	public static int GetMovieTrackCount(MovieType** theMovie)
	{
		return (*theMovie)->trackCount;
	}

	// GetMovieIndTrackType: the movies here hold no tracks.
	public static TrackType** GetMovieIndTrackType(MovieType** theMovie, int index, uint trackType, int flags)
	{
		return null;
	}

	// GetMovieNextInterestingTime: with no samples there is no next time (-1).
	public static void GetMovieNextInterestingTime(MovieType** theMovie, short interestingTimeFlags, short numMediaTypes, uint* whichMediaTypes, int time, int rate, int* interestingTime, int* interestingDuration)
	{
		if (interestingTime != null)
			*interestingTime = -1;
		if (interestingDuration != null)
			*interestingDuration = 0;
	}

	public static int GetTrackDuration(TrackType** theTrack)
	{
		return (*theTrack)->duration;
	}

	public static MediaRecord** GetTrackMedia(TrackType** theTrack)
	{
		return (*theTrack)->media;
	}

	public static ComponentInstanceRecord* GetMediaHandler(MediaRecord** theMedia)
	{
		return (*theMedia)->handler;
	}

	public static int MediaHasCharacteristic(ComponentInstanceRecord* mh, uint characteristic, byte* hasIt)
	{
		*hasIt = (byte)(mh->characteristic == characteristic ? 1 : 0);
		return 0;
	}

	public static int GetMediaSampleCount(MediaRecord** theMedia)
	{
		return (*theMedia)->sampleCount;
	}

	public static int GetMediaDuration(MediaRecord** theMedia)
	{
		return (*theMedia)->duration;
	}

	public static int GetMediaTimeScale(MediaRecord** theMedia)
	{
		return (*theMedia)->timeScale;
	}

	//---------------------------------------------------------------------
	// QuickDraw
	//---------------------------------------------------------------------
	public static short NewGWorldFromPtr(CGrafPort** offscreenGWorld, uint pixelFormat, Rect* boundsRect, void* baseAddr, int rowBytes)
	{
		CGrafPort* port = (CGrafPort*)newClear(sizeof(CGrafPort));
		port->portRect = *boundsRect;
		port->pixelFormat = pixelFormat;
		port->baseAddr = baseAddr;
		port->rowBytes = rowBytes;
		*offscreenGWorld = port;
		return 0;
	}

	public static void DisposeGWorld(CGrafPort* offscreenGWorld)
	{
		Marshal.FreeHGlobal((IntPtr)offscreenGWorld);
	}

	// SetGWorld: nothing is drawn here.
	public static void SetGWorld(CGrafPort* port)
	{
	}

	public static MacRegion** NewRgn()
	{
		MacRegion** h = (MacRegion**)newClear(sizeof(MacRegion*));
		*h = (MacRegion*)newClear(sizeof(MacRegion));
		return h;
	}

	public static void RectRgn(MacRegion** rgn, Rect* r)
	{
		(*rgn)->rgnBBox = *r;
	}

	public static void DisposeRgn(MacRegion** rgn)
	{
		Marshal.FreeHGlobal((IntPtr)(*rgn));
		Marshal.FreeHGlobal((IntPtr)rgn);
	}

	// Nothing is drawn here.
	public static void SetClip(MacRegion** rgn)
	{
	}

	// Nothing is drawn here.
	public static void GetClip(MacRegion** rgn)
	{
	}

	// Nothing is drawn here.
	public static void PaintRect(Rect* r)
	{
	}

	//---------------------------------------------------------------------
	// Memory Manager
	//---------------------------------------------------------------------
	public static void* NewPtrClear(int byteCount)
	{
		return newClear(byteCount);
	}

	public static void DisposePtr(void* p)
	{
		Marshal.FreeHGlobal((IntPtr)p);
	}

	//---------------------------------------------------------------------
	// Movie audio extraction
	//---------------------------------------------------------------------
	public const uint kQTPropertyClass_MovieAudioExtraction_Audio = 0x78617564; // 'xaud'
	public const uint kQTPropertyClass_MovieAudioExtraction_Movie = 0x786D6F76; // 'xmov'
	public const uint kQTMovieAudioExtractionAudioPropertyID_AudioStreamBasicDescription = 0x61736264; // 'asbd'
	public const uint kQTMovieAudioExtractionMoviePropertyID_CurrentTime = 0x74696D65; // 'time'
	public const uint kQTMovieAudioExtractionComplete = 1;

	public static int MovieAudioExtractionBegin(MovieType** theMovie, uint flags, MovieAudioExtractionRefRecord** outSession)
	{
		MovieAudioExtractionRefRecord* s = (MovieAudioExtractionRefRecord*)newClear(sizeof(MovieAudioExtractionRefRecord));
		s->movie = theMovie;
		*outSession = s;
		return 0;
	}

	// Keeps the output format and the start time it is handed.
	public static int MovieAudioExtractionSetProperty(MovieAudioExtractionRefRecord* session, uint propClass, uint propID, uint propValueSize, void* propValueAddress)
	{
		if (propClass == kQTPropertyClass_MovieAudioExtraction_Audio && propID == kQTMovieAudioExtractionAudioPropertyID_AudioStreamBasicDescription && propValueSize == sizeof(AudioStreamBasicDescription))
		{
			session->format = *(AudioStreamBasicDescription*)propValueAddress;
			return 0;
		}
		if (propClass == kQTPropertyClass_MovieAudioExtraction_Movie && propID == kQTMovieAudioExtractionMoviePropertyID_CurrentTime && propValueSize == sizeof(TimeRecord))
		{
			session->currentTime = *(TimeRecord*)propValueAddress;
			return 0;
		}
		return -50; // paramErr
	}

	// The movies here hold no sound, so the extraction is complete at once with no frames.
	public static int MovieAudioExtractionFillBuffer(MovieAudioExtractionRefRecord* session, uint* ioNumFrames, void* buffer, uint bufferSize, uint* outFlags)
	{
		*ioNumFrames = 0;
		*outFlags = kQTMovieAudioExtractionComplete;
		return 0;
	}

	public static int MovieAudioExtractionEnd(MovieAudioExtractionRefRecord* session)
	{
		Marshal.FreeHGlobal((IntPtr)session);
		return 0;
	}
}
