/*
 * Static helpers over QuickTime: starting, stopping and restarting QuickTime and the Movie
 * Toolbox, copying managed strings into native wide or ANSI strings through temporary unmanaged
 * buffers, and querying a movie's tracks, durations and frame rates. The two frame-rate helpers
 * write 0 to their output first, stop at the first nonzero result, and return the result of the
 * last call they made.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using QuickTime;

namespace melvimex
{
    public partial class QTUtility
    {
        //---------------------------------------------------------------------
        //  methods
        //---------------------------------------------------------------------
        public static void beginQT()
        {
            // QuickTime is initialized before the Movie Toolbox is entered; terminateQT undoes
            // them in reverse order.
            Module1.QTInitialize( 0 );
            Module1.EnterMovies();
        }

        public static void terminateQT()
        {
            // The Movie Toolbox is left before QuickTime is terminated.
            Module1.ExitMovies();
            Module1.QTTerminate();
        }


        //-------------------------------------------------------------------------
        public static void resetQT()
        {
            // Runs terminateQT's steps and then beginQT's, in the same orders.
            Module1.ExitMovies();
            Module1.QTTerminate();

            Module1.QTInitialize( 0 );
            Module1.EnterMovies();
        }


        //-------------------------------------------------------------------------
        public static unsafe void convString2string( String s, NativeWideString* os )
        {
            // StringToHGlobalUni makes a null-terminated unmanaged copy that is freed right after
            // AssignString returns, so the native string cannot keep this pointer.
            System.IntPtr chars = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(s);
            char* text = (char*)chars.ToPointer();
            Module1.AssignString(os, text);
            System.IntPtr p = new System.IntPtr(text);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
        }
        public static unsafe void convString2string(String s, NativeString* os)
        {
            // Same as the wide overload, with an ANSI copy that is freed the same way.
            System.IntPtr chars = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(s);
            sbyte* text = (sbyte*)chars.ToPointer();
            Module1.AssignString(os, text);
            System.IntPtr p = new System.IntPtr(text);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(p);
        }
        //-------------------------------------------------------------------------
        public static double getNowTime()
        {
            // Example: 2,500,000,000 ns gives 2.5 seconds.
            return NanoClock.Now / 1000000000.0;
        }


        //-------------------------------------------------------------------------
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool MovieHasVisualTrack(MovieType** theMovie)
        {
            // Non-null when a first track matches this type constant; MovieHasSoundTrack makes the
            // same lookup with another constant.
            return Module1.GetMovieIndTrackType(theMovie, 1, 1702454643u, 6) != null;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool MovieHasSoundTrack(MovieType** theMovie)
        {
            return Module1.GetMovieIndTrackType(theMovie, 1, 1700885107u, 6) != null;
        }


        public static unsafe double GetMovieExtractionDuration(MovieType** theMovie)
        {
            long max = 0;
            // A movie with no tracks returns 0, and so does one where no track matches, since max
            // stays 0.
            int trackCount = Module1.GetMovieTrackCount(theMovie);

            if (trackCount != 0)
            {
                // Track indices start at 1. The longest matching track wins. Example: durations
                // 1200 and 1800 at movie time scale 600 give 3.0 seconds.
                for (int index = 1; index <= trackCount; ++index)
                {
                    TrackType** track = Module1.GetMovieIndTrackType(theMovie, index, 1936684398u, 1);
                    if (track != null)
                    {
                        long trackDuration = Module1.GetTrackDuration(track);
                        if (trackDuration > max)
                            max = trackDuration;
                    }
                }
                return (double)max / Module1.GetMovieTimeScale(theMovie);
            }
            else
                return 0;
        }

        //	获取movie的media和mediaHandler
        //
        public static unsafe void MovieGetVideoMediaAndMediaHandler( MovieType** inMovie, MediaRecord*** outMedia, ComponentInstanceRecord** outMediaHandler )
        {
            Debug.Assert( inMovie != null );
            Debug.Assert( outMedia != null );
            Debug.Assert( outMediaHandler != null );

            *outMedia = null;
            *outMediaHandler = null;

            // Both outputs are nulled first, so callers get null when there is no matching track
            // or no media.
            TrackType** theTrack = Module1.GetMovieIndTrackType(inMovie, 1, 1986425458u, 6);
            if( theTrack != null )
            {
                MediaRecord** theMedia = Module1.GetTrackMedia(theTrack);
                *outMedia = theMedia;
                if( theMedia != null )
                    *outMediaHandler = Module1.GetMediaHandler(theMedia);
            }
        }


        public static unsafe short IsMPEGMediaHandler(ComponentInstanceRecord* inMediaHandler, byte* outIsMPEG)
        {
            Debug.Assert( inMediaHandler != null );
            Debug.Assert( outIsMPEG != null );

            // Returns the characteristic query's result as a short; the answer goes to outIsMPEG.
            return (short)Module1.MediaHasCharacteristic(inMediaHandler, 1836082535u, outIsMPEG);
        }


        public static unsafe short MediaGetStaticFrameRate ( MediaRecord** inMovieMedia, double* outFPS )
		{
			Debug.Assert( inMovieMedia != null );
			Debug.Assert( outFPS != null );

            *outFPS = 0;
            int sampleCount = Module1.GetMediaSampleCount(inMovieMedia);
            short result = Module1.GetMediaResult();

            // Each QuickTime step is checked before the next. Example: time scale 600, 300 samples
            // and duration 6000 give 30.0 fps.
            if (sampleCount != 0 && result == 0)
            {
                long duration = Module1.GetMediaDuration(inMovieMedia);
                result = Module1.GetMediaResult();

                if (result == 0)
                {
                    long timeScale = Module1.GetMediaTimeScale(inMovieMedia);
                    result = Module1.GetMediaResult();

                    if (result == 0)
                        *outFPS = (double)timeScale * sampleCount / duration;
                }
            }
            return result;
		}


        public static unsafe short MPEGMovieGetFrameRate ( MovieType** theMovie, double* fps )
		{
			Debug.Assert( theMovie != null );
			Debug.Assert( fps != null );

			*fps = 0;
			// Example: 900 frames, movie time scale 600 and duration 18000 give 30.0 fps.
			double movieDuration = Module1.GetMovieDuration(theMovie);
            short result = Module1.GetMediaResult();
            if (result == 0)
            {
                double movieTimeScale = Module1.GetMovieTimeScale(theMovie);
                result = Module1.GetMediaResult();
                if (result == 0)
                {
                    *fps = GetMPEGFrameCount(theMovie) * movieTimeScale / movieDuration;
                }
            }

			return result;
		}
    }
}
