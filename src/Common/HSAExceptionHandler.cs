/*
 * Concrete handler that looks up texts in ErrorMessageDictionary.ErrorDic, shows them in a WPF
 * message box, and logs the exception with the same text through CommonTypeAndFunctions.
 */
using IxteRix.Common;
using System;
using System.Windows;

namespace IxteRix.Common
{
    public class HSAExceptionHandler : ExceptionHandler
    {
        public HSAExceptionHandler() : base(ErrorMessageDictionary.ErrorDic) { }

        public override void ShowMessageBox(string key, Exception exception) {
            // Dispatcher.Invoke runs the box on the UI thread and waits for it, so this can be
            // called from worker threads.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                MessageBox.Show(GetExcText(key, exception));
            }));
        }

        protected override void WriteLog(string key, Exception exception) {
            CommonTypeAndFunctions.WriteExceptionLog(exception, GetExcText(key, exception));
        }
    }
}
