using System;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    public static class WinFormsUtils
    {
        /// <summary>
        /// Widens a combo box's drop-down list to its widest item, never below the combo's width.
        /// </summary>
        public static void AdjustDropDown(ComboBox combo)
        {
            int width = combo.Width;
            foreach (object item in combo.Items)
            {
                int w = TextRenderer.MeasureText(combo.GetItemText(item), combo.Font).Width + SystemInformation.VerticalScrollBarWidth;
                width = Math.Max(width, w);
            }
            combo.DropDownWidth = width;
        }
    }
}
