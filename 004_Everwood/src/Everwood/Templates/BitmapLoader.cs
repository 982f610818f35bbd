/*
 * Loads a bitmap by resource ID from the DLL named by GetRecourceDllName, using the IDE bitmap
 * service, and returns its handle.
 */
using System;
using Borland.Studio.ToolsAPI;

namespace Everwood.Templates
{
    public static partial class BitmapLoader
    {
        private static string fResourceDllName;

        public static IntPtr LoadBitmap(int resourceId)
        {
            var bitmapService = (IOTABitmapService)BorlandIDE.GetService(typeof(IOTABitmapService));
            return bitmapService.LoadFromResourceID(GetRecourceDllName(), resourceId);
        }
    }
}
