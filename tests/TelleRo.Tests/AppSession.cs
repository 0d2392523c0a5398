using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace TelleRo.Tests
{
    /// <summary>
    /// The site stand-in, started on a free loopback port for one test.
    /// </summary>
    public sealed class Site : IDisposable
    {
        readonly Process _process;
        /// <summary>
        /// Repo.Start's handlers append to this from other threads, so every read locks it.
        /// </summary>
        readonly StringBuilder _log;

        public string Url { get; }

        public HttpClient Http { get; }

        /// <summary>What the site has logged, such as each request it was sent.</summary>
        public string Log
        {
            get
            {
                lock (_log)
                    return _log.ToString();
            }
        }

        Site(Process process, string url, StringBuilder log)
        {
            _process = process;
            _log = log;
            Url = url;
            Http = new HttpClient { BaseAddress = new Uri(url) };
        }

        public static Site Start()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Port 0 makes the system choose a free port. The listener is stopped so that the site
            // process can bind that same port.
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var url = $"http://127.0.0.1:{port}";
            var log = new StringBuilder();
            var process = Repo.Start("stubs/Site", "Site", $"--urls {url}", new Dictionary<string, string>(), log, readOutput: true);
            var site = new Site(process, url, log);
            // Polls every 200 ms. The catch filter lets the SocketException escape once 60 seconds
            // pass or the site process exits, so a site that fails to start ends the test instead
            // of spinning.
            var deadline = DateTime.UtcNow.AddSeconds(60);
            while (true)
            {
                try
                {
                    using var probe = new TcpClient();
                    probe.Connect(IPAddress.Loopback, port);
                    return site;
                }
                catch (SocketException) when (DateTime.UtcNow < deadline && !process.HasExited)
                {
                    Thread.Sleep(200);
                }
            }
        }

        public void Dispose()
        {
            Http.Dispose();
            Repo.Stop(_process);
        }
    }

    /// <summary>
    /// The app started through the host against a site, driven by the host's commands.
    /// </summary>
    public sealed class Device : IDisposable
    {
        readonly Process _process;
        /// <summary>
        /// _log holds every output line read so far and goes into the message when a screen never
        /// comes. _errors receives the host's error output through Repo.Start.
        /// </summary>
        readonly StringBuilder _log = new StringBuilder();
        readonly StringBuilder _errors;

        public string Folder { get; }

        /// <summary>The device's log (the app's crashes among it).</summary>
        public string Log
        {
            get
            {
                // Only the error output is returned here; the screens are kept in _log.
                lock (_errors)
                    return _errors.ToString();
            }
        }

        public string Screen { get; private set; }

        Device(Process process, string folder, StringBuilder errors)
        {
            _process = process;
            Folder = folder;
            _errors = errors;
        }

        /// <summary>Starts the app on a device folder (a fresh one unless given) and reads its first screen.</summary>
        public static Device Start(Site site, string folder = null, IDictionary<string, string> settings = null, params string[] extras)
        {
            // A fresh GUID-named folder gives a new device each time. Passing the Folder of an
            // earlier Device starts the app again on that same folder.
            folder ??= Path.Combine(Path.GetTempPath(), "tellero-device-" + Guid.NewGuid().ToString("N"));
            // The caller's settings are copied, and TELLERO_SITE is set after them, so it always
            // points at this site even if a value was given.
            var env = new Dictionary<string, string>(settings ?? new Dictionary<string, string>()) { ["TELLERO_SITE"] = site.Url };
            // For example, extras "a" and "b" give --device "folder" --extra a --extra b.
            var args = $"--device \"{folder}\"" + string.Concat(extras.Select(x => $" --extra {x}"));
            var errors = new StringBuilder();
            // Standard output is not handed to Repo's asynchronous reader, because ReadScreen
            // reads it line by line itself, and a process stream can't be read both ways.
            var device = new Device(Repo.Start("stubs/AndroidHost", "AndroidHost", args, env, errors), folder, errors);
            // The host prints a screen when it starts. Reading that screen here keeps each later
            // Do paired with the screen that answers its own command.
            device.Screen = device.ReadScreen();
            return device;
        }

        /// <summary>Starts the app and continues as a guest, to home with its Latest feed.</summary>
        public static Device StartAsGuest(Site site, IDictionary<string, string> settings = null)
        {
            var device = Start(site, settings: settings);
            device.WaitFor("CONTINUE AS GUEST");
            device.Do("tap CONTINUE AS GUEST");
            device.Do("tap CONTINUE AS GUEST");
            device.WaitFor("button: READ");
            return device;
        }

        /// <summary>Starts the app and signs in with the seed's first user, to home with its Latest feed.</summary>
        public static Device StartSignedIn(Site site)
        {
            var device = Start(site);
            device.WaitFor("LOG IN OR REGISTER");
            device.Do("tap LOG IN OR REGISTER");
            device.Do("type EMAIL grace@example.com");
            device.Do("type PASSWORD grace123");
            device.Do("tap LOG IN");
            device.WaitFor("button: READ");
            return device;
        }

        /// <summary>Sends one command and answers the screen printed after it.</summary>
        public string Do(string command)
        {
            _process.StandardInput.WriteLine(command);
            _process.StandardInput.Flush();
            return Screen = ReadScreen();
        }

        /// <summary>Waits until the text shows and answers the screen; fails when it does not.</summary>
        public string WaitFor(string text)
        {
            // The waiting is done by the host. The check fails if the screen lacks the text or
            // starts with "error: ".
            var screen = Do("wait " + text);
            if (!screen.Contains(text) || screen.StartsWith("error: "))
            {
                throw new Exception($"\"{text}\" did not show:\n{screen}");
            }
            return screen;
        }

        string ReadScreen()
        {
            var block = new StringBuilder();
            // Reading runs on a task so that a silent host can be given up after 90 seconds. Each
            // line goes both to the full history and to this screen. The task gives false when
            // output ends, as when the host exits, before the end marker.
            var reading = Task.Run(() =>
            {
                string line;
                while ((line = _process.StandardOutput.ReadLine()) != null)
                {
                    _log.AppendLine(line);
                    block.AppendLine(line);
                    if (line == "--- end ---")
                    {
                        return true;
                    }
                }
                return false;
            });
            // A timeout and an early end both throw, with all the output read so far in the
            // message.
            if (!reading.Wait(TimeSpan.FromSeconds(90)) || !reading.Result)
            {
                throw new Exception("The host printed no screen:\n" + _log);
            }
            return block.ToString();
        }

        public void Dispose()
        {
            try
            {
                // The host is asked to quit and given 5 seconds. An IOException from input that is
                // already closed is ignored, since Repo.Stop then kills whatever is still running.
                _process.StandardInput.WriteLine("quit");
                _process.WaitForExit(5000);
            }
            catch (IOException)
            {
            }
            Repo.Stop(_process);
        }
    }

    static class Repo
    {
        static readonly string Root = FindRoot();

        /// <summary>
        /// Uses the tests' own build configuration, Debug when the attribute is missing, so the
        /// programs started come from the same build.
        /// </summary>
        static readonly string Configuration =
            typeof(Repo).Assembly.GetCustomAttribute<AssemblyConfigurationAttribute>()?.Configuration ?? "Debug";

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output folder to the folder holding TelleRo.sln. If no folder
            // holds it, dir becomes null above the root and the next check throws.
            while (!File.Exists(Path.Combine(dir.FullName, "TelleRo.sln")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        /// <summary>Starts the project's program; the log gets its error output, and its output too when readOutput.</summary>
        public static Process Start(string project, string assembly, string args, IDictionary<string, string> env, StringBuilder log, bool readOutput = false)
        {
            // For example, project stubs/Site, assembly Site and configuration Debug give
            // Root/stubs/Site/bin/Debug/net10.0/Site.dll. The program has to be built already.
            var dll = Path.Combine(Root, project, "bin", Configuration, "net10.0", assembly + ".dll");
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = Path.GetDirectoryName(dll),
            };
            foreach (var pair in env)
            {
                // These variables are added to the inherited environment, replacing any with the
                // same name.
                info.Environment[pair.Key] = pair.Value;
            }
            var process = Process.Start(info);
            // One handler serves both streams, which fire on different threads, hence the lock.
            // When a stream closes, e.Data is null and an empty line is appended.
            DataReceivedEventHandler append = (s, e) =>
            {
                lock (log)
                    log.AppendLine(e.Data);
            };
            process.ErrorDataReceived += append;
            process.BeginErrorReadLine();
            // Callers that read standard output themselves, as Device does, pass false here.
            if (readOutput)
            {
                process.OutputDataReceived += append;
                process.BeginOutputReadLine();
            }
            return process;
        }

        public static void Stop(Process process)
        {
            if (!process.HasExited)
            {
                // Kill(true) ends the whole process tree. The Process object is disposed whether
                // or not it had already exited.
                process.Kill(true);
                process.WaitForExit(5000);
            }
            process.Dispose();
        }
    }
}
