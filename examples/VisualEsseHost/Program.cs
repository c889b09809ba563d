/*
 * The host's part for the VisualEsse plug-ins, and no more: creates the globe viewer stand-in's
 * main window, hands each plug-in the host, its folder (<exe dir>/Plugins/VisualEsse) and the
 * command line, loads it and runs the window. An exception that leaves an event handler is shown
 * in a message and the window goes on, as a .NET program's default handler lets it.
 *
 * Usage: VisualEsseHost.exe [saved response file] [-gdp Type,Assembly]
 */
using System;
using System.IO;
using System.Windows.Forms;
using WorldWind;
using WorldWind.PluginEngine;

namespace VisualEsseHost
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.ThreadException += (sender, e) => MessageBox.Show(e.Exception.Message, "Error");
            MainApplication.CmdArgs = args;
            MainApplication host = new MainApplication();
            Load(host, new VisualEsse.DMSPPlugin());
            Load(host, new VisualEsse.GridsPlugin());
            Load(host, new VisualEsse.GPSPathPlugin());
            Application.Run(host);
        }

        /// <summary>
        /// A plug-in that fails to load is reported, and the host keeps running without it.
        /// </summary>
        static void Load(MainApplication host, Plugin plugin)
        {
            try
            {
                host.LoadPlugin(plugin, Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"), "VisualEsse"));
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, "Plug-in failed to load: " + plugin.GetType().Name);
            }
        }
    }
}
