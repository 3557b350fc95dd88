/*
 * Turns a COM-registered WinForms UserControl into an ActiveX control in the registry, and tells
 * its OLE container about focus changes. The register method writes four subkeys under the type's
 * CLSID key, and the unregister method deletes the names in ActiveXKeys. WireUpHandlers spreads
 * one LostFocus handler over a control tree. HandleFocus finds the container's site through a raw
 * IOleObject call and reports whether focus is still inside the control.
 */
namespace ObriNix
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// Registration and focus handling of a WinForms UserControl that runs as an ActiveX control
    /// </summary>
    internal static class ActiveXCtrlHelper
    {
        // OLEMISC_SETCLIENTSITEFIRST | OLEMISC_ACTIVATEWHENVISIBLE | OLEMISC_INSIDEOUT | OLEMISC_RECOMPOSEONRESIZE
        private const int OleMiscStatus = 0x20181;

        /// <summary>
        /// Unregistering deletes exactly these, so a subkey that the register method gains must be
        /// listed here too.
        /// </summary>
        private static readonly string[] ActiveXKeys = { "Control", "MiscStatus", "TypeLib", "Version" };

        private static readonly Guid IID_IOleObject = new Guid("00000112-0000-0000-C000-000000000046");

        // IOleObject::GetClientSite, the fifth method of its table
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetClientSiteMethod(IntPtr oleObject, out IntPtr clientSite);

        [ComImport]
        [Guid("B196B289-BAB4-101A-B69C-00AA00341D07")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleControlSite
        {
            void OnControlInfoChanged();
            void LockInPlaceActive(int fLock);
            void GetExtendedControl(out object ppDisp);
            void TransformCoords(IntPtr pPtlHimetric, IntPtr pPtfContainer, int dwFlags);
            [PreserveSig]
            int TranslateAccelerator(IntPtr pMsg, int grfModifiers);
            void OnFocus(int fGotFocus);
            void ShowPropertyFrame();
        }

        private static string ClsidKey(Type t)
        {
            return @"CLSID\" + t.GUID.ToString("B");
        }

        public static void RegasmRegisterControl(Type t)
        {
            Version version = t.Assembly.GetName().Version;
            // The assembly must carry a GuidAttribute; its text is parsed and rewritten braced and
            // lowercase, e.g. {4d3b1c02-af7b-46b3-971c-a03ab0b70b29}.
            string typeLib = new Guid(t.Assembly.GetCustomAttribute<GuidAttribute>().Value).ToString("B");
            using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(ClsidKey(t)))
            {
                key.CreateSubKey("Control").Close();
                using (RegistryKey miscStatus = key.CreateSubKey("MiscStatus"))
                {
                    // int.ToString gives decimal, so 0x20181 is stored as the string 131457.
                    miscStatus.SetValue(string.Empty, OleMiscStatus.ToString());
                }
                using (RegistryKey typeLibKey = key.CreateSubKey("TypeLib"))
                {
                    typeLibKey.SetValue(string.Empty, typeLib);
                }
                using (RegistryKey versionKey = key.CreateSubKey("Version"))
                {
                    versionKey.SetValue(string.Empty, version.Major + "." + version.Minor);
                }
            }
        }

        public static void RegasmUnregisterControl(Type t)
        {
            foreach (string name in ActiveXKeys)
            {
                // With false a missing subkey is no error, so unregistering twice does nothing;
                // the CLSID key itself stays.
                Registry.ClassesRoot.DeleteSubKey(ClsidKey(t) + @"\" + name, false);
            }
        }

        /// <summary>
        /// Hooks the handler to the LostFocus of the control and of all its children
        /// </summary>
        public static void WireUpHandlers(Control ctrl, EventHandler handler)
        {
            // Only children present now are reached; a child added later gets no handler.
            ctrl.LostFocus += handler;
            foreach (Control child in ctrl.Controls)
            {
                WireUpHandlers(child, handler);
            }
        }

        /// <summary>
        /// Tells the OLE container's site that the control got or lost the focus; a control that no container gave a site has no one to tell
        /// </summary>
        public static void HandleFocus(UserControl ctrl)
        {
            IntPtr unknown = Marshal.GetIUnknownForObject(ctrl);
            Guid iid = IID_IOleObject;
            IntPtr oleObject;
            int hr = Marshal.QueryInterface(unknown, ref iid, out oleObject);
            // QueryInterface took its own reference on oleObject, so the reference that
            // GetIUnknownForObject added is dropped now.
            Marshal.Release(unknown);
            if (hr != 0)
            {
                return;
            }

            // The object's first word points to its method table; slot 4 comes after the three
            // IUnknown methods and SetClientSite, so it is GetClientSite, 32 bytes in on 64-bit.
            IntPtr method = Marshal.ReadIntPtr(Marshal.ReadIntPtr(oleObject), 4 * IntPtr.Size);
            IntPtr clientSite;
            Marshal.GetDelegateForFunctionPointer<GetClientSiteMethod>(method)(oleObject, out clientSite);
            Marshal.Release(oleObject);
            if (clientSite == IntPtr.Zero)
            {
                return;
            }

            // The runtime wrapper keeps its own reference, so the raw one is released; as gives
            // null where the site lacks IOleControlSite.
            IOleControlSite site = Marshal.GetObjectForIUnknown(clientSite) as IOleControlSite;
            Marshal.Release(clientSite);
            if (site != null)
            {
                // ContainsFocus counts children, so focus moving between two of them still reports
                // 1.
                site.OnFocus(ctrl.ContainsFocus ? 1 : 0);
            }
        }
    }
}
