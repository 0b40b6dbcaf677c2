/*
 * Keeps a local game client in step with a server, then launches it. Clicking play fetches the
 * server's version text and compares it with the version stored beside the launcher. On any
 * difference it downloads that version's zip into the launcher's own folder, extracts it over the
 * existing files, and records the new version. The client is then started and the launcher shuts
 * down. Errors at any step are shown in a message box and the play button is re-enabled. Other
 * buttons open external links, open a renderer choice dialog, or close the window.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace OTLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private string versionUrl = "https://203.0.113.10/version.txt";
        private string baseDownloadUrl = "https://203.0.113.10";

        /// <summary>
        /// Both the version record and the extracted files live in the launcher's base directory,
        /// so the client executable is expected next to the launcher.
        /// </summary>
        private string localVersionFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "version.txt");
        private string extractFolder = AppDomain.CurrentDomain.BaseDirectory;

        public MainWindow()
        {
            InitializeComponent();
        }

        // ============================
        // BOTÃO JOGAR — ATUALIZA E ABRE O CLIENT
        // ============================
        private async void Play_Click(object sender, RoutedEventArgs e)
        {
            // impede um segundo clique enquanto a atualização roda
            Button playButton = (Button)sender;
            // Re-enabled in the finally block whether the update succeeds, fails, or the client is
            // not found.
            playButton.IsEnabled = false;

            try
            {
                // mostra a barra de progresso do launcher
                ProgressPanel.Visibility = Visibility.Visible;

                // baixa a versão do servidor
                string serverVersion = await GetServerVersion();
                string localVersion = GetLocalVersion();

                // Versions are compared as plain strings, not ordered, so any difference triggers
                // a download, even to an older server version. For example, server "12" against a
                // missing local file ("0") downloads the base URL plus "/12/ixlario.zip". The
                // version file is written only after extraction returns, so a failed update keeps
                // the old value and the next click tries again.
                if (serverVersion != localVersion)
                {
                    string zipUrl = baseDownloadUrl + "/" + serverVersion + "/ixlario.zip";

                    // baixa e extrai a atualização
                    await DownloadAndExtract(zipUrl);

                    // salva versão local
                    File.WriteAllText(localVersionFile, serverVersion);
                }

                // esconde barra de progresso
                ProgressPanel.Visibility = Visibility.Collapsed;

                // inicia o client
                StartGame();
            }
            catch (Exception ex)
            {
                ProgressPanel.Visibility = Visibility.Collapsed;
                // Only the exception message is shown; the launcher stays open and no client is
                // started.
                MessageBox.Show("Erro:\n" + ex.Message);
            }
            finally
            {
                playButton.IsEnabled = true;
            }
        }

        // ============================
        // LÊ A VERSÃO DO SERVIDOR
        // ============================
        private async Task<string> GetServerVersion()
        {
            using (HttpClient client = new HttpClient())
            {
                // Trimmed so a trailing newline in the served text does not make it differ from
                // the saved local value, which is also trimmed when read.
                return (await client.GetStringAsync(versionUrl)).Trim();
            }
        }

        // ============================
        // LÊ A VERSÃO LOCAL
        // ============================
        private string GetLocalVersion()
        {
            // A missing file yields "0", so a first run downloads unless the server itself reports
            // "0".
            if (!File.Exists(localVersionFile))
                return "0";

            return File.ReadAllText(localVersionFile).Trim();
        }

        // ============================
        // BAIXA E EXTRAI O ZIP COM PROGRESSO
        // ============================
        private async Task DownloadAndExtract(string url)
        {
            // The zip goes to a fixed name in the target folder, and FileMode.Create overwrites it
            // on each update.
            string zipName = Path.Combine(extractFolder, "update.zip");

            // ResponseHeadersRead returns once the headers arrive, so the body is streamed to disk
            // in chunks instead of being buffered whole in memory.
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead))
            {
                response.EnsureSuccessStatusCode();

                // -1 marks an unknown length when the server sends no Content-Length; the download
                // still runs but the progress bar is not updated.
                long totalBytes = response.Content.Headers.ContentLength ?? -1L;

                using (Stream contentStream = await response.Content.ReadAsStreamAsync())
                using (FileStream fs = new FileStream(zipName, FileMode.Create, FileAccess.Write, FileShare.None, 8192, true))
                {
                    var buffer = new byte[8192];
                    long totalRead = 0;
                    int read;

                    // These awaits resume on the window's dispatcher context, so the progress bar
                    // and text can be set directly inside the loop.
                    while ((read = await contentStream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        await fs.WriteAsync(buffer, 0, read);
                        totalRead += read;
                        if (totalBytes > 0)
                        {
                            // Example: 4096 of 8192 bytes read gives 50, shown as "Baixando 50%".
                            double progress = (double)totalRead / totalBytes * 100;
                            DownloadProgress.Value = progress;
                            ProgressText.Text = $"Baixando {progress:F0}%";
                        }
                    }
                }
            }

            // extrai por cima
            string basePath = Path.GetFullPath(extractFolder);
            // The trailing separator keeps the prefix check exact: without it, a base of C:\Game
            // would also accept C:\Game2\file.
            if (!Path.EndsInDirectorySeparator(basePath))
                basePath += Path.DirectorySeparatorChar;

            using (var archive = ZipFile.OpenRead(zipName))
            {
                foreach (var entry in archive.Entries)
                {
                    // GetFullPath resolves ".." segments, so an entry such as "../x.dll" resolves
                    // outside basePath and the check below throws, stopping extraction.
                    string fullPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));

                    if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        throw new IOException("Entrada inválida no arquivo: " + entry.FullName);

                    // An empty Name means the entry path ends in a separator, marking a directory
                    // entry with no content to extract.
                    if (string.IsNullOrEmpty(entry.Name))
                    {
                        Directory.CreateDirectory(fullPath);
                        continue;
                    }

                    // Parent folders are created first so nested files can be written; true
                    // overwrites the existing client files.
                    Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                    entry.ExtractToFile(fullPath, true);
                }
            }

            File.Delete(zipName);
        }

        // ============================
        // ABRE O CLIENT
        // ============================
        private void StartGame()
        {
            // Play always launches the OpenGL executable; the other renderer is reached only
            // through the renderer dialog.
            string exePath = Path.Combine(extractFolder, "otclient_gl.exe");

            if (!File.Exists(exePath))
            {
                MessageBox.Show("Cliente não encontrado!");
                // The launcher stays open with the button re-enabled, so the user can retry.
                return;
            }

            ProcessStartInfo psi = new ProcessStartInfo(exePath)
            {
                Arguments = "--launcher",
                WorkingDirectory = extractFolder,
                UseShellExecute = true
            };

            Process.Start(psi);

            // The launcher exits right after starting the client and does not wait for it.
            Application.Current.Shutdown();
        }

        private void Discord_Click(object sender, RoutedEventArgs e) => Process.Start(new ProcessStartInfo("https://discord.gg/example-invite") { UseShellExecute = true });
        private void Instagram_Click(object sender, RoutedEventArgs e) => Process.Start(new ProcessStartInfo("https://www.instagram.com/p/example-post/") { UseShellExecute = true });
        /// <summary>
        /// ShowDialog blocks until the dialog closes, and Owner keeps it above this window.
        /// </summary>
        private void Renderer_Click(object sender, RoutedEventArgs e) => new RendererChoiceWindow { Owner = this }.ShowDialog();
        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
