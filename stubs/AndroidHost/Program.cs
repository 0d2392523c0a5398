// Stands in for the phone that runs the app: makes the device's folders, starts the app's [Application]
// class and its MainLauncher activity on the device stand-in (stubs/Android), then prints the screen as
// text after the start and after each command read from stdin, once the app has settled.
// dotnet run --project stubs/AndroidHost -- [--device DIR] [--extra KEY=VALUE ...]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using AndroidDevice;

var device = (string)null;
var extras = new Dictionary<string, string>();
for (int i = 0; i < args.Length; i += 2)
{
    var value = i + 1 < args.Length ? args[i + 1] : null;
    if (args[i] == "--device" && value != null)
        device = value;
    else if (args[i] == "--extra" && value?.IndexOf('=') is int eq && eq > 0)
        extras[value.Substring(0, eq)] = value.Substring(eq + 1);
    else
    {
        Console.Error.WriteLine($"usage: AndroidHost [--device DIR] [--extra KEY=VALUE ...] (not understood: {args[i]})");
        return 2;
    }
}

// The device's storage: the app's private folder (HOME, whose Documents is MyDocuments) and the sdcard.
device = Path.GetFullPath(device ?? Path.Combine(Path.GetTempPath(), "tellero-device-" + Guid.NewGuid().ToString("N")));
var data = Path.Combine(device, "data");
var sdcard = Path.Combine(device, "sdcard");
foreach (var folder in new[] { Path.Combine(data, "Documents"), Path.Combine(sdcard, "Pictures"), Path.Combine(sdcard, "Download") })
    Directory.CreateDirectory(folder);
Environment.SetEnvironmentVariable("HOME", data);
Environment.SetEnvironmentVariable("EXTERNAL_STORAGE", sdcard);
Console.Error.WriteLine($"device: {device}");

// The app is what the host references: its classes that build on the Android stand-in.
var types = Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
    .Select(path => { try { return Assembly.LoadFrom(path); } catch (BadImageFormatException) { return null; } })
    .Where(assembly => assembly != null && assembly.GetReferencedAssemblies().Any(name => name.Name == typeof(Activity).Assembly.GetName().Name))
    .SelectMany(assembly => { try { return assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); } })
    .ToList();
var application = types.FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Android.App.Application);
var launcher = types.FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
if (launcher == null)
{
    Console.Error.WriteLine("no activity marked [Activity(MainLauncher = true)] in the app the host references");
    return 1;
}

var phone = Phone.Current;
phone.Launch(application, launcher, extras);
Console.Write(phone.Settle());
for (string line; (line = Console.ReadLine()) != null;)
{
    if (line.Trim() == "quit")
        break;
    if (line.Trim() != "")
        Console.Write(phone.Command(line));
}
return 0;
