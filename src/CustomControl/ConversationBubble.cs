/*
 * Content control with only a parameterless constructor, adding nothing to ContentControl.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace GarroTra.CustomControl
{
    public class ConversationBubble : ContentControl
    {
        public ConversationBubble()
            : base()
        {

        }
    }
}
