// Stand-in for the MediaPortal host (see README.md): the text-mode host program. It loads the
// plug-ins from its plugins folder, opens one, shows the active window as text and turns typed
// commands into the actions that a remote control sends.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using MediaPortal.Dialogs;
using MediaPortal.GUI.Library;

namespace MediaPortal
{
    public static class Host
    {
        private const string Help = "Commands: show, select [row], click <button id>, menu [row], back, quit. "
            + "A dialog asks for a menu's number, y or n, or a text; ! cancels it.";

        private static readonly string Plugins = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plugins");

        /// <summary>
        /// Where the host shows its windows and dialogs: the standard output, which Main keeps for
        /// itself. What the plug-ins write to the console goes to console.log, as under a host
        /// that has no console.
        /// </summary>
        public static TextWriter Screen { get; set; } = Console.Out;

        public static void Main()
        {
            Console.SetOut(TextWriter.Synchronized(new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "console.log")) { AutoFlush = true }));
            AppDomain.CurrentDomain.AssemblyResolve += Resolve;
            AddDialogs();
            List<ISetupForm> plugins = LoadPlugins();
            Screen.WriteLine(Help);
            while (GUIWindowManager.ActiveWindow != -1 || Open(plugins))
            {
                string line = Console.ReadLine();
                if (line == null || line.Trim() == "quit")
                    return;
                Execute(line);
            }
        }

        /// <summary>
        /// The host's own dialogs, which the plug-in fetches by id from the window manager.
        /// </summary>
        public static void AddDialogs()
        {
            foreach (GUIWindow dialog in new GUIWindow[] { new GUIDialogMenu(), new GUIDialogYesNo(), new GUIDialogNotify(), new VirtualKeyboard() })
            {
                GUIWindow window = dialog;
                GUIWindowManager.Add(ref window);
            }
        }

        /// <summary>
        /// Creates, Inits and registers every public window type of the assemblies in the plugins
        /// folder that are built on the host; the start classes among them are the plug-ins.
        /// </summary>
        private static List<ISetupForm> LoadPlugins()
        {
            var plugins = new List<ISetupForm>();
            foreach (string file in Directory.GetFiles(Plugins, "*.dll"))
            {
                try
                {
                    Assembly assembly = Assembly.LoadFrom(file);
                    if (!assembly.GetReferencedAssemblies().Any(name => name.Name == typeof(Host).Assembly.GetName().Name))
                        continue;
                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        if (type.IsAbstract || !typeof(GUIWindow).IsAssignableFrom(type) || type.GetConstructor(Type.EmptyTypes) == null)
                            continue;
                        var window = (GUIWindow)Activator.CreateInstance(type);
                        if (!window.Init())
                            Screen.WriteLine("{0}: no skin file {1}", type.Name, window.SkinFile);
                        GUIWindowManager.Add(ref window);
                        if (window is ISetupForm)
                            plugins.Add((ISetupForm)window);
                    }
                }
                catch (Exception e)
                {
                    Screen.WriteLine("Plug-in {0} failed: {1}", Path.GetFileName(file), e);
                }
            }
            return plugins;
        }

        /// <summary>
        /// A plug-in's dependencies: an assembly already loaded, else one of that name in the
        /// plugins folder or below it.
        /// </summary>
        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name == name);
            if (loaded != null)
                return loaded;
            string file = Directory.GetFiles(Plugins, name + ".dll", SearchOption.AllDirectories).FirstOrDefault();
            return file == null ? null : Assembly.LoadFrom(file);
        }

        /// <summary>
        /// The host's home: lists the plug-ins and opens the one whose number is typed.
        /// </summary>
        private static bool Open(List<ISetupForm> plugins)
        {
            Screen.WriteLine("Plug-ins:");
            for (int i = 0; i < plugins.Count; i++)
                Screen.WriteLine("  {0}. {1}", i + 1, plugins[i].PluginName());
            string answer;
            int number;
            while ((answer = Ask("Open plug-in number (! or quit ends): ")) != "!" && answer != "quit")
            {
                if (int.TryParse(answer, out number) && number >= 1 && number <= plugins.Count)
                {
                    Run(() => GUIWindowManager.ActivateWindow(plugins[number - 1].GetWindowId()));
                    Print();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs one typed command on the active window, then shows the window.
        /// </summary>
        public static void Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            GUIWindow window = GUIWindowManager.GetWindow(GUIWindowManager.ActiveWindow);
            GUIListControl list = window.Controls.OfType<GUIListControl>().FirstOrDefault();
            int row;
            if (words.Length > 1 && words[0] != "click" && list != null && int.TryParse(words[1], out row))
                list.SelectedListItemIndex = row - 1;

            switch (words.Length > 0 ? words[0] : "show")
            {
                case "show":
                    break;
                case "select":
                    if (list == null || list.SelectedListItem == null)
                        Screen.WriteLine("No such row.");
                    else
                        Run(() => window.OnClicked(list.Id, list, GUI.Library.Action.ActionType.ACTION_SELECT_ITEM));
                    break;
                case "click":
                    GUIControl button = window.Controls.OfType<GUIButtonControl>().FirstOrDefault(control => words.Length > 1 && control.Id.ToString() == words[1]);
                    if (button == null)
                        Screen.WriteLine("No such button.");
                    else
                        Run(() => window.OnClicked(button.Id, button, GUI.Library.Action.ActionType.ACTION_SELECT_ITEM));
                    break;
                case "menu":
                    Run(window.OnShowContextMenu);
                    break;
                case "back":
                    Run(GUIWindowManager.ShowPreviousWindow);
                    break;
                default:
                    Screen.WriteLine(Help);
                    break;
            }
            Print();
        }

        /// <summary>
        /// Runs a handler of the plug-in; what it throws is printed, as a host logs it.
        /// </summary>
        private static void Run(System.Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception e)
            {
                Screen.WriteLine("The plug-in threw: " + e);
            }
        }

        /// <summary>
        /// Shows the active window: labels with their #properties filled in, buttons with their
        /// ids, and list rows with Label, Label2 and Label3, the selected one marked.
        /// </summary>
        public static void Print()
        {
            GUIWindow window = GUIWindowManager.GetWindow(GUIWindowManager.ActiveWindow);
            if (window == null)
                return;
            Screen.WriteLine("--- window {0} ---", window.GetID);
            foreach (GUIControl control in window.Controls)
            {
                var list = control as GUIListControl;
                if (control is GUIButtonControl)
                    Screen.WriteLine("[{0}] {1}", control.Id, control.Label);
                else if (list == null)
                    Screen.WriteLine(Regex.Replace(control.Label, @"#[\w.]+", match => GUIPropertyManager.GetProperty(match.Value)));
                else
                {
                    GUIListItem[] items;
                    // A plug-in that refreshes the list from another thread holds the same lock.
                    lock (list) items = list.ListItems.ToArray();
                    for (int i = 0; i < items.Length; i++)
                        Screen.WriteLine("{0} {1}. {2}", i == list.SelectedListItemIndex ? ">" : " ", i + 1,
                            string.Join("  ", new[] { items[i].Label, items[i].Label2, items[i].Label3 }.Where(label => !string.IsNullOrEmpty(label))));
                }
            }
        }

        /// <summary>
        /// A dialog's answer, typed on standard input; the end of the input cancels.
        /// </summary>
        internal static string Ask(string prompt)
        {
            Screen.Write(prompt);
            string answer = Console.ReadLine();
            return answer == null ? "!" : answer.Trim();
        }
    }
}
