// Stand-in for the Win32 window handle type (HWND__), which the sound output module's
// constructor takes. Only pointers to it are passed; it holds nothing.
public struct HWND
{
}
