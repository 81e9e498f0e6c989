/*
 * Locates a bundled PowerShell script beside the executable, runs it with the launcher's own
 * arguments and waits for it to finish. Whether engine.json exists under the per-user local
 * application data folder decides if the PowerShell console is hidden or shown. Failures appear in
 * a Spanish message box and map to exit codes: 2 when the script is missing, 3 when the process
 * cannot start, 1 when it exits non-zero, and 0 otherwise.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

internal static class SubtlyLauncher {
    private const string ProductName = "Subtly Doblaje 3";

    [STAThread]
    private static int Main(string[] args) {
        Application.EnableVisualStyles();

        var applicationDirectory = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
        var scriptPath = Path.Combine(applicationDirectory, "scripts", "iniciar-subtly.ps1");
        var stateDirectory = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            ProductName);
        var enginePath = Path.Combine(stateDirectory, "engine.json");
        var setupLogPath = Path.Combine(stateDirectory, "setup.log");

        if (!File.Exists(scriptPath)) {
            MessageBox.Show(
                "No se encuentra el iniciador de Subtly. Reinstala la aplicación.",
                ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return 2;
        }

        var engineReady = File.Exists(enginePath);
        // Each argument is quoted on its own, so one containing spaces stays a single argument;
        // with no arguments nothing is appended after the script path.
        var suppliedArguments = string.Join(" ", args.Select(Quote));
        var arguments = "-NoLogo -NoProfile -ExecutionPolicy Bypass -File " + Quote(scriptPath) +
            (string.IsNullOrWhiteSpace(suppliedArguments) ? string.Empty : " " + suppliedArguments);

        try {
            var startInfo = new ProcessStartInfo {
                FileName = "powershell.exe",
                Arguments = arguments,
                WorkingDirectory = applicationDirectory,
                UseShellExecute = false,
                CreateNoWindow = engineReady,
                WindowStyle = engineReady ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
            };

            using (var process = Process.Start(startInfo)) {
                // Blocks until the script ends; a non-zero exit code is not passed on but leads to
                // the message that points to setup.log.
                process.WaitForExit();
                if (process.ExitCode == 0) return 0;
            }
        } catch (Exception exception) {
            MessageBox.Show(
                "No se pudo iniciar Subtly:\n\n" + exception.Message,
                ProductName,
                MessageBoxButtons.OK,
                MessageBoxIcon.Error);
            return 3;
        }

        MessageBox.Show(
            "Subtly no pudo completar la preparación o el arranque.\n\nConsulta el registro:\n" + setupLogPath,
            ProductName,
            MessageBoxButtons.OK,
            MessageBoxIcon.Error);
        return 1;
    }

    /// <summary>
    /// Applies the Windows argument-quoting rules: backslashes are counted and written only when
    /// another character arrives, and before a quote they are doubled plus one to escape it, so
    /// a\"b becomes "a\\\"b".
    /// </summary>
    private static string Quote(string value) {
        var builder = new StringBuilder("\"");
        var backslashes = 0;
        foreach (var character in value) {
            if (character == '\\') {
                backslashes++;
                continue;
            }
            builder.Append('\\', character == '"' ? backslashes * 2 + 1 : backslashes);
            builder.Append(character);
            backslashes = 0;
        }
        // Trailing backslashes are doubled so they don't escape the closing quote, e.g. C:\dir\
        // becomes "C:\dir\\".
        builder.Append('\\', backslashes * 2);
        builder.Append('"');
        return builder.ToString();
    }
}
