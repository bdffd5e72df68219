using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace PqcCommandLineUtility.Tests
{
    /// <summary>
    /// Runs stubs/pqc3048_sim.py on its own link in a temporary folder, and the built program
    /// against it as a child process.
    /// </summary>
    sealed class SimulatedInstrument : IDisposable
    {
        public readonly string Folder = Directory.CreateTempSubdirectory("pqc3048").FullName;
        public readonly List<string> Log = new List<string>();

        private Process _simulator;
        private Task _logReader;

        public SimulatedInstrument()
        {
            start();
        }

        public string Link
        {
            get { return Path.Combine(Folder, "ttyPQC3048"); }
        }

        public (int ExitCode, string Output) Run(params string[] args)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = Folder };
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PqcCommandLineUtility.dll"));
            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }
            startInfo.Environment["PTD_SERIAL_PORTS"] = Link;
            // A culture with a decimal comma, which the wire format must not follow.
            startInfo.Environment["LANG"] = "de_DE.UTF-8";

            using (Process program = Process.Start(startInfo))
            {
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                return (program.ExitCode, output);
            }
        }

        /// <summary>
        /// Kills the stand-in; afterwards Log holds every command it carried out.
        /// </summary>
        public void Stop()
        {
            _simulator.Kill();
            _simulator.WaitForExit();
            _logReader.Wait();
        }

        /// <summary>
        /// Freezes the stand-in, so that it answers nothing until it is stopped.
        /// </summary>
        public void Pause()
        {
            Process.Start("kill", new[] { "-STOP", _simulator.Id.ToString() }).WaitForExit();
        }

        public void Restart()
        {
            Stop();
            start();
        }

        public void Dispose()
        {
            Stop();
            Directory.Delete(Folder, true);
        }

        private void start()
        {
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "stubs", "pqc3048_sim.py")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }

            ProcessStartInfo startInfo = new ProcessStartInfo("python3") { RedirectStandardOutput = true };
            startInfo.ArgumentList.Add(Path.Combine(root, "stubs", "pqc3048_sim.py"));
            startInfo.ArgumentList.Add(Link);
            startInfo.ArgumentList.Add(Path.Combine(Folder, "state.json"));
            _simulator = Process.Start(startInfo);
            _simulator.StandardOutput.ReadLine();

            _logReader = Task.Run(() =>
            {
                string line;
                while ((line = _simulator.StandardOutput.ReadLine()) != null)
                {
                    Log.Add(line);
                }
            });
        }
    }
}
