/*
 * Keeps a static list of render windows, at most one per client id, so callers reach a window by
 * id alone. Show reuses an existing window or creates and registers one, ShowOrHideMessage
 * forwards to the window if it exists, and Close and StopAll close windows.
 */
using CalraRio.Core.Capture.Core;
using GarroTra.Utilities;
using System;
using System.Collections.Generic;

using GarroTra.ViewModel;

namespace GarroTra.View
{
    public class RenderWindowManager
    {

        /// <summary>
        /// Each entry pairs a client id with its window; lookups return the first entry whose id
        /// matches.
        /// </summary>
        public static List<RenderWindowInfo> RenderWindowList = new List<RenderWindowInfo>();//多个渲染窗口info列表
        private static Log _log = new Log("RenderWindowManager");

        /// <summary>
        /// Show adds one to it for each window it creates.
        /// </summary>
        public static int Index = 0;

        /// <summary>
        /// Does nothing for an unknown client id; the message argument is used only when isShow is
        /// true.
        /// </summary>
        public static void ShowOrHideMessage(string clientId, bool isShow, string message = "")
        {
            var info = RenderWindowList.Find(o => o.ClientId == clientId);//find window

            if (info?.Window != null)
            {
                if (isShow)
                {
                    info.Window.ShowMessage(message);
                }
                else
                {
                    info.Window.HideMessage();
                }
            }
        }

        public static RenderWindow Show(string clientId, bool isUseEncode = false)
        {
            // An existing window for the id is brought to the front again instead of being
            // duplicated.
            var window = RenderWindowList.Find(o => o.ClientId == clientId)?.Window;
            if (window == null)
            {
                window = new RenderWindow(clientId, isUseEncode);
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                Index += 1;

                lock (RenderWindowList)
                {
                    RenderWindowList.Add(new RenderWindowInfo(clientId, window));
                }
            }
            window.Show();
            window.Activate();
            return window;
        }

        /// <summary>
        /// isCloseByClick is stored on the window before Close so that the window's own close
        /// handling can read it.
        /// </summary>
        public static void Close(string clientId, bool isCloseByClick = false)
        {
            var info = RenderWindowList.Find(o => o.ClientId == clientId);
            if (info == null)
            {
                _log.E(string.Format("Can't find RenderWindow,clientId:{0}", clientId));
                return;
            }
            // RenderWindow_Closed removes the entry, so a later Show for the same clientId builds
            // a new window.
            info.Window.IsCloseByClick = isCloseByClick;
            info.Window.Close();
        }

        /// <summary>
        /// Closes every window under the list lock.
        /// </summary>
        public static void StopAll()
        {
            lock (RenderWindowList)
            {
                for (int i = 0; i < RenderWindowList.Count; i++)
                {
                    var info = RenderWindowList[i];
                    if (info != null)
                    {
                        info.Window.Close();
                    }
                }

                // The list is emptied once every window has been closed.
                RenderWindowList.Clear();
            }

        }

    }
}
