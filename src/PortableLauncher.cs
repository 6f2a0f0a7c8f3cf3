/*
 * Unpacks an application archive, embedded in this assembly as a manifest resource, into a new
 * temporary folder. It then starts the unpacked executable from that folder and waits for it to
 * exit, returning its exit code. Any failure is shown in an error dialog and returns 1. The folder
 * is removed afterwards in either case, with retries.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

internal static class PortableLauncher
{
    private const string ResourceName = "PDFBookmarkManager.zip";
    private const string ApplicationFileName = "PDFBookmarkTool.exe";

    [STAThread]
    private static int Main()
    {
        // A GUID in "N" format gives each launch its own folder, so concurrent launches do not
        // collide.
        string temporaryDirectory = Path.Combine(
            Path.GetTempPath(),
            "PDFBookmarkManager-" + Guid.NewGuid().ToString("N")
        );

        try
        {
            Directory.CreateDirectory(temporaryDirectory);

            string archivePath = Path.Combine(temporaryDirectory, "application.zip");
            ExtractEmbeddedArchive(archivePath);

            // Extracts next to the archive copy, which is then deleted so only the unpacked files
            // remain.
            ZipFile.ExtractToDirectory(archivePath, temporaryDirectory);
            File.Delete(archivePath);

            string applicationPath = Path.Combine(temporaryDirectory, ApplicationFileName);
            ProcessStartInfo startInfo = new ProcessStartInfo(applicationPath);
            // Relative paths used by the started process resolve inside the extraction folder.
            startInfo.WorkingDirectory = temporaryDirectory;
            startInfo.UseShellExecute = true;

            using (Process process = Process.Start(startInfo))
            {
                // With shell execute, Process.Start can return null when no new process is
                // started; this is treated as a failure.
                if (process == null)
                {
                    throw new InvalidOperationException("アプリを起動できませんでした。");
                }

                // Waiting here keeps the folder in place until the application exits, because the
                // finally block deletes it.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
        catch (Exception exception)
        {
            MessageBox.Show(
                "PDFしおり管理を起動できませんでした。\r\n\r\n" + exception.Message,
                "PDFしおり管理",
                MessageBoxButtons.OK,
                MessageBoxIcon.Error
            );
            return 1;
        }
        finally
        {
            DeleteTemporaryDirectory(temporaryDirectory);
        }
    }

    private static void ExtractEmbeddedArchive(string destinationPath)
    {
        Assembly currentAssembly = Assembly.GetExecutingAssembly();
        using (Stream resourceStream = currentAssembly.GetManifestResourceStream(ResourceName))
        {
            // GetManifestResourceStream returns null when no resource has exactly this name.
            if (resourceStream == null)
            {
                throw new InvalidOperationException("内蔵アプリデータが見つかりません。");
            }

            using (FileStream outputStream = File.Create(destinationPath))
            {
                resourceStream.CopyTo(outputStream);
            }
        }
    }

    private static void DeleteTemporaryDirectory(string directoryPath)
    {
        if (!Directory.Exists(directoryPath))
        {
            return;
        }

        // Makes up to 40 attempts 250 ms apart, about 10 seconds in total, in case files are still
        // locked just after exit. If every attempt fails, the folder is left behind without any
        // message.
        for (int retry = 0; retry < 40; retry++)
        {
            try
            {
                Directory.Delete(directoryPath, true);
                return;
            }
            catch
            {
                Thread.Sleep(250);
            }
        }
    }
}
