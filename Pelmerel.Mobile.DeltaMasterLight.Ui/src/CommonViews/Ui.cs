/*
 * Provides static UI helpers: screen size read from the current top activity's window, typefaces
 * loaded from assets with a cache keyed by normalized path, and typefaces built from raw font
 * bytes written to a cache file. Screen width and height load lazily while they are zero and can
 * be refreshed by Initialize or LoadDimensions. Loading dimensions also runs the one-time setup of
 * KpiTableKpiGroupColumnAdapter once a window exists. Font failures are logged through a lazily
 * resolved logger and fall back to DefaultTypeface, the medium font.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Runtime;
using Pelmerel.Mobile.Commons.File;
using Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Adapters;
using Java.IO;
using Microsoft.Extensions.Logging;
using MvvmCross;
using MvvmCross.Platforms.Android;
using ApplicationContext = Android.App.Application;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.CommonViews
{
    [Register("pelmerel.mobile.deltamasterlight.ui.commonviews.ui")]
    static class Ui
    {
        public static int IndentationWidth = 2;

        /// <summary>
        /// Keys are normalized paths such as "font/OpenSans-Medium.ttf", so different spellings of
        /// one font share an entry.
        /// </summary>
        private static readonly Dictionary<string, Typeface> Cache = new Dictionary<string, Typeface>(); 

        public static readonly string LightTypeFaceName = "font/OpenSans-Light.ttf";
        public static readonly string MediumTypeFaceName = "font/OpenSans-Medium.ttf";
        public static readonly string RegularTypeFaceName = "font/OpenSans-Regular.ttf";

        static Typeface _lightTypeFace = null;
        static Typeface _regularTypeFace = null;
        static Typeface _mediumTypeFace = null;

        private static int _screenHeight;
        private static int _screenWidth;

        private static ILogger _logger;

        public static int ScreenHeight
        {
            get
            {
                // Zero means not loaded; each read retries while no activity or display is
                // available and returns 0 until then.
                if (_screenHeight == 0)
                {
                    LoadDimensions();
                }
                return _screenHeight;
            }
            set
            {
                // A value set here stays until LoadDimensions runs again and overwrites it.
                _screenHeight = value;
            }
        }

        public static int ScreenWidth
        {
            get
            {
                if (_screenWidth == 0)
                {
                    LoadDimensions();
                }
                return _screenWidth;
            }
            set
            {
                _screenWidth = value;
            }
        }

        private static ILogger Logger
        {
            get
            {
                // Stays null until an ILoggerFactory is registered; the catch blocks call Logger
                // with null-conditional access so they still work before that point.
                if (_logger == null)
                {
                    // Once created, the logger is cached and not resolved again.
                    if (Mvx.IoCProvider.CanResolve<ILoggerFactory>())
                    {
                        _logger = Mvx.IoCProvider.GetSingleton<ILoggerFactory>().CreateLogger(typeof(Ui));
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Initializes the user interface. Needs to be called after plattform initialization!
        /// </summary>
        public static void Initialize()
        {
            LoadDimensions();
        }

        public static void LoadDimensions()
        {

            // TryResolve leaves the variable null when the service is missing; the next check
            // covers that.
            Mvx.IoCProvider.TryResolve<IMvxAndroidCurrentTopActivity>(out var currentActivity);

            if (currentActivity?.Activity == null)
            {
                return;
            }

            var windowManager = currentActivity.Activity.WindowManager;

            var display = windowManager?.DefaultDisplay;

            // With no window manager or a display that is off, the previous values are kept.
            if (windowManager == null || display == null || display.State == Android.Views.DisplayState.Off)
            {
                return;
            }

            // The adapter is initialized here so its setup runs only after a window is available.
            if (!KpiTableKpiGroupColumnAdapter.Initialized)
            {
                KpiTableKpiGroupColumnAdapter.Initialize();
            }


            // From API 30 the size is the current window's bounds; older versions read the default
            // display's real metrics.
            if (OperatingSystem.IsAndroidVersionAtLeast(30))
            {
                var windowMetrics = windowManager.CurrentWindowMetrics;
                _screenHeight = (int)windowMetrics.Bounds.Height();
                _screenWidth = (int)windowMetrics.Bounds.Width();
                return;
            }

            var metrics = new Android.Util.DisplayMetrics();
            windowManager.DefaultDisplay.GetRealMetrics(metrics);
            _screenHeight = metrics.HeightPixels;
            _screenWidth = metrics.WidthPixels;
        }

        public static Typeface LightTypeFace
        {
            get
            {

                // A failed load stores DefaultTypeface here, so the font isn't retried later.
                if (_lightTypeFace == null)
                {
                    _lightTypeFace = GetTypefaceByFontName(LightTypeFaceName);
                }

                return _lightTypeFace;
            }
        }

        public static Typeface RegularTypeFace
        {
            get
            {
                if (_regularTypeFace == null)
                {
                    _regularTypeFace = GetTypefaceByFontName(RegularTypeFaceName);
                }

                return _regularTypeFace;
            }
        }

        public static Typeface MediumTypeFace
        {
            get
            {
                if (_mediumTypeFace == null)
                {
                    _mediumTypeFace = GetTypefaceByFontName(MediumTypeFaceName);
                }

                return _mediumTypeFace;
            }
        }

        /// <summary>
        /// Static fields initialize in declaration order, so Cache and MediumTypeFaceName must stay
        /// above this line for this call to work.
        /// </summary>
        public static readonly Typeface DefaultTypeface = GetTypefaceByFontName(MediumTypeFaceName);

        public static Typeface GetTypefaceByFontName(string fontName)
        {
            try
            {
                // Names are normalized: "OpenSans-Light" becomes "font/OpenSans-Light.ttf"; a null
                // name throws and gets the default.
                if (!fontName.StartsWith("font/"))
                {
                    fontName = "font/" + fontName;
                }

                if (!fontName.EndsWith(".ttf"))
                {
                    fontName += ".ttf";
                }

                // Each normalized name loads once; later calls return the same Typeface instance.
                if (!Cache.ContainsKey(fontName))
                {
                    Cache[fontName] = Typeface.CreateFromAsset(ApplicationContext.Context.Assets, fontName);
                }
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Could not get typeface by fontname. Default typeface used ({FontName})", MediumTypeFaceName);
                return DefaultTypeface;
            }

            return Cache[fontName];
        }

        public static Typeface RawFontDataToTypeface(byte[] data)
        {
            // Null data gets the default without touching the file system.
            if (data == null)
            {
                return DefaultTypeface;
            }

            Typeface result;

            try
            {
                // Each distinct font has its own "cacheFont" file, named by its content, so a file
                // that backs a typeface in use is never rewritten and a font reuses its file.
                var cacheFontPath = System.IO.Path.Combine(FilesHelper.GetDocumentCacheDir(ApplicationContext.Context).AbsolutePath, "cacheFont" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(data)));
                if (!System.IO.File.Exists(cacheFontPath))
                {
                    System.IO.File.WriteAllBytes(cacheFontPath, data);
                }
                // File-system or font errors here are caught below and yield the default typeface.
                result = Typeface.CreateFromFile(new Java.IO.File(cacheFontPath));
            }
            catch (Exception e)
            {
                Logger?.LogError(e, "Could not create typeface from raw data. Default typeface used ({FontName})", MediumTypeFaceName);
                return DefaultTypeface;
            }

            return result;
        }
    }
}
