/*
 * Wraps a Windows Forms NotifyIcon that shows the entry program's icon and raises events for the
 * window's owner rather than acting itself. Both Open and a double-click raise
 * ResumeWindowRequested, and Exit raises CloseWindowRequested. Dispose removes the icon from the
 * tray.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace TordaVan
{
    /// <summary>
    /// The tray icon with its "Open" / "Exit" menu; double-click opens as well.
    /// </summary>
    public class SystemTray : IDisposable
    {
        public event Action ResumeWindowRequested;
        public event Action CloseWindowRequested;

        private readonly NotifyIcon notifyIcon;

        public SystemTray()
        {
            ContextMenuStrip menu = new ContextMenuStrip();
            // The ?. makes a click do nothing when no one has subscribed.
            menu.Items.Add("Open", null, (sender, e) => ResumeWindowRequested?.Invoke());
            menu.Items.Add("Exit", null, (sender, e) => CloseWindowRequested?.Invoke());

            notifyIcon = new NotifyIcon
            {
                Icon = Icon.ExtractAssociatedIcon(Assembly.GetEntryAssembly().Location),
                Text = "Garritia Audio Center",
                ContextMenuStrip = menu,
                Visible = true
            };
            notifyIcon.DoubleClick += (sender, e) => ResumeWindowRequested?.Invoke();
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }
    }
}
