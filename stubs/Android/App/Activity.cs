// Stand-in for Android.App's activities, application and fragments of Mono.Android: the
// lifecycle is driven by the activity stack in Host/Phone.cs, all on the UI thread.
using System;
using System.Collections.Generic;
using System.Reflection;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
    }

    public class Application : Context
    {
        public static Context Context { get; } = new Application();
    }

    public class Activity : Context
    {
        internal View Content, Focus;
        internal Views.Menu OptionsMenu;
        LayoutInflater layoutInflater;

        public Intent Intent { get; set; }
        public string Title { get; set; }
        public FragmentManager FragmentManager { get; } = new FragmentManager();
        public LayoutInflater LayoutInflater => layoutInflater ??= new LayoutInflater(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public View CurrentFocus => Focus;

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();

        public virtual void SetContentView(int layoutResID) => Content = Inflater.Layout(this, layoutResID);
        public T FindViewById<T>(int id) where T : View => Content?.FindViewById<T>(id);

        public void RunOnUiThread(Action action)
        {
            if (UiThread.IsCurrent) {
                action();
            } else {
                UiThread.Post(action);
            }
        }

        public virtual void Finish() => UiThread.Post(() => Phone.Finish(this));
        public virtual void InvalidateOptionsMenu() => UiThread.Post(BuildMenu);

        internal void Launch(Intent intent)
        {
            Intent = intent;
            Title = GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? ResTable.AppLabel;
            // OnCreate always gets null here. State saved in OnSaveInstanceState is never handed
            // back, unlike Android after it recreates an activity.
            OnCreate(null);
            OnStart();
            OnResume();
            BuildMenu();
        }

        internal void BuildMenu()
        {
            var menu = new Views.Menu();
            OnCreateOptionsMenu(menu);
            OptionsMenu = menu;
        }

        internal void Pause() => OnPause();

        /// <summary>
        /// Each resume runs OnStart before OnResume. Android calls OnStart only after the activity
        /// was stopped, and this stub has no OnStop.
        /// </summary>
        internal void Resume()
        {
            OnStart();
            OnResume();
        }

        internal void Destroy() => OnDestroy();
    }

    public class Fragment : Java.Lang.Object
    {
        public int Id { get; internal set; }
        public Activity Activity { get; internal set; }
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly List<Fragment> fragments = new List<Fragment>();

        internal IEnumerable<Fragment> Fragments => fragments;

        public Fragment FindFragmentById(int id) => fragments.Find(f => f.Id == id);

        internal void Add(Fragment fragment) => fragments.Add(fragment);
    }
}
