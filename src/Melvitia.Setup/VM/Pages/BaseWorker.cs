/*
 * Runs a subclass's background job as a BackgroundWorker DoWork handler, first setting the
 * thread's UI culture and catching any exception into a flag and message, then returning the
 * worker itself as the result so completion code can check them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Melvitia.Setup.VM.Pages
{
    public abstract class BaseWorker
    {
        public BaseWorker()
        {
            ClearResults();
        }

        protected virtual void ClearResults()
        {
            ExceptionOccured = false;
            ExceptionMsg = "";
        }
        public bool ExceptionOccured { get; protected set; }
        public string ExceptionMsg { get; protected set; }

        public void Worker(object sender, DoWorkEventArgs e)
        {
            try
            {
                System.Threading.Thread.CurrentThread.CurrentUICulture = LanguageGlob.SelectedCulture;

                DoWorker(sender, e);
            }
            catch (Exception ex)
            {
                ExceptionOccured = true;
                ExceptionMsg = ex.Message;
            }
            finally
            {
                // Set in finally, so the result is present even after a caught exception.
                e.Result = this;
            }
        }

        public abstract void DoWorker(object sender, DoWorkEventArgs e);
    }
}
