/*
 * Shows a splash screen for SPLASH_TIME milliseconds, then runs TopForm as the main window until
 * it closes.
 */
using System;
using System.Threading;
using System.Windows.Forms;

namespace BribeBex
{
    internal static class Program
    {
        /// <summary>
        /// スプラッシュの表示時間（ミリ秒）
        /// </summary>
        private const int SPLASH_TIME = 2000;

        /// <summary>
        /// アプリケーションのエントリポイント
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // スプラッシュ表示
            using (var splashForm = new SplashForm())
            {
                splashForm.Show();
                // DoEvents lets the splash screen paint before Sleep blocks the UI thread; without
                // it the window may stay blank for the two seconds.
                Application.DoEvents();
                Thread.Sleep(SPLASH_TIME);
                splashForm.Close();
            }

            Application.Run(new TopForm());
        }
    }
}
