/*
 * Holds process-wide switches for the integrated codec. The static constructor fixes whether the
 * codec is available, based on whether the engine's codec directory exists. update re-derives the
 * public decodeMode and encodeMode fields from that availability and the two disable flags, and
 * any direct assignment to them is overwritten on the next update. checkRegistry compares
 * input-format entries under the local-machine hive with expected strings and, on a mismatch, runs
 * a helper executable to rewrite them. getInfo summarises the current state as text.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Windows;
using System.IO;
using System.Text.RegularExpressions;// Regex
using System.Diagnostics;
using System.Drawing.Imaging;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace melvimex
{
    public class IntegratedCodecManager
    {
        public enum DecodeMode
        {
            Full = 1,			// H264 hardware, WMV hardware
            Disabled = 0,		// disable
        };
        public enum EncodeMode
        {
            Full = 1,			// H264 hardware, (WMV hardware)
            Disabled = 0,		// disabled
        };

        /// <summary>
        /// Set only by the static constructor. When it is false, both modes stay Disabled whatever
        /// the disable flags say.
        /// </summary>
        private static bool use_integrated_codec;

        private static bool disable_integrated_decode;
        private static bool disable_integrated_encode;

        public static DecodeMode decodeMode = DecodeMode.Disabled;
        public static EncodeMode encodeMode = EncodeMode.Disabled;

        /// <summary>
        /// A mode is Full only when the codec is available and that mode's own disable flag is
        /// clear. For example, an available codec with decode disabled gives Decode=Disabled and
        /// Encode=Full.
        /// </summary>
        private static void update()
        {
            if (use_integrated_codec && !disable_integrated_decode){
                decodeMode = DecodeMode.Full;
            }
            else {
                decodeMode = DecodeMode.Disabled;
            }
            if (use_integrated_codec && !disable_integrated_encode) {
                encodeMode = EncodeMode.Full;
            }
            else {
                encodeMode = EncodeMode.Disabled;
            }
        }

        static IntegratedCodecManager()
        {
            if (Directory.Exists(Engine.getCodecDirPath())) {
                use_integrated_codec = true;
            }
            else {
                use_integrated_codec = false;
            }
            update();

            // Light mode starts on whether or not the codec is available, and only the
            // useH264LightMode setter changes it later.
            _use_h264_light_mode = true;

            // Writes a DWORD value of 0 for the tray-icon entry under a current-user key, creating
            // the key if it is absent. Any failure is only printed to debug output, so type
            // initialization does not fail here.
            RegistryKey rKey = null;
            try {
                rKey = Registry.CurrentUser.CreateSubKey("SOFTWARE\\Haali\\Matroska Splitter");
                uint val = 0;
                rKey.SetValue("ui.trayicon", val, RegistryValueKind.DWord);
                rKey.Close();
            }
            catch (Exception) {
                Debug.Print("failed to set Haali tray icon");
            }
        }


        #region Registry
        /// <summary>
        /// Does nothing when the integrated codec is unavailable. Every exception thrown inside,
        /// including from the message boxes and the helper launch, is swallowed by the outer catch.
        /// </summary>
        public static void checkRegistry(Window main_wnd)
        {
            if (use_integrated_codec) {
                List<string> sub_keys = null;
                List<string> values = null;
                try {
                    string base_key = "SOFTWARE\\HaaliMkx\\Input";
                    sub_keys = new List<string>();
                    values = new List<string>();
                    {// MP4
                        sub_keys.Add("mp4.1");
                        values.Add("00000000ffffffff,0000000066747970,{B3DE7EDC-0CD4-4d07-B1C5-92219CD475CC}");
                        sub_keys.Add("mp4.2");
                        values.Add("00000000ffffffff,000000006d6f6f76,{B3DE7EDC-0CD4-4d07-B1C5-92219CD475CC}");
                        sub_keys.Add("mp4.3");
                        values.Add("00000000ffffffff,000000006d646174,{B3DE7EDC-0CD4-4d07-B1C5-92219CD475CC}");
                    }
                    { // TS
                        sub_keys.Add("ts.1");
                        values.Add("ff,47,{B841F346-4835-4de8-AA5E-2E7CD2D4C435}");
                    }
                    // The first missing or differing value stops the check, and a missing base key
                    // also counts as an error.
                    bool is_registry_error = false;

                    RegistryKey rKey = null;
                    rKey = Registry.LocalMachine.OpenSubKey(base_key, false);
                    if (rKey != null) {
                        for (int i = 0; i < sub_keys.Count; ++i)
                        {
                            string val = rKey.GetValue(sub_keys[i]) as string;
                            if (val == null || 0 != string.Compare(val, values[i])) {
                                is_registry_error = true;
                                break;
                            }
                        }
                        rKey.Close();
                    }
                    else {
                        is_registry_error = true;
                    }
                    if (is_registry_error)
                    {
                        SimpleMessageBox.ShowMessage(main_wnd, MessageTable.get("mesRegRepairStart"));
                        bool res = false;
                        try {
                            // The arguments are a leading 0 followed by one key, subkey and value
                            // triple per entry, all joined by single spaces. This relies on none
                            // of these strings containing a space.
                            string args = " 0 ";
                            for (int i = 0; i < sub_keys.Count; ++i) {
                                args += base_key + " " + sub_keys[i] + " " + values[i] + " ";
                            }
                            // Blocks the calling thread until the helper exits. Only exit code 0
                            // counts as success, and a start failure or a null process is reported
                            // as a failed repair.
                            Process p = Process.Start(Engine.getExeDirPath() + "\\admin.exe", args);
                            if (p != null) {
                                p.WaitForExit();
                                if (0 == p.ExitCode) {
                                    res = true;
                                }
                            }
                        }
                        catch (Exception) {
                            res = false;
                        }
                        if (res) {
                            SimpleMessageBox.ShowMessage(main_wnd, MessageTable.get("mesRegRepairSuccess"));
                        }
                        else {
                            SimpleMessageBox.ShowMessage(main_wnd, MessageTable.get("mesRegRepairFail"));
                        }
                    }
                }
                catch (Exception) {
                    // do nothing...
                }
            }
        }
        #endregion
            

        /// <summary>
        /// Each setter re-runs update, so the public modes reflect the new flag as soon as it
        /// returns.
        /// </summary>
        public static void disableIntegratedDecode(bool b)
        {
            disable_integrated_decode = b;
            update();
        }
        public static void disableIntegratedEncode(bool b)
        {
            disable_integrated_encode = b;
            update();
        }

        private static bool _use_h264_light_mode;
        public static bool useH264LightMode
        {
            set { _use_h264_light_mode = value; }
            get { return _use_h264_light_mode; }
        }

        public static bool canUseIntegratedCodec
        {
            get { return use_integrated_codec; }
        }

        /// <summary>
        /// When the codec directory exists and nothing is disabled, the result is "Integrated
        /// CODEC=True", "Decode=Full" and "Encode=Full" on three lines.
        /// </summary>
        public static string getInfo()
        {
            string str;
            str = string.Format("Integrated CODEC={0}\nDecode={1}\nEncode={2}", use_integrated_codec,
                decodeMode.ToString(), encodeMode.ToString());

            return str;
        }
    }
}
