/*
 * Starts the client with one of two renderer executables from the launcher's folder, then shuts
 * the whole application down. A flag is set only by the close button or a successful launch, and
 * the Closing handler checks it, so any other way of closing the window is cancelled. If the
 * chosen executable is missing or fails to start, a message is shown and the dialog stays open.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.ComponentModel;

namespace OTLauncher
{
    /// <summary>
    /// Interaction logic for RendererChoiceWindow.xaml
    /// </summary>
    public partial class RendererChoiceWindow : Window
    {
        // só permite fechar pelo botão ou ao iniciar o client; fechar de outro jeito é cancelado.
        private bool allowClose = false;
        private string clientFolder = AppDomain.CurrentDomain.BaseDirectory;

        public RendererChoiceWindow()
        {
            InitializeComponent();
        }

        private void OpenGL_Click(object sender, RoutedEventArgs e)
        {
            StartClient("otclient_gl.exe");
        }

        private void DirectX_Click(object sender, RoutedEventArgs e)
        {
            StartClient("otclient_dx.exe");
        }

        private void StartClient(string exeName)
        {
            try
            {
                string exePath = Path.Combine(clientFolder, exeName);

                if (!File.Exists(exePath))
                {
                    MessageBox.Show("Cliente não encontrado!");
                    return;
                }

                ProcessStartInfo psi = new ProcessStartInfo(exePath)
                {
                    WorkingDirectory = clientFolder,
                    UseShellExecute = true
                };

                // Unlike the play button, no command-line arguments are passed here.
                Process.Start(psi);
                // Set before Shutdown so the Closing handler lets this window close as the
                // application exits.
                allowClose = true;
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Erro ao iniciar:\n" + ex.Message);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            allowClose = true;
            Close();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancels closing by Alt+F4 or the title bar button while the flag is false.
            if (!allowClose)
                e.Cancel = true;
        }
    }
}
