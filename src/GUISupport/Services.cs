using System.Drawing;
using System.Windows.Forms;

namespace ValleTia.GUISupport
{
    public static class Services
    {
        /// <summary>
        /// Lets the user pick a colour for a colour button, starting from its BackColor. With
        /// keepAlpha false the picked colour is opaque (button colours are shown opaque and the
        /// caller adds the transparency it needs); with keepAlpha true the button's alpha is kept.
        /// </summary>
        public static void ShowColorDialog(Button button, bool keepAlpha)
        {
            using (ColorDialog dlg = new ColorDialog())
            {
                dlg.Color = Color.FromArgb(255, button.BackColor);
                dlg.FullOpen = true;
                if (dlg.ShowDialog(button.FindForm()) == DialogResult.OK)
                    button.BackColor = Color.FromArgb(keepAlpha ? button.BackColor.A : 255, dlg.Color);
            }
        }
    }
}
