// Stand-in for the Android host that launches the app (no Android here): it creates MainActivity,
// attaches its base context, calls OnCreate and OnStart as Android does, runs the phone's main
// loop until the app is idle, and prints the page on screen.
// dotnet run --project stubs/Launcher   (MILADOR_DATA_DIR optional: the app's data folder)
using Android;
using MilaDor.Droid;

namespace MilaDor.Launcher
{
    public static class Program
    {
        /// <summary>Launches the app on a freshly booted stand-in phone; returns once it is idle.</summary>
        public static MainActivity Start()
        {
            Phone.Boot();
            var activity = new MainActivity();
            activity.Attach(Android.App.Application.Context);
            activity.PerformCreate(null);
            activity.PerformStart();
            Phone.Pump();
            return activity;
        }

        public static int Main()
        {
            Start();
            System.Console.WriteLine(Phone.Describe());
            return 0;
        }
    }
}
