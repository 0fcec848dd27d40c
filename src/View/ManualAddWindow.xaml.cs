/*
 * Dialog that builds a TV device from an IPv4 address typed into four boxes and a port. The key
 * handlers keep each box to digits: they move the focus between boxes on arrows, Backspace and a
 * full three-digit entry, and push an over-range last digit into the next box. SetTbxFocus picks
 * the neighbouring box and stores it in nextTbx, which the handlers read right after the call. On
 * OK the address and port are checked, DeviceInfo is filled and DialogResult closes the window
 * with true; an unparsable address closes it with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GarroTra.ViewModel;
using GarroTra.Resources;
using System.Net;
using System.Text.RegularExpressions;
using GarroTra.Core.LocalServer;

namespace GarroTra.View
{
    /// <summary>
    /// ManualAddWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ManualAddWindow : Dialogs.CommonWindow
    {
        /// <summary>
        /// Set only on a successful OK; the caller reads it after the dialog returns true.
        /// </summary>
        public TVDevice DeviceInfo { get; private set; }
        public ManualAddWindow()
        {
            InitializeComponent();
            // Focus goes to the first address box once the window has loaded.
            this.Loaded += ManualAddWindow_Loaded;
            // The port box starts at 6001, the same port OK falls back to.
            TbxPort.Text = 6001.ToString();
        }

        private void ManualAddWindow_Loaded(object sender, RoutedEventArgs e)
        {
            TbxIP.Focus();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// For example, "70000" or "abc" in the port box both give port 6001.
        /// </summary>
        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            int port;
            // A port that is no number, or none a TV can listen on, falls back to 6001.
            if (!int.TryParse(TbxPort.Text, out port) || port <= IPEndPoint.MinPort || port > IPEndPoint.MaxPort)
            {
                port = 6001;
            }
            IPAddress ipAddress;
            string ip = GetEachTbxIP(TbxIP) + "." + GetEachTbxIP(TbxIP1) + "." + GetEachTbxIP(TbxIP2) + "." + GetEachTbxIP(TbxIP3);
            var isValid = IPAddress.TryParse(ip, out ipAddress);
            if (isValid)
            {
                // The device is marked as added by hand, with an Android TV type and the localized
                // name taken from IDS_TV.
                DeviceInfo = new TVDevice()
                {
                    targetInfo = new CalraRio.Core.Capture.Model.TargetInfo()
                    {
                        Host = ipAddress.ToString(),
                        Port = port,
                        DeviceName = ResourceHelper.LoadString("IDS_TV"),
                        IsAddManually = true,
                        DeviceType = GarroTra.Core.Model.ClientType.AndroidTV
                    }
                };

                DialogResult = true;
                return;
            }
            // Any address that does not parse closes the dialog without a device.
            DialogResult = false;
        }

        /// <summary>
        /// Supplies "0" for a null or empty box, so the joined string always has four parts.
        /// </summary>
        private string GetEachTbxIP(TextBox textBox)
        {
            string ip = "0";
            if (textBox.Text?.Length > 0)
                ip = textBox.Text;
            return ip;
        }

        /// <summary>
        /// Digits pass through unchanged, and Backspace or Left at the start and Right at the end
        /// move between boxes. Enter submits the dialog. Every other key, including Tab and Delete,
        /// is marked handled, so the box never receives it.
        /// </summary>
        private void TbxIP1_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                Key k = e.Key;
                TextBox tbx = sender as TextBox;

                //0-9 key.  System:0-9   KeyPad:NumPad0-NumPad9 
                if (k >= Key.D0 && k <= Key.D9 || (k >= Key.NumPad0 && k <= Key.NumPad9))
                {

                }
                //back
                else if (e.Key == Key.Back)
                {
                    // Backspace only leaves the box when the caret is at its start; elsewhere it
                    // deletes as usual.
                    if (tbx.CaretIndex == 0)
                    {
                        SetTbxFocus(tbx, false, false);
                        // nextTbx is null when there is no previous box, so the focus stays put.
                        if (nextTbx != null && nextTbx.Text.Length > 0)
                        {
                            nextTbx.Select(nextTbx.Text.Length, 0);
                        }
                        e.Handled = true;
                    }

                }
                //left
                else if (e.Key == Key.Left)
                {

                    if (tbx.CaretIndex == 0)
                    {
                        SetTbxFocus(tbx, false, false);
                        // The tbx != nextTbx check keeps the caret placement to a real move into a
                        // different box.
                        if (nextTbx != null && nextTbx.Text.Length > 0 && tbx != nextTbx)
                        {
                            nextTbx.Select(nextTbx.Text.Length, 0);
                        }
                        e.Handled = true;
                    }

                }
                //right
                else if (e.Key == Key.Right)
                {
                    // Right moves on only when the caret sits after the last character.
                    if (tbx.SelectionStart == tbx.Text.Length)
                    {
                        SetTbxFocus(tbx, true, false);
                        e.Handled = true;
                    }
                }
                else if (e.Key == Key.Enter)
                {
                    // Enter submits exactly as the OK button does; the sender argument is not used
                    // there.
                    this.BtnOK_Click(null, e);
                    e.Handled = true;
                }
                else
                {
                    // The key is marked handled after the window's OnKeyDown runs, so the text box
                    // does not process it.
                    base.OnKeyDown(e);
                    e.Handled = true;
                }
            }
            catch (Exception)
            {

            }

        }

        /// <summary>
        /// Runs after the digit has been inserted, so tbx.Text already holds the new length when it
        /// is checked.
        /// </summary>
        private void TbxIP1_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                Key k = e.Key;
                TextBox tbx = sender as TextBox;

                //0-9 key.  System:0-9   KeyPad:NumPad0-NumPad9 
                if (k >= Key.D0 && k <= Key.D9 || (k >= Key.NumPad0 && k <= Key.NumPad9))
                {
                    // Acts only at three characters: a full box moves the focus on and selects the
                    // next box's text.
                    if (tbx.Text.Length == 3)
                    {
                        // The last box has no next box, so the focus stays there.
                        if (tbx.Name != "TbxIP3")
                        {
                            SetTbxFocus(tbx, true, true);
                        }
                        // SetTbxFocus has already set nextTbx for the first three boxes, so the
                        // value check can move a digit forward.
                        if (int.Parse(tbx.Text) < 0 || int.Parse(tbx.Text) > 255)
                        {
                            // For example, "256" in the first box becomes "25", and "6" becomes
                            // the text of the second box with the caret after it.
                            if (tbx.Name != "TbxIP3" && nextTbx != null)
                            {
                                nextTbx.Text = tbx.Text.Substring(tbx.Text.Length - 1, 1);
                                nextTbx.Select(nextTbx.Text.Length, 0);
                                tbx.Text = tbx.Text.Substring(0, tbx.Text.Length - 1);
                            }
                            else
                            {
                                // In the last box the extra digit is dropped: "256" becomes "25".
                                tbx.Text = tbx.Text.Substring(0, tbx.Text.Length - 1);
                                tbx.Select(tbx.Text.Length, 0);

                            }
                        }

                    }
                }
                else
                {
                    // Non-digit key-ups are marked handled; the key-down handler has already
                    // blocked those keys.
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// isForward moves to the next box, else to the previous one; the index limits keep the
        /// move inside the four boxes, and past them nextTbx is null and the focus stays put.
        /// </summary>
        public void SetTbxFocus(TextBox currentTbx, bool isForward, bool isSelectAll)
        {
            try
            {
                List<TextBox> tbxIpList = new List<TextBox>
                {
                    TbxIP, TbxIP1, TbxIP2, TbxIP3
                };
                nextTbx = null;
                if (isForward)
                {
                    int index = tbxIpList.IndexOf(currentTbx);
                    // TbxIP3 has index 3 and fails this test, so a forward move from it leaves
                    // nextTbx null.
                    if (index <= 2)
                    {

                        nextTbx = tbxIpList[index + 1];

                    }
                }
                else
                {
                    int index = tbxIpList.IndexOf(currentTbx);
                    if (index >= 1)
                    {
                        nextTbx = tbxIpList[index - 1];
                    }
                }
                if (nextTbx != null)
                {
                    nextTbx.Focus();
                    if (isSelectAll)
                    {
                        nextTbx.SelectAll();
                    }
                }
            }
            catch (Exception)
            {

            }


        }
        /// <summary>
        /// Written by SetTbxFocus and read by the key handlers straight after they call it; it
        /// holds the box the focus moved to, or null when no move happened.
        /// </summary>
        private TextBox nextTbx;
    }

}
