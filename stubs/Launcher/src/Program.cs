// Stands in for the Android launcher: starts the app's main activity and drives its life cycle as the platform
// does (create, start, resume; pause, stop and destroy once the game window is closed), hands the window's typed
// characters to the activity as key events, and finds the plug-in assemblies beside the program, as the app
// package holds them on a device. It sends the system broadcasts: the boot broadcast at start, as the platform
// does after a boot, and each broadcast named by a file created in broadcasts/<package> under the user's
// application data folder (e.g. android.intent.action.SCREEN_ON or android.intent.action.USER_PRESENT). In a
// process the platform started again (an alarm pending or the activity asked for when the app ended), it sends no
// boot broadcast and creates the activity once the app asks for it.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Android.Views;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using RENRORIXApp;

namespace Launcher
{
    public static class Program
    {
        public static void Main()
        {
            AssemblyLoadContext.Default.Resolving += (context, name) =>
            {
                string path = Path.Combine(AppContext.BaseDirectory, name.Name + ".dll");
                return File.Exists(path) ? context.LoadFromAssemblyPath(path) : null;
            };

            // The boot broadcast and any broadcast already asked for go out before the app is started; in a process
            // the platform started again, the app is started once it asks for its activity.
            if (!Android.App.Application.StartedAgain)
            {
                Android.App.Application.Context.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
            }
            else if (!Android.App.Application.WaitForActivityStart())
            {
                return;
            }
            SendRequestedBroadcasts(null);
            _BroadcastTimer = new System.Threading.Timer(SendRequestedBroadcasts, null, 500, 500);

            var activity = new MainAppActivity();
            // The game is set up once the activity shows it, which may wait for the answers to its
            // permission requests.
            activity.ContentViewChanged += () =>
            {
                Game game = MainAppActivity.RENRORIXInstance;
                // The activity is resumed once it is on screen, that is at the game's first update.
                game.Components.Add(new OnFirstUpdate(game, activity.PerformResume));
                // A finished activity is stopped and destroyed by the platform, so the game ends.
                game.Components.Add(new WhenFinishing(game, activity));
                // Enter and Backspace keep their key codes, as a hardware keyboard sends them.
                game.Window.TextInput += (sender, e) => activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down,
                    e.Key == Keys.Enter ? Keycode.Enter : e.Key == Keys.Back ? Keycode.Del : Keycode.Unknown, e.Character));

                // A full-screen activity covers the display. An X display without a window manager
                // does not resize a full-screen window, so the window is given the display's size.
                DisplayMode display = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode;
                SDL_SetWindowPosition(game.Window.Handle, 0, 0);
                SDL_SetWindowSize(game.Window.Handle, display.Width, display.Height);
            };
            activity.PerformCreate(null);

            // Starting the activity runs the game until its window is closed.
            activity.PerformStart();

            activity.PerformPause();
            activity.PerformStop();
            activity.PerformDestroy();
        }

        private static System.Threading.Timer _BroadcastTimer;
        private static readonly object _BroadcastLock = new object();

        /// <summary>Sends the broadcast each file in the broadcasts folder is named after, and removes the file.</summary>
        private static void SendRequestedBroadcasts(object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolderOption.Create), "broadcasts", Android.App.Application.Context.PackageName);
            Directory.CreateDirectory(folder);
            // One pass at a time, so a slow receiver does not get a broadcast twice.
            lock (_BroadcastLock)
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    File.Delete(file);
                    Android.App.Application.Context.SendBroadcast(new Android.Content.Intent(Path.GetFileName(file)));
                }
            }
        }

        [DllImport("libSDL2-2.0.so.0")]
        private static extern void SDL_SetWindowSize(IntPtr window, int w, int h);

        [DllImport("libSDL2-2.0.so.0")]
        private static extern void SDL_SetWindowPosition(IntPtr window, int x, int y);

        private sealed class WhenFinishing : GameComponent
        {
            private readonly Android.App.Activity _Activity;

            public WhenFinishing(Game game, Android.App.Activity activity) : base(game)
            {
                _Activity = activity;
            }

            public override void Update(GameTime gameTime)
            {
                if (_Activity.IsFinishing)
                {
                    Game.Exit();
                }
            }
        }

        private sealed class OnFirstUpdate : GameComponent
        {
            private readonly Action _Action;

            public OnFirstUpdate(Game game, Action action) : base(game)
            {
                _Action = action;
            }

            public override void Update(GameTime gameTime)
            {
                Game.Components.Remove(this);
                _Action();
            }
        }
    }
}
