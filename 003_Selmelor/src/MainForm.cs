using System.Windows.Forms;

namespace Selmelor
{
    /// <summary>
    /// The main window.
    /// </summary>
    public class MainForm : Form
    {
        public MainForm()
        {
            Text = "Selmelor";
            Width = 1024;
            Height = 768;
        }
    }
}
