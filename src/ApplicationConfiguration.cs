/*
 * Enables Windows Forms visual styles and GDI-based text rendering; must run before any window is
 * created.
 */
namespace RABProApp
{
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
