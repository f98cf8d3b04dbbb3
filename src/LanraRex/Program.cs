/*
 * Starts the program: a main window with one button per screen. Each button creates the screen's
 * view and its presenter, which subscribes to the view's events and does the work.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanraRex
{
    public static class Program
    {
        /// <summary>
        /// Windows Forms needs a single-threaded apartment on the main thread for COM-based parts
        /// such as the file and message dialogs.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            // Run returns when the main window closes; the screens it opened are owned by it and
            // close with it.
            Application.Run(new MainWindow());
        }
    }

    public class MainWindow : Form
    {
        public MainWindow()
        {
            Text = "LanraRex Gauge Tool";
            ClientSize = new Size(220, 200);
            // Each click builds a new view and presenter, so a screen can be open several times at
            // once; the presenter is not stored and stays reachable through its subscriptions to
            // the view's events.
            AddScreenButton(0, "Bootloader", () =>
            {
                var view = new BootLoader.BootloaderView();
                new BootLoader.BootloaderPresenter(view);
                return view;
            });
            AddScreenButton(1, "Receiver", () =>
            {
                var view = new ReceiverScreen();
                new ReceiverScreenPresenter(view);
                return view;
            });
            AddScreenButton(2, "Log Download", () =>
            {
                var view = new LogDownloader.DownloadLogView();
                new LogDownloader.DownloadLogPresenter(view);
                return view;
            });
            AddScreenButton(3, "Receiver Settings", () =>
            {
                var view = new ReceiverSettings.ReceiverSettingsScreen();
                new ReceiverSettings.ReceiverSettingsPresenter(view);
                // The settings screen is a control rather than a Form, so it is hosted in a new
                // Form of its size to satisfy the Func<Form> that AddScreenButton takes.
                var form = new Form { Text = "Receiver Settings", ClientSize = view.Size };
                form.Controls.Add(view);
                return form;
            });
            AddScreenButton(4, "Transmitter Settings", () =>
            {
                var view = new SettingScreen.TransmitterSettingsScreen();
                new SettingScreen.TransmitterSettingPresenter(view);
                return view;
            });
        }

        private void AddScreenButton(int row, string text, Func<Form> openScreen)
        {
            // Buttons are 36 px apart: row 4 starts at y 154 and ends at 184, inside the 200 px
            // client height.
            Button button = new Button { Text = text, Name = text, Location = new Point(10, 10 + row * 36), Size = new Size(200, 30) };
            // Show with an owner opens the screen modelessly, leaving the main window usable.
            button.Click += (s, e) => openScreen().Show(this);
            Controls.Add(button);
        }
    }
}
