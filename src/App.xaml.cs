/*
 * Keeps one shared Storage object and serves referenced assemblies that cannot otherwise be found
 * from DLLs embedded as manifest resources. The constructor hooks the resolver first, then
 * initializes logging and writes each embedded resource name to the log. Unhandled dispatcher
 * exceptions show an error-code message box, then are logged.
 */
using RentaZo.Helpers;
using RentaZo.Models;
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace RentaZo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Created once on first use of the class; getStorage returns this same instance to every
        /// caller.
        /// </summary>
        private static Storage mStorage = new Storage();

        public static Storage getStorage()
        {
            return mStorage;
        }

        public App() : base()
        {
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            Config.InitLog();
            ListEmbeddedResourceNames();
        }

        private static void ListEmbeddedResourceNames()
        {
            Log.v("App", "Listing Embedded Resource Names:");
            foreach (string s in Assembly.GetExecutingAssembly().GetManifestResourceNames())
            {
                Log.v("Resource", s);
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs e)
        {
            var thisExe = Assembly.GetExecutingAssembly();
            var name = new AssemblyName(e.Name);
            var dllName = name.Name + ".dll";
            Log.v("AssemblyResolve", dllName);
            
            var resources = thisExe.GetManifestResourceNames().Where(s => s.EndsWith(dllName));
            if (resources.Any())
            {
                EmbeddedAssembly.Load(resources.First(), dllName);
                return EmbeddedAssembly.Get(name.FullName);
            }

            // Null tells the runtime that this handler could not supply the assembly.
            return null;
        }

        /// <summary>
        /// Handled is never set, so WPF still treats the exception as unhandled.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            MessageBox.Show("ERROR CODE : " + Error.ERR_UNHANDLED.ToString() + "\r\n", "ERROR", MessageBoxButton.OK);
            Log.e("unhandled", e.Exception.ToString());
        }
    }
}
