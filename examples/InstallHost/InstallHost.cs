// Runs the installers an assembly marks with RunInstaller(true), as a setup does:
//   InstallHost install|uninstall|rollback <assembly> [key=value ...]
// Each installer gets a Context whose Parameters hold the key=value pairs.
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Linq;
using System.Reflection;

static class InstallHost
{
    static int Main(string[] args)
    {
        // Exit code 2 marks both a usage error and an unknown action; 0 means every installer
        // finished.
        if (args.Length < 2) { Console.Error.WriteLine("usage: InstallHost install|uninstall|rollback <assembly> [key=value ...]"); return 2; }
        // Only concrete Installer types count, and the attribute must be declared on the type
        // itself with RunInstaller true, since inherited attributes are ignored.
        var types = Assembly.LoadFrom(args[1]).GetTypes().Where(t => typeof(Installer).IsAssignableFrom(t) && !t.IsAbstract &&
            t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller));
        foreach (Type type in types)
        {
            var installer = (Installer)Activator.CreateInstance(type);
            installer.Context = new InstallContext();
            foreach (string arg in args.Skip(2))
            {
                int eq = arg.IndexOf('=');
                // Splits at the first '=', so "a=b=c" gives key "a" and value "b=c", a bare "flag"
                // gets "", and a repeated key keeps its last value.
                installer.Context.Parameters[eq < 0 ? arg : arg.Substring(0, eq)] = eq < 0 ? "" : arg.Substring(eq + 1);
            }
            // A fresh dictionary that is never saved, so uninstall and rollback start with empty
            // state.
            IDictionary state = new Hashtable();
            switch (args[0])
            {
                case "install": installer.Install(state); installer.Commit(state); break;
                case "uninstall": installer.Uninstall(state); break;
                case "rollback": installer.Rollback(state); break;
                // The action is only checked inside the loop, so an assembly with no matching
                // installer returns 0 for any action.
                default: Console.Error.WriteLine("unknown action: " + args[0]); return 2;
            }
            Console.WriteLine(args[0] + ": " + type.FullName + " done");
        }
        return 0;
    }
}
